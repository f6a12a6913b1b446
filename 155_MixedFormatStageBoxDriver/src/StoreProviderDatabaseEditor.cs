/*
 * BuildOne turns a slot and a number into one DigitalInputPairDriver for the inherited
 * SourceDeviceIOBuilder.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.MixedFormatStageBox.Driver;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class StoreProviderDatabaseEditor : SourceDeviceIOBuilder<DigitalInputPairDriver>
    {
        protected override DigitalInputPairDriver BuildOne(PRIRORA.SolraLor.Domains.Slot slot, int number)
        {
            return new DigitalInputPairDriver(slot, number);
        }
    }
}
