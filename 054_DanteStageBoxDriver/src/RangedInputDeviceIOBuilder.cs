using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// A device IO builder that builds input channels within the given channel ranges and no output channels.
	/// </summary>
	internal sealed class RangedInputDeviceIOBuilder : AudioDeviceIOBuilder
	{
		/// <summary>
		/// Kept for the life of the builder and passed on each time input channels are built.
		/// </summary>
		private readonly DanteChannelRanges channelRanges;

		/// <summary>
		/// Creates a builder for the given channel ranges.
		/// </summary>
		/// <param name="channelRanges">The channel ranges the input channels are built for.</param>
		public RangedInputDeviceIOBuilder(DanteChannelRanges channelRanges)
		{
			this.channelRanges = channelRanges;
		}

		/// <summary>
		/// Input channels are built only inside the given ranges; asking for output channels gives
		/// an empty array, not an error.
		/// </summary>
		public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			var slot = ioFamilyProfile.Slot;
			switch (ioFamilyProfile.IoStyle)
			{
				case IoStyle.None:
					// Network-mapped IO has no meaning for this builder, so it is refused.
					throw new ArgumentException();
				case IoStyle.Input:
					return CompensatedInputChannelDriver.SortToolboxAndReplaceDomain(slot, InputCount, channelRanges).ToArray<DeviceIO>();
				case IoStyle.Output:
					return new DeviceIO[0];
				default:
					// Any IO style not named above is rejected.
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
