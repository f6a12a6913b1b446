/*
 * Answers a device-name request with that device's receive-channel subscriptions. The first string
 * of an incoming string list names a device, and the first open routing device whose provisional
 * name matches it is looked up. The reply sent to displays is that name followed by one
 * subscription name per receive channel. Input of any other type, an empty name or no matching
 * device produces no reply at all.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    class DeploymentSetMethodTree : PRIRORA.AssignerLib.AssignerFunction
    {
        public DeploymentSetMethodTree()
            : base("DanteSubscriptionsFunction", PRIRORA.NetworkTypes.AssignerRegularity.Mono, 0, 0)
        {
        }

        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            string deviceName;
            PRIRORA.NetworkTypes.StringListValueEventArgs stringList;
            if ((stringList = e as PRIRORA.NetworkTypes.StringListValueEventArgs) == null)
                return;

            deviceName = stringList.StringListValue.FirstOrDefault();
            if (string.IsNullOrEmpty(deviceName))
                return;

            PRIRORA.DanteDotNet.Routing.RoutingDevice routingDevice = 
                PRIRORA.DanteDotNet.Routing.RoutingDevice.GetAllOpenRoutingDevices()
                .FirstOrDefault(Predicate);

            if (routingDevice == null) return;

            List<string> foundLinks =
                routingDevice.DeviceRxChannels.AllChannels
                    .Select(channel => channel.SubscriptionName ?? string.Empty).ToList();
            if (foundLinks == null) return;
            foundLinks.Insert(0, deviceName);

            SendToDisplays(new PRIRORA.NetworkTypes.StringListValueEventArgs(foundLinks));

            bool Predicate(PRIRORA.DanteDotNet.Routing.RoutingDevice device) 
                => device.Names.ProvisionalName == deviceName;
        }
    }
}
