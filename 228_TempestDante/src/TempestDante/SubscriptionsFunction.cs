/*
 * Assigner function that reads a device name from the first entry of a string-list input. It finds
 * the open routing device with that browsed name and sends the displays a list made of the name
 * followed by each receive channel's subscription name.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante
{
	class SubscriptionsFunction : AssignerFunction
	{

		public SubscriptionsFunction()
			: base("DanteSubscriptionsFunction", AssignerRegularity.individual, 0, 0, DisplayAs.StringListView, null, InputValidity.PresetEventFull, OutputValidity.PresetEventFull, DisplayUnits.None, LedColourType.None, true)
		{

		}

		protected override void Input(ValueEventArgs e)
		{
			var device = e as StringListValueEventArgs;

			// Input that is not a string list, has an empty first entry or names no open device is
			// silently ignored, and no output is sent.
			if (device == null)
			{
				return;
			}

			var nameDevice = device.StringListValue.FirstOrDefault();
			if (string.IsNullOrEmpty(nameDevice))
			{
				return;
			}

			var outch = RoutingDevice.GetAllOpenRoutingDevices().FirstOrDefault(d => d.Names.BrowsedName == nameDevice);
			if (outch == null)
			{
				return;
			}

			// Unsubscribed channels become empty strings, so positions still match channel order;
			// for example ["Mic1"] with channels subscribed "Ch1" and none gives
			// ["Mic1","Ch1",""].
			var subList = outch.DeviceRxChannels.AllChannels.Select(Name => Name.SubscriptionName ?? string.Empty).ToList();
			if (subList == null)
			{
				return;
			}

			subList.Insert(0, device.StringListValue[0]);

			SendToDisplays(new StringListValueEventArgs(subList));
		}
	}

}
