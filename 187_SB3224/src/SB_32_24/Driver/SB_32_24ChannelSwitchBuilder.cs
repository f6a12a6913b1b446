/*
 * Supplies its SourceDeviceIOBuilder base with a way to turn a slot and number into a
 * ChannelSwitchInput.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// SB 32.24 channel switch builder
	/// </summary>
	internal sealed class SB_32_24ChannelSwitchBuilder : SourceDeviceIOBuilder<ChannelSwitchInput>
	{
		public SB_32_24ChannelSwitchBuilder() { }

		protected override ChannelSwitchInput BuildOne( Slot slot, int number )
		{
			return new ChannelSwitchInput( slot, number );
		}
	}
}
