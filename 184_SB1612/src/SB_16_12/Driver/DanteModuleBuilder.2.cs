/*
 * Builds the DanteDeviceIO for a slot and number, returning a DanteModuleWithSrc for number 2 and
 * a DanteModule for any other number.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_16_12.Driver
{
    internal sealed class DanteModuleBuilder : SourceDeviceIOBuilder<DanteDeviceIO>
    {
        protected override DanteDeviceIO BuildOne(Slot slot, int number)
        {
            // Only number 2 gets the variant, so numbers 1 and 3 both fall through to DanteModule.
            if (number == 2)
            {
                return new DanteModuleWithSrc(slot, number);
            }

            return new DanteModule(slot, number);
        }
    }
}
