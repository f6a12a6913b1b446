/*
 * Builds one DigitalInputPairDriver per slot and number whenever the base builder asks for one.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalInputPairIOBuilder : SourceDeviceIOBuilder<DigitalInputPairDriver>
    {
        public DigitalInputPairIOBuilder() { }

        protected override DigitalInputPairDriver BuildOne(
                PRIRORA.SolraLor.Domains.Slot slot, int number)
        {
            // Each call returns a new driver, so repeated calls never share instances.
            return new DigitalInputPairDriver(slot, number);
        }
    }
}
