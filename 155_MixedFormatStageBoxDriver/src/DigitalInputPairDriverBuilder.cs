/*
 * Supplies BuildOne to the SourceDeviceIOBuilder base, creating one DigitalInputPairDriver for
 * each slot and number it is given.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using LibraryDigitalInputPairDriver = PRIRORA.MixedFormatStageBox.Driver.DigitalInputPairDriver;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalInputPairDriverBuilder : SourceDeviceIOBuilder<LibraryDigitalInputPairDriver>
    {
        protected override LibraryDigitalInputPairDriver BuildOne(Slot slot, int number)
        {
            return new LibraryDigitalInputPairDriver(slot, number);
        }
    }
}
