/*
 * Turns a slot's IO family profile into an array of per-channel device IO objects, channels
 * numbered from 1. Receive-only profiles use InputCount, multi-transmit profiles use OutputCount
 * with the element type chosen by OutputsHaveOwnership, and every other style throws.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	internal sealed class ActionActivityQueue : DeviceIOBuilder
	{
		public ushort InputCount { get; set; }
		public ushort OutputCount { get; set; }
		public bool OutputsHaveOwnership { get; set; } = true;

		public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			switch (ioFamilyProfile.IoStyle)
			{
				case IoStyle.RxOnly:
					// Range starts at 1, so InputCount 3 gives channels 1, 2, 3, and zero gives an
					// empty array.
					return Enumerable.Range(1, InputCount).Select(channelNubmer => new ConnectionTokenActivityQueue((ushort) ioFamilyProfile.Slot, channelNubmer)).ToArray();
				case IoStyle.TxMulti:
					// Ownership defaults to true, so this branch needs an explicit false.
					if (!OutputsHaveOwnership) { return Enumerable.Range(1, OutputCount).Select(channelNumber => new StreamDictionaryActivityQueue((ushort) ioFamilyProfile.Slot, channelNumber)).ToArray(); }
					return Enumerable.Range(1, OutputCount).Select(channelNumber => new EditorAttributeActivityQueue((ushort) ioFamilyProfile.Slot, channelNumber)).ToArray();
				case IoStyle.RxMulti:
					throw new ArgumentException();
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}

}
