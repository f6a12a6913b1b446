/*
 * Creates the Dante module objects for a slot, one per number.
 */
namespace SB_16_12.Driver
{
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.SB_16_12.Driver;

    internal sealed class DanteModuleBuilder: SourceDeviceIOBuilder<DanteDeviceIO>
    {
        public DanteModuleBuilder()
        {
        }

        protected override DanteDeviceIO BuildOne(Slot slot, int number)
        {
            // Number 2 alone gets the DanteModuleWithSrc variant, and every other number gets a
            // plain DanteModule.
            if(number == 2)
            {
                return new DanteModuleWithSrc(slot, number);
            }
            return new DanteModule(slot ,number);
        }
    }
}
