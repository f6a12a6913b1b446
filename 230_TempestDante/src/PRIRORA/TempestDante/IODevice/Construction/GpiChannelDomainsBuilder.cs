/*
 * Builds the IO domains of one GPIO channel by passing the base builder a count of 1, the Gpio
 * signal, 0xFFFFFFFF and two nulls.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public class GpiChannelDomainsBuilder : DeviceIODomainsBuilder
    {
        public GpiChannelDomainsBuilder(
            Slot slot,
            int channelNumber,
            IoStyle ioStyle)
            : base(slot, channelNumber, 1, ioStyle, Signals.Gpio, 0xFFFFFFFF, null, null)
        {
        }
    }
}
