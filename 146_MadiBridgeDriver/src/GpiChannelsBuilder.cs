/*
 * Builds the four GPI channels for one slot from its IO family profile: the Flow style gives
 * inputs and the Distributed style gives outputs. The Bridge style throws ArgumentException, and
 * any other style throws ArgumentOutOfRangeException.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace MadiBridge.Driver
{
	internal sealed class GpiChannelsBuilder : DeviceIOBuilder
	{
		public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			switch (ioFamilyProfile.IoStyle)
			{
				case IoStyle.Bridge:
					throw new ArgumentException();

				case IoStyle.Flow:
					// Enumerable.Range(1, 4) yields channels 1, 2, 3 and 4, so channel numbers
					// start at one.
					return Enumerable.Range(1, 4).Select(channel => new GpiInput(ioFamilyProfile.Slot, channel)).ToArray<DeviceIO>();

				case IoStyle.Distributed:
					return Enumerable.Range(1, 4).Select(channel => new GpiOutput(ioFamilyProfile.Slot, channel)).ToArray<DeviceIO>();

				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
