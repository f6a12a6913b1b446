/*
 * Writes a redundancy-enabled flag to hardware through the CommandServiceServerLayout exposed by
 * UncheckMethod. If that service is null when CopyEmulator is called, the flag is stored as
 * pending and returns false. The QuoteReference override then applies the pending flag after the
 * base step and clears it. Both paths take syncRoot, so the flag cannot be stored just after
 * QuoteReference has checked for it, and a later request overwrites an earlier pending one.
 */
using PRIRORA.Severity;
using System.Linq;

namespace PRIRORA.IODevice
{
    public sealed class MemorySettingsServerLayout : MemorySiteServerLayout
    {
        private bool? pendingState;
        private readonly object syncRoot = new object();

        public MemorySettingsServerLayout()
        {
        }

        #region TraceSource
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RedundancyEnabledController", true);
        #endregion

        protected override void QuoteReference()
        {
            base.QuoteReference();

            lock (this.syncRoot)
            {
            if (this.pendingState.HasValue)
            {
                this.SetStateToHardware(this.pendingState.Value, this.UncheckMethod);
                this.pendingState = null;
            }
            }
        }

        /// <summary>
        /// Returns true when the flag was written at once and false when it was deferred until
        /// QuoteReference runs.
        /// </summary>
        public bool CopyEmulator(bool enabled)
        {
            lock (this.syncRoot)
            {
                CommandServiceServerLayout item = this.UncheckMethod;
                if (item == null)
                {
                    this.pendingState = enabled;

                    return false;
                }

            this.SetStateToHardware(enabled, item);

            return true;
            }
        }

        #region Functions
        #region Setters

        /// <summary>
        /// Builds an array with one copy of the flag for each of the GenerateDockingPane entries; a
        /// count of 3 with true gives [true, true, true], and a count of 0 gives an empty array.
        /// </summary>
        private bool[] CreateStates(bool enabled)
        {
            return Enumerable.Range(0, this.GenerateDockingPane).Select(u => enabled).ToArray();
        }

        private void SetStateToHardware(bool enabled, CommandServiceServerLayout service)
        {
            MemorySettingsServerLayout.trace.TraceInformation("Set state to hardware - is redundancy enabled: {0}", enabled);

            service.AttachNode(this.CreateStates(enabled));
        }

        #endregion
        #endregion
    }
}
