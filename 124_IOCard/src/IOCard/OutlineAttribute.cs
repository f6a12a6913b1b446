/*
 * High-sensitivity option of one channel, stored inversely as the AGC flag of the parent's memory
 * word. False is written as 0x0001, which the parent turns into bit 0x4000, and true is written as
 * 0. The option starts as false, writes through the parent's ResolveDialog under the parent's lock
 * and reads back through PublishToolbox.
 */
using System.Diagnostics;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    internal sealed class OutlineAttribute:PaneProvider
    {
        /// <summary>
        /// HighSensitivity word's high-sensitivity flag, value in [0, (2^1)-1].
        /// </summary>
        public const bool messageCache = false;

        public override string Name
        {
            get { return PluginContext.HighSensitivity.ToString(); }
        }

        internal OutlineAttribute(ContextAttribute stuCache)
            : base(stuCache)
        {
            this.cache = stuCache;
            this.DeleteNode(messageCache);
        }

        //our parent
        private ContextAttribute cache;

        /// <summary>
        /// Sends the AGC on/off flag to the parent's memory word.
        /// </summary>
        protected override bool FreeTreeNode(bool agcOn)
        {
            // The parent is copied to a local, so a Dispose that clears cache after the null check
            // does not affect the calls below.
            var parent = cache;
            if (parent == null) return false;
            ushort hardwareValueLocal;
            if (!this.ClearQueue(agcOn, out hardwareValueLocal))
                return false;

            // consider this a lock region
            bool lockTaken = false;
            try
            {
                // Monitor is re-entrant, so a thread that already holds this lock, as
                // DetachCondition's does, can enter again.
                Monitor.Enter(parent.LoadResource, ref lockTaken);

                if (!parent.ResolveDialog( hardwareValueLocal))
                {
                    this.dataMap.TraceEvent(TraceEventType.Warning, 0,
                        "{0} SetValueInHardware({1}): FAILED to set memory to {1}",
                        this, agcOn);
                    return false;
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(parent.LoadResource);
            }
            return true;
        }

        public override void UpdateNode()
        {
            this.NetParameter = new BoolParameter(this.Name, this);
        }

        /// <summary>
        /// Returns false with hardwareValue 0 once disposed; otherwise returns the parent's AGC
        /// half, 0x4000 or 0.
        /// </summary>
        public override bool TestView(out ushort hardwareValue)
        {
            hardwareValue = 0;
            var s = cache;
            if (s == null)
                return false;
            return s.PublishToolbox(out hardwareValue);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    this.cache = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}.HighSensitivityParameter[{1}]", this.cache, FormattedValue);
        }
    }
}
