/*
 * A bool parameter backed by one memory word and named after
 * DomainInfoServerLayout.HighSensitivity. Writes convert the bool with the base TestVector, where
 * true becomes 0 and false becomes 1. They then store the word with ReplaceComponent while holding
 * the memory's lock object. Reads fetch the raw word through GenerateAssembly. Dispose drops the
 * memory reference, after which writes and reads both return false.
 */
namespace PRIRORA.IOCard
{
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Parameters;
    using System;
    using System.Diagnostics;

    internal sealed class ViewScopeServerLayout : ConnectionResolverServerLayout
    {
        public const bool namesList = false;
        private XmlFileOptionsServerLayout idEnabled;

        internal ViewScopeServerLayout(XmlFileOptionsServerLayout nextPropStore) : base(nextPropStore)
        {
            this.idEnabled = nextPropStore;
            // Called with false only after the memory reference has been stored.
            base.GenerateReference(false);
        }

        public override string Name
        {
            get
            {
                return DomainInfoServerLayout.HighSensitivity.ToString();
            }
        }

        protected override bool NavigateNetwork(bool nextPropStore)
        {
            // The lock object is assigned inside the Enter call, so the finally block exits the
            // same object that was entered.
            object lockObject = null;
            XmlFileOptionsServerLayout memory = this.idEnabled;
            if (memory == null)
            {
                return false;
            }
            ushort rawValue;
            if (!base.TestVector(nextPropStore, out rawValue))
            {
                return false;
            }
            Boolean lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject = memory.DisposeActivator, ref lockTaken);
                if (!memory.ReplaceComponent(rawValue))
                {
                    // A failed store is traced as a warning and returns false; the lock is still
                    // released in finally.
                    base.syncObjectList.TraceEvent(TraceEventType.Warning, 0, "{0} SetValueInHardware({1}): FAILED to set memory to {1}", new object[] { this, nextPropStore });
                    return false;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
            return true;
        }

        public override void UpdateCondition()
        {
            // Builds the parameter from this instance under its fixed name.
            base.NetParameter = new BoolParameter(this.Name, this);
        }

        public override bool ShowIcon(out ushort nextPropStore)
        {
            // The out value is 0 whenever no memory is attached.
            nextPropStore = 0;
            XmlFileOptionsServerLayout memory = this.idEnabled;
            if (memory == null)
            {
                return false;
            }
            return memory.GenerateAssembly(out nextPropStore);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Clearing the reference makes later reads and writes return false instead of
                    // touching memory.
                    this.idEnabled = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            // Shows the memory object and the parameter's formatted value.
            return string.Format("{0}.HighSensitivityParameter[{1}]", this.idEnabled, base.FormattedValue);
        }
    }
}
