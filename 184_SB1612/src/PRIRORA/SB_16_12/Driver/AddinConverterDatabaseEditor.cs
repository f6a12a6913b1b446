/*
 * Creates one ChannelSwitchInput for each slot and number that the SourceDeviceIOBuilder base
 * passes to BuildOne.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_16_12.Driver {
    internal sealed class AddinConverterDatabaseEditor : SourceDeviceIOBuilder<ChannelSwitchInput> {
        protected override ChannelSwitchInput BuildOne(Slot slot, int number) {
            return new ChannelSwitchInput(slot, number);
        }
    }
}
