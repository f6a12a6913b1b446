/*
 * Builds one ChannelSwitchInput per slot and number and passes each the parameter range builder
 * from Resources, as the per-item step of a source device IO builder.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class PageSerializerActivityService : SourceDeviceIOBuilder<ChannelSwitchInput>
    {
        public PageSerializerActivityService()
        {
        }

        protected override ChannelSwitchInput BuildOne(Slot slot, int number)
        {
            return new ChannelSwitchInput(slot, number, Resources.ParameterRangeBuilder);
        }
    }
}
