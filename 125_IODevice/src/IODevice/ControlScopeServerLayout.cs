/*
 * Event arguments that carry a redundancy rank, an integer index and a redundancy status. All
 * three are fixed through the constructor, and because their setters are private, code outside the
 * class can only read them.
 */
using System;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice
{
    using RedundancyRank = PRIRORA.NetworkTypes.Redundancy.RedundancyRank;
    using RedundancyStatus = PRIRORA.NetworkTypes.Redundancy.RedundancyStatus;

    public class ControlScopeServerLayout : EventArgs
    {
        private RedundancyRank rank;
        private int index;
        private RedundancyStatus status;

        public ControlScopeServerLayout(RedundancyRank rank, int index, RedundancyStatus status)
        {
            // The constructor assigns through the private setters, which store values as given
            // with no checks, so any rank, status or index, including a negative one, is kept
            // unchanged.
            this.DspCoreRedundancyRank = rank;
            this.Index = index;
            this.RedundancyStatus = status;
        }

        /// <summary>
        /// Returns the rank passed to the constructor under the name DspCoreRedundancyRank.
        /// </summary>
        public RedundancyRank DspCoreRedundancyRank
        {
            get
            {
                return this.rank;
            }
            private set
            {
                this.rank = value;
            }
        }

        public int Index
        {
            get
            {
                return this.index;
            }
            private set
            {
                this.index = value;
            }
        }

        public RedundancyStatus RedundancyStatus
        {
            get
            {
                return this.status;
            }
            private set
            {
                this.status = value;
            }
        }
    }
}
