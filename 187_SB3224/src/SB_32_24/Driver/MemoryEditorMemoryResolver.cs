/*
 * Builds DanteModule items for the base builder, one per requested slot and number, each given the
 * parameter range builder from the base class's Resources.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    internal sealed class MemoryEditorMemoryResolver : SourceDeviceIOBuilder<DanteModule>
    {
        public MemoryEditorMemoryResolver() : base()
        {
        }

        protected override DanteModule BuildOne( Slot slot, int number )
                => new DanteModule( slot, number, Resources.ParameterRangeBuilder );
    }
}
