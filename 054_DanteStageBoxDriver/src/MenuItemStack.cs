/*
 * Builds the device IO for one slot of a stage box from its IO family profile. Audio profiles
 * produce channels from the held resources and channel ranges, serial profiles produce none, and
 * any other style throws.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
	internal sealed class MenuItemStack : AudioDeviceIOBuilder
	{
		private readonly DanteChannelRanges channelRanges;
		/// <summary>
		/// Not readonly, because disposing clears it.
		/// </summary>
		private ResourceImporter resources;

		public MenuItemStack(ResourceImporter resources, DanteChannelRanges channelRanges)
		{
			this.resources = resources;
			this.channelRanges = channelRanges;
		}

		public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			Slot slot = ioFamilyProfile.Slot;
			switch (ioFamilyProfile.IoStyle)
			{
				// An undefined style, or any value outside the listed cases, is rejected rather
				// than yielding an empty array.
				case IoStyle.Undefined:
					throw new ArgumentException();
				case IoStyle.Audio:
					return SolutionCollection.EditFunctionAndDisconnectNetwork(resources, slot, InputCount, channelRanges).ToArray<DeviceIO>();
				case IoStyle.Serial:
					return new DeviceIO[0];
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Only the reference is dropped; the importer itself is not disposed here.
					resources = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
