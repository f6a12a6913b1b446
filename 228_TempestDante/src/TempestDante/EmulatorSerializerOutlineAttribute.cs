/*
 * Answers a string-list input by sending the displays the device name it carries, followed by the
 * subscription name of each receive channel on the open routing device with that provisional name.
 * Input that is not a string list, has an empty first entry, or matches no device sends nothing.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante
{
	class EmulatorSerializerOutlineAttribute : AssignerFunction
	{
		public EmulatorSerializerOutlineAttribute()
			: base("DanteSubscriptionsFunction", AssignerRegularity.OutputUnpolled, 0, 0, DisplayAs.List,
				  null, InputValidity.Any, OutputValidity.Any, DisplayUnits.None, LedColourType.Red, true)
		{
		}

		protected override void Input(ValueEventArgs e)
		{
			if (!(e is StringListValueEventArgs t))
				return;

			string deviceName = t.StringListValue.FirstOrDefault();
			if (string.IsNullOrEmpty(deviceName))
				return;

			// The name match is exact, and if several open devices share the name, the first one
			// found is used.
			var device = RoutingDevice.GetAllOpenRoutingDevices().FirstOrDefault(d => d.Names.ProvisionalName == deviceName);
			if (device == null)
				return;

			// A channel with no subscription becomes an empty string, so each position still lines
			// up with the channel order.
			var channelNames = device.DeviceRxChannels.AllChannels.Select(channel => channel.SubscriptionName ?? string.Empty).ToList();
			if (channelNames == null)
				return;

			// Example: device "A" with one channel subscribed to "X" and one unsubscribed yields
			// ["A", "X", ""].
			channelNames.Insert(0, deviceName);
			this.SendToDisplays(new StringListValueEventArgs(channelNames));
		}
	}
}
