/*
 * Reads a device name from the first entry of an incoming string list and finds the open routing
 * device whose provisional name matches it. It then sends displays a list made of that name
 * followed by each receive channel's subscription name. The base is built with its initial input
 * subscription disabled.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;

namespace PRIRORA.TempestDante
{
    internal class TextFileLayoutSymbolSite : AssignerFunction
    {
        public TextFileLayoutSymbolSite()
            : base("DanteSubscriptionsFunction", AssignerRegularity.Dynamic, 0, 0, DisplayAs.ButtonList, null, InputValidity.StringList, OutputValidity.StringList, DisplayUnits.String, LedColourType.LED_GREEN, disableInitialSubscribeToInputs: true)
        { }

        protected override void Input(ValueEventArgs e)
        {
            StringListValueEventArgs stringListValueEventArgs = e as StringListValueEventArgs;
            if (stringListValueEventArgs == null)
                return;

            // Only the first entry is used, and an empty list or empty name ends the call without
            // output.
            string deviceName = stringListValueEventArgs.StringListValue.FirstOrDefault();
            if (string.IsNullOrEmpty(deviceName)) return;

            var routingDevice = RoutingDevice.GetAllOpenRoutingDevices().FirstOrDefault(device => device.Names.ProvisionalName == deviceName);
            if (routingDevice == null)
                return;

            // A null subscription becomes an empty string so that each position still matches one
            // channel. For example, device "X" with channels subscribed to "A" and to nothing
            // gives ["X", "A", ""] after the insert.
            List<string> result = routingDevice.DeviceRxChannels.AllChannels.Select(channel => channel.SubscriptionName ?? string.Empty).ToList();
            if (result == null)
                return;
            result.Insert(0, deviceName);

            SendToDisplays(new StringListValueEventArgs(result));
        }
    }
}
