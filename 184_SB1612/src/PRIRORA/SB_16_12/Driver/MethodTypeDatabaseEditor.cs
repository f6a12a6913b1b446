/*
 * Builds the Dante module IO for each number the base passes in: number 2 becomes a
 * DanteModuleWithSrc and every other number a plain DanteModule.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_16_12.Driver {
    internal sealed class MethodTypeDatabaseEditor : SourceDeviceIOBuilder<DanteDeviceIO> {
        protected override DanteDeviceIO BuildOne(Slot slot, int number) {
            return number == 2
                ? (DanteDeviceIO)new DanteModuleWithSrc(slot, number)
                : new DanteModule(slot, number);
        }

    }
}
