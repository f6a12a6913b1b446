/*
 * Builds the Dante device IO for a slot and picks the concrete module class from the number.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    sealed class DanteModuleBuilder : SourceDeviceIOBuilder<DanteDeviceIO>
    {
        protected override DanteDeviceIO BuildOne(Slot slot, int number)
        {
            // Number 2 gets DanteModuleWithSrc; any other number, such as 1 or 3, gets a plain
            // DanteModule.
            if (number == 2)
            {
                return new DanteModuleWithSrc(slot, number);
            }
            return new DanteModule(slot, number);
        }
    }
}
