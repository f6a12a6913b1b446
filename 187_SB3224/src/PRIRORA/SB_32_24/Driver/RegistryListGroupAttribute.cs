/*
 * Source IO builder that creates one DanteModule per slot and number, sized by the specification's
 * Dante module count.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class RegistryListGroupAttribute : SourceDeviceIOBuilder<DanteModule>
    {
        protected override DanteModule BuildOne(Slot slot, int number)
        {
            return new DanteModule(slot, number);
        }
    }
}
