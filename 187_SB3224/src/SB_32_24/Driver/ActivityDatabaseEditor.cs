using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

using PRIRORA.SB_32_24;


namespace SB_32_24.Driver
{
    /// <summary>
    ///     Factory for building a card driver conforming to these behaviours: DigitalPassiveOutput(count=32)
    /// </summary>
    internal sealed class ChannelSwitchInputBuilder: SourceDeviceIOBuilder<ChannelSwitchInput>
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public ChannelSwitchInputBuilder()
        {
        }


        /// <summary>
        /// Called once for each channel number in the slot. Every number gives a plain switch
        /// input, whatever its value.
        /// </summary>
        protected override ChannelSwitchInput BuildOne(Slot slot, int number)
        {
			return new ChannelSwitchInput(slot, number);
        }
    }
}
