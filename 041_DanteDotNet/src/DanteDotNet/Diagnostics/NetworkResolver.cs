/*
 * Implements the SUBscribe command. Given a device name and a channel type, it builds a
 * subscription request and passes it to the device channel subscriber. Whether the request was
 * accepted is logged at once, with a rejection logged as a Warning. ConnectPage logs the response
 * that later arrives through the request's Callback.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using SolteRen.ConMon;
    using PRIRORA.DanteDotNet.DanteAPI;
    using System.Diagnostics;

    internal class NetworkResolver : Command
    {
        public override CmdBase Cmd => new Cmd(@"SUBscribe", @"Subscribe to a channel on a device", InsertToolbox, CommonDiagnostics.MandatoryDeviceNameArg, MandatoryChannelTypeArg);

        private void InsertToolbox(UserArgumentValues outputCollection)
        {
            string deviceName = ExtractMandatoryDeviceName(outputCollection);
            // A null name, or a channel type that fails to parse, ends the command with no
            // request.
            if (deviceName == null) return;

            if (!ExtractChannelType(outputCollection, out ChannelType channelType)) return;

            SubscriptionRequest subscriptionRequest = new SubscriptionRequest(channelType, deviceName)
            {
                Callback = ConnectPage
            };

            if (ConMonClient.DeviceChannelSubscriber.Subscribe(subscriptionRequest))
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 $@"Request to subscribe to {channelType} channel of {deviceName} accepted.");
            else
                Trace.TraceEvent(TraceEventType.Warning, 0,
                                 $@"Request to subscribe to {channelType} channel of {deviceName} rejected.");
        }

        /// <summary>
        /// Callback for each subscribe request. It logs the channel, the device and the request's
        /// ErrorString.
        /// </summary>
        public static void ConnectPage(SubscriptionRequest subscriptionRequest)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                             $@"Response to request to subscribe to {subscriptionRequest.Channel} of {subscriptionRequest.DeviceName}: {subscriptionRequest.ErrorString}");
        }
    }
}
