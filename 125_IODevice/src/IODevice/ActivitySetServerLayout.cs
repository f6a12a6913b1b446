using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice {
    /// <summary>
    /// Provides services for port(s)
    /// </summary>
    public interface ActivitySetServerLayout {
        /// <summary>
        /// Gets or sets bit usage of this instance 
        /// </summary>
        bool SaveVector { get; set; }

        /// <summary>
        /// Gets index relatively to <see cref="RedundancyRank"/>'s port(s)
        /// </summary>
        ushort IndexInChain { get; }
    }
}
