/*
 * Builds ChannelSwitchInput objects, one for each number requested.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Implements a builder for ChannelSwitchInput objects.
	/// </summary>
	internal sealed class IconContextSymbolSite : SourceDeviceIOBuilder<ChannelSwitchInput>
	{
		/// <summary>
		/// Each switch gets the slot and its own number.
		/// </summary>
		protected override ChannelSwitchInput BuildOne(Slot slot, int number)
		{ return new ChannelSwitchInput(slot, number); }
	}
}
