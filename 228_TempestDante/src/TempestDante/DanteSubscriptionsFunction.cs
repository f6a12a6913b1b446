using SolteRen.Routing;
using PRIRORA.AssignerLib;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Replies to a device name with that name followed by the subscription name of each of its
    /// receive channels.
    /// </summary>
    internal class DanteSubscriptionsFunction : AssignerFunction
    {
        public DanteSubscriptionsFunction() : base("DanteSubscriptionsFunction", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsStringList, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }
        /// <summary>
        /// The main function that each assigner function must implement. The function takes the input if passed and process it
        /// and then optionally output the result, possibly an error, by calling the SendToDisplay function.
        /// </summary>
        /// <param name="e">The object containing the event data.</param>
        protected override void Input(ValueEventArgs e)
        {
            if (e is StringListValueEventArgs stringListArgs)
            {
                // Only the first list entry is used as the device name. Any others are ignored.
                string deviceName = stringListArgs.StringListValue.FirstOrDefault();

                if (string.IsNullOrEmpty(deviceName))
                    return;

                // The match is on the exact browsed name. If several open devices share it, the
                // first one wins.
                RoutingDevice routingDevice = RoutingDevice.GetAllOpenRoutingDevices().FirstOrDefault(device => device.Names.BrowsedName == deviceName);

                if (routingDevice == null)
                    return;

                // A null subscription becomes an empty string so that every channel keeps its
                // place in the list.
                List<string> listOfAdvertisedSubscriptions = routingDevice.DeviceRxChannels.AllChannels.Select(x => x.SubscriptionName ?? string.Empty).ToList();

                if (listOfAdvertisedSubscriptions == null)
                    return;

                // The device name goes at index 0, so the display receives the name followed by
                // one entry per channel, e.g. ["Amp1", "Mic", ""].
                listOfAdvertisedSubscriptions.Insert(0, deviceName);

                SendToDisplays(new StringListValueEventArgs(listOfAdvertisedSubscriptions));
            }
        }
    }
}
