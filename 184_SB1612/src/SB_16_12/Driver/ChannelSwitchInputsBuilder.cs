/*
 * Creates each channel switch input from its slot and number. The base source builder decides how
 * many to create through its Count, which the owning driver sets.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal sealed class ChannelSwitchInputsBuilder : SourceDeviceIOBuilder<ChannelSwitchInput>
    {
        #region Methods

        protected override ChannelSwitchInput BuildOne(Slot slot, int number)
        {
            return new ChannelSwitchInput(slot, number);
        }

        #endregion
    }
}
