/*
 * Gain parameter tied to a host ClientDictionary card. It listens to the host's QuoteConnection
 * setting; on each change it logs the new level, calls CloseComponent and raises RangeChanged. Its
 * limits come from the LowerLimit and UpperLimit delegates of the FunctionOptions in
 * LoadPartition, which a derived class must assign before the limits are read. A write turns the
 * double into a ushort through ClearQueue and passes it to the host's GenerateDeployment while
 * holding the host's LoadResource lock. Dispose unhooks the handler, drops the host and disposes
 * the range.
 */
using System;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
    /// <summary>From gain parameter enable read and write operations.</summary>
    public abstract class DeviceLayout : Directory, IDecibelRange
    {
        #region Attributes
        private ClientDictionary parent;
        private FunctionOptions memb;
        #endregion Attributes

        #region TreeItemFrame
        #region Cons

        /// <summary>Constructor receiving BaseCard reference.</summary>
        protected internal DeviceLayout(ClientDictionary parent)
            : base(parent)
        {
            GainParameterHost = parent;
            // This subscribes to the host's setting, and only Dispose removes it. Until then the
            // host's event keeps this object reachable and keeps calling CheckMenu.
            parent.QuoteConnection.ValueChanged += this.CheckMenu;
        }

        #endregion Cons

        #region Prop
        /// <summary>Card which you can read settings from to calculate gain.</summary>
        protected ClientDictionary GainParameterHost
        {
            get { return parent; }
            private set { parent = value; }
        }

        /// <summary>Show range properties.</summary>
        protected FunctionOptions LoadPartition
        {
            get { return memb; }
            set { memb = value; }
        }

        /// <summary>Show boundaries.</summary>
        public double LowerLimitDecibels
        {
            get
            {
                // LoadPartition must already be assigned; if it is null, reading it here throws
                // NullReferenceException instead of returning 0.
                FunctionOptions currentRange = this.LoadPartition;
                Func<double> lower = currentRange.LowerLimit;
                // A missing delegate gives 0. For example, with only UpperLimit set to return 100,
                // the limits are 0 and 100.
                return lower == null ? 0 : lower();
            }
        }

        /// <summary>Show boundaries.</summary>
        public double UpperLimitDecibels
        {
            get
            {
                FunctionOptions currentRange = this.LoadPartition;
                Func<double> upper = currentRange.UpperLimit;
                return upper == null ? 0 : upper();
            }
        }

        #endregion Prop

        #region Meth
        /// <summary>Get current value of card level setting.</summary>
        protected double LoadBookmark()
        {
            ClientDictionary card = this.GainParameterHost;
            if (card == null)
                throw new InvalidOperationException("No host attached to gain device parameter");
            // This reads the same host setting whose ValueChanged event triggers CheckMenu.
            return card.QuoteConnection.GetRealValue();
        }

        /// <summary>Limits a value to the boundaries.</summary>
        protected override double UncheckBookmark(double theValue)
        {
            // The limits are read anew on each call, so a change to the range delegates takes
            // effect at once.
            return DockingPaneConverterPaneSite.LoadMenuItem<double>(theValue, this.LowerLimitDecibels, this.UpperLimitDecibels);
        }

        protected override bool ReducePartition(double val, double operatingLevel)
        {
            return TreeNodeInvoker.DetachMenu(val, operatingLevel);
        }

        public override bool TestView(out ushort memberCount)
        {
            memberCount = default(ushort);
            ClientDictionary card = this.GainParameterHost;
            if (card == null)
                return false;
            // The host fills the count; with no host it stays 0 and false is returned.
            return card.ReplaceWindow(out memberCount);
        }
        #endregion Meth
        #endregion TreeItemFrame

        #region SelectionStackConfirm
        protected sealed override bool FreeTreeNode(double p)
        {
            // Not writable
            if (!this.IsActive)
            {
                // An inactive parameter is never sent to the card; the skipped write is only
                // traced at Verbose level.
                this.dataMap.TraceEvent(TraceEventType.Verbose, 0, "{0} WriteToMemory: parameter is not active, so not writing {1} to memory", this, p);
                return false;
            }

            ushort val;
            // This converts p to a ushort through the ResourceInfo<ushort, double> view of this
            // object. If the conversion fails, nothing is written and nothing is logged.
            if (!((ResourceInfo<ushort, double>)this).ClearQueue(p, out val))
                return false;

            ClientDictionary card = this.GainParameterHost;
            if (card != null)
            {
                // The host's LoadResource lock is held around the write, so other code that locks
                // the same object cannot run at the same moment.
                lock (card.LoadResource)
                {
                    if (!card.GenerateDeployment(val))
                    {
                        this.dataMap.TraceEvent(TraceEventType.Warning, 0, "{0} WriteToMemory: FAILED to set memory to {1}", this, p);
                        return false;
                    }
                }
            }
            // The method also returns true when there is no host, even though nothing was written.
            return true;
        }
        #endregion SelectionStackConfirm

        #region Local
        /// <summary>Operating level has changed, call AddActivity.</summary>
        private void CheckMenu(Object sender, EventArgs e)
        {
            // The sender is read as the host's setting only to log its new level with two
            // decimals.
            IRealValueSetting dialControl = sender as IRealValueSetting;
            this.dataMap.TraceEvent(TraceEventType.Information, 0,"{0} OperatingLevelSettingOnValueChanged: gain recalculating for new OpLvl {1}dBu", this, dialControl.GetRealValue().ToString("F2"));
            // CloseComponent runs first and RangeChanged is raised after it, so subscribers are
            // notified only once it has returned.
            this.CloseComponent();
            AddActivity();
        }
        #endregion Local

        #region Net
        /// <summary>Method for updating value if a gain parameter is used.</summary>
        public override void UpdateNode()
        {
            NetParameter = new GainParameter(Name, this, this);
        }
        #endregion Net

        #region Interface
        #region IDecibelRange Members
        /// <summary>The boundaries for a card parameter or control.</summary>
        public event EventHandler RangeChanged;
        #endregion IDecibelRange Members

        #endregion Interface

        #region First

        protected void AddActivity()
        {
            // The handler is copied to a local first, so a subscriber leaving between the null
            // check and the call cannot cause a null invocation.
            EventHandler handler = RangeChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region SelectionStackConfirm
        public override string PrintAspect
        {
            get
            {
                // Print boundaries.
                return this.LoadPartition.ToString();
            }
        }
        #endregion SelectionStackConfirm

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            // Unhooking first stops CheckMenu from running on an object being disposed. Clearing
            // the host means a second Dispose skips this block.
            ClientDictionary card = this.GainParameterHost;
            if (card != null)
            {
                IRealValueSetting opLvlSetting = card.QuoteConnection;
                if (opLvlSetting != null)
                    opLvlSetting.ValueChanged -= CheckMenu;
                this.GainParameterHost = null;
            }
            FunctionOptions range = this.LoadPartition;
            if (range != null)
                range.Dispose();
            base.Dispose(disposing);
        }
        #endregion IDisposable


        public override string ToString()
        {
            // For example, host H, name N and value 3.456 give "H.N[3.46dB]".
            return string.Format("{0}.{1}[{2}dB]", this.Host, this.Name, this.FormattedValue.ToString("F2"));
        }

    }
}
