/*
 * Builds one ChannelSwitchInput for each slot and number the SourceDeviceIOBuilder base asks for,
 * passing both values unchanged to its constructor.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_16_12.Driver
{
    internal sealed class ChannelSwitchInputBuilder : SourceDeviceIOBuilder<ChannelSwitchInput>
    {
        protected override ChannelSwitchInput BuildOne(Slot slot, int number)
        {
            return new ChannelSwitchInput(slot, number);
        }
    }
}
