/*
 * Supplies a SourceDeviceIOBuilder base with BuildOne, which makes a digital input pair driver for
 * a given slot and number.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DomainFactoryEditorSerializer : SourceDeviceIOBuilder<DigitalInputPairDriver>
    {
        public DomainFactoryEditorSerializer() { }

        /// <summary>
        /// Each call creates a fresh driver, and nothing is cached or reused.
        /// </summary>
        protected override DigitalInputPairDriver BuildOne(Slot slot, int number)
        {
            return new DigitalInputPairDriver(slot, number);
        }
    }
}
