/*
 * Builds the Dante modules, making number 2 a DanteModuleWithSrc and every other number a plain
 * DanteModule.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using PRIRORA.IODevice;

    using SolraLor.Domains;

    using TempestDante.IODevice;
    using TempestDante.IODevice.Construction;

    internal sealed class SolutionQueueMethodTree : SourceDeviceIOBuilder<DanteDeviceIO>
    {
        protected override DanteDeviceIO BuildOne(Slot slot, int number)
        {
            if (number == 2)
            {
                return new DanteModuleWithSrc(slot, number);
            }
            return new DanteModule(slot, number);
        }
    }
}
