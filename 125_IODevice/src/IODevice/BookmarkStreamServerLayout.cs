using System;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice {
    /// <summary>
    /// Provides data for port relevant events
    /// </summary>
    public class BookmarkStreamServerLayout : EventArgs {
        #region Fields
        /// <summary>
        /// Rank and index can be reassigned by handlers, unlike Status, which only the constructor
        /// sets.
        /// </summary>
        private RedundancyRank rank;
        /// <summary>
        /// Position within the rank's Ports; the value is stored without any range check.
        /// </summary>
        private int index;
        private PortLock status;
        #endregion Fields

        /// <summary>
        /// Initializes <see cref="BookmarkStreamServerLayout"/> class with the specified redundancy entry, index and port lock
        /// </summary>
        /// <param name="rank">The specified redundancy entry</param>
        /// <param name="index">Index of <see cref="RedundancyRank.Ports"/></param>
        /// <param name="status">Physical port status</param>
        public BookmarkStreamServerLayout(RedundancyRank rank, int index, PortLock status) {
            DspCoreRedundancyRank = rank;
            Index = index;
            Status = status;
        }

        /// <summary>
        /// Get or set the redundancy entry in which port subject to change
        /// </summary>
        public RedundancyRank DspCoreRedundancyRank {
            get => rank;
            set => rank = value;
        }

        /// <summary>
        /// Get or set index in which port subject to change
        /// </summary>
        public int Index {
            get => index;
            set => index = value;
        }

        /// <summary>
        /// Gets physical port status
        /// </summary>
        public PortLock Status {
            get => status;
            private set => status = value;
        }
    }
}
