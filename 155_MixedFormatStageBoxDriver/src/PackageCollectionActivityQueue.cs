/*
 * Builds each source device I/O for a slot as a DigitalInputPairDriver, passing the slot and
 * number through unchanged.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed class PackageCollectionActivityQueue : SourceDeviceIOBuilder<DigitalInputPairDriver>
    {
        protected override DigitalInputPairDriver BuildOne(Slot slot, int number)
        {
            return new DigitalInputPairDriver(slot, number);
        }
    }
}
