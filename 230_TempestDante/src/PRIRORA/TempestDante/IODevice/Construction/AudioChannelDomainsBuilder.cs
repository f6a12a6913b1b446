using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Concrete implementation of <see cref="DeviceIODomainsBuilder"/> which exposes domains that describe a single
    /// audio channel which occupies a single component.
    /// </summary>
    public class AudioChannelDomainsBuilder : DeviceIODomainsBuilder
    {
        /// <summary>
        /// Constructs a new <see cref="AudioChannelDomainsBuilder"/>.
        /// </summary>
        /// <param name="slot">The <paramref name="slot"/> that the channel is provisioned on.</param>
        /// <param name="channelNumber">The external channel number that this channel will provide.</param>
        /// <param name="componentCount">The component count with which to initialise the <see cref="Io"/>,
        /// should be 1 since each channel only occupies 1 component.</param>
        /// <param name="ioStyle">The <see cref="NetworkTypes.RoutingAssignerArgs.IoStyle"/> which applies to the <see cref="Io"/> domain.</param>
        public AudioChannelDomainsBuilder(Slot slot, int channelNumber, int componentCount, NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
            : base(slot, channelNumber, componentCount, ioStyle, Signals.Audio, 1, null, null)
        {
        }
    }
}
