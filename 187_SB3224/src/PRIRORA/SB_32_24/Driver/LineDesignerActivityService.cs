/*
 * Builds one DanteModule for a given slot and number and hands each module the parameter range
 * builder from Resources, as the per-item step of a source device IO builder.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class LineDesignerActivityService : SourceDeviceIOBuilder<DanteModule>
    {
        public LineDesignerActivityService()
        {
        }

        protected override DanteModule BuildOne(Slot slot, int number)
        {
            return new DanteModule(slot, number, Resources.ParameterRangeBuilder);
        }
    }
}
