/*
 * Event data that names a DSP resource by its redundancy rank and an index, both fixed at
 * construction. Derived event args reuse its ToString as a suffix.
 */
using System;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice
{
    public class RedundantDspResourceEventArgs : EventArgs
    {
        private readonly RedundancyRank dspRedundancyRank;
        private readonly int index;

        public RedundantDspResourceEventArgs(RedundancyRank dspRedundancyRank, int index)
        {
            this.dspRedundancyRank = dspRedundancyRank;
            this.index = index;
        }

        public RedundancyRank DspRedundancyRank => dspRedundancyRank;

        public int Index => index;

        public override string ToString()
        {
            // For example, index 3 gives "Index 3 in <rank> OCP".
            return string.Format("Index {0} in {1} OCP", Index, DspRedundancyRank);
        }
    }
}
