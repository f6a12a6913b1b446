/*
 * Source IO builder that creates one ChannelSwitchInput per slot and number;
 * FileListGroupAttribute sets its Count from the specification's channel switch count.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class QueueSettingsGroupAttribute : SourceDeviceIOBuilder<ChannelSwitchInput>
    {
        protected override ChannelSwitchInput BuildOne(Slot slot, int number)
        {
            return new ChannelSwitchInput(slot, number);
        }
    }
}
