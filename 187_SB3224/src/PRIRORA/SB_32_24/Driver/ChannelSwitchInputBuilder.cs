/*
 * Creates ChannelSwitchInput objects for a source IO builder: the base class chooses when BuildOne
 * runs and which numbers it passes, and this class hands slot and number to the constructor.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24 ;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
	internal sealed class ChannelSwitchInputBuilder : SourceDeviceIOBuilder < ChannelSwitchInput >
	{
		public ChannelSwitchInputBuilder()
		{
		}
		
		protected override ChannelSwitchInput BuildOne(Slot slot, int number)
		{
			return new ChannelSwitchInput(slot, number);
		}
	}
}
