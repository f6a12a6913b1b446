using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{

    /// <summary>
    /// Builds the Dante modules of a slot.
    /// </summary>
    /// <seealso cref="SourceDeviceIOBuilder{DanteDeviceIO}"/>
    internal sealed class ActivatorSetMethodTree
        : SourceDeviceIOBuilder<DanteDeviceIO>
    {
        /// <summary>
        /// Constructs new instance of DanteModuleWithSrc
        /// if number == 2, DanteModule
        /// else for all other index numbers.
        /// </summary>
        /// <param name="slot">The processing slot.</param>
        /// <param name="number">IODevice index (starts at 0).</param>
        /// <returns>The new Dante module.</returns>
        protected override DanteDeviceIO BuildOne(Slot slot, int number)
        {
            // Index 2, counting from 0 so the third module, is the only one built as
            // DanteModuleWithSrc. Every other index gets a plain DanteModule.
            if (number == 2) return new DanteModuleWithSrc(slot, number);
            return new DanteModule(slot, number);
        }

    }

}
