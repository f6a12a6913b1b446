using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Builds a DanteModule driver object for each Dante module in a slot.
    /// </summary>
    internal sealed class MemoryScopeBuilderType : SourceDeviceIOBuilder<DanteModule>
    {
        public MemoryScopeBuilderType() : base()
        { }

        /// <summary>
        /// Builds one module for each number the base builder supplies, with ranges taken from the
        /// shared Resources.
        /// </summary>
        protected override DanteModule BuildOne(Slot slot, int number)
        {
            return new DanteModule(slot, number,
                Resources.ParameterRangeBuilder);
        }
    }
}
