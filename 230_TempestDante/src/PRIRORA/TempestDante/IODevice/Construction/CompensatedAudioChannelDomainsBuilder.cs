using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Represents an object that builds the <see cref="Channel"/> domains that host both nominated
    /// <see cref="Signals"/> types for a connected Dante device I/O channel.
    /// </summary>
    public class CompensatedAudioChannelDomainsBuilder : DeviceIODomainsBuilder
    {
        private const string compensatedSuffix = " (Compensated)";

        /// <summary>
        /// The domain name suffix is fixed, so each domain built here gets " (Compensated)"
        /// appended, and no secondary signal type is set.
        /// </summary>
        public CompensatedAudioChannelDomainsBuilder(Slot slot, int channelNumber, int componentCount, IoStyle ioStyle)
            : base(slot, channelNumber, componentCount, ioStyle, Signals.Audio,
                  1, null /*secondary type*/,
                  compensatedSuffix /*device domain name suffix*/)
        {
        }
    }
}
