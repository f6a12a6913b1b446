/*
 * Creates the Dante module I/O objects for the base source builder, choosing the concrete module
 * type from each module's number.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal sealed class DanteModulesBuilder : SourceDeviceIOBuilder<DanteDeviceIO>
    {
        #region Methods

        protected override DanteDeviceIO BuildOne(Slot slot, int number)
        {
            // Only number 2 gets the DanteModuleWithSrc variant; any other number gives a plain
            // DanteModule.
            if (number == 2)
            {
                return new DanteModuleWithSrc(slot, number);
            }
            return new DanteModule(slot, number);
        }

        #endregion
    }
}
