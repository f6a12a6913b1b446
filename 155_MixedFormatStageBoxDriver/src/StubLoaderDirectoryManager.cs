/*
 * Builds one DigitalInputPairDriver per call of BuildOne, passing the slot and channel number
 * straight to its constructor.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed internal class StubLoaderDirectoryManager : SourceDeviceIOBuilder<DigitalInputPairDriver>
    {
        protected override DigitalInputPairDriver BuildOne(Slot slot, int number)
        {
            return new DigitalInputPairDriver(slot, number);
        }
    }
}
