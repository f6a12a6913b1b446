/*
 * Event data that adds a RedundancyStatus to the DSP rank and index held by the base class.
 */
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice
{
    public class RedundancyStatusEventArgs : RedundantDspResourceEventArgs
    {
        private readonly RedundancyStatus redundancyStatus;

        public RedundancyStatusEventArgs(RedundancyRank dspRedundancyRank, int index, RedundancyStatus redundancyStatus) : base(dspRedundancyRank, index)
        {
            this.redundancyStatus = redundancyStatus;
        }

        public RedundancyStatus RedundancyStatus => redundancyStatus;

        public override string ToString()
        {
            // Produces "<status> at Index <n> in <rank> OCP" by prefixing the base description.
            return string.Format("{0} at {1}", RedundancyStatus, base.ToString());
        }
    }
}
