using System; using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SB_32_24.Driver;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Builds a ChannelSwitchInput driver object for each channel switch input in a slot.
    /// </summary>
    internal sealed class AssistantFactoryBuilderType : SourceDeviceIOBuilder<ChannelSwitchInput>
    {
        public AssistantFactoryBuilderType() : base()
        { }

        /// <summary>
        /// The number is passed straight through from the base builder, and ranges come from the
        /// shared Resources.
        /// </summary>
        protected override ChannelSwitchInput BuildOne(Slot slot, int number)
        {
            return new ChannelSwitchInput(slot, number, Resources.ParameterRangeBuilder);
        }
    }
}
