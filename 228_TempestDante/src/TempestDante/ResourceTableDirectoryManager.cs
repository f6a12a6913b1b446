/*
 * Answers a poll that names a Dante device by sending that device's receive-channel subscriptions
 * to the displays. Input ignores anything but a string list whose first entry is a non-empty name
 * matching an open routing device.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using System.Linq;

namespace PRIRORA.TempestDante
{
    internal class ResourceTableDirectoryManager : AssignerFunction
    {
        public ResourceTableDirectoryManager() : base("DanteSubscriptionsFunction", AssignerRegularity.Poll, 0, 0, DisplayAs.TwoStrings, null, InputValidity.Strings, OutputValidity.Strings, DisplayUnits.None, LedColourType.None, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            if (!(e is StringListValueEventArgs stringListValue))
            {
                return;
            }

            var deviceName = stringListValue.StringListValue.FirstOrDefault();
            if (string.IsNullOrEmpty(deviceName))
            {
                return;
            }

            // Matches on the provisional name, and only the first device with that name is used.
            var routingDevice = RoutingDevice.GetAllOpenRoutingDevices().FirstOrDefault(r => r.Names.ProvisionalName == deviceName);
            if (routingDevice == null)
            {
                return;
            }

            // Unsubscribed channels become empty strings, so each list position still matches a
            // channel. With the name inserted first, a device "A" with one channel subscribed to
            // "x" and one unsubscribed yields ["A", "x", ""].
            var subscriptions = routingDevice.DeviceRxChannels.AllChannels.Select(r => r.SubscriptionName ?? "").ToList();
            if (subscriptions == null)
            {
                return;
            }

            subscriptions.Insert(0, deviceName);

            SendToDisplays(new StringListValueEventArgs(subscriptions));
        }
    }
}
