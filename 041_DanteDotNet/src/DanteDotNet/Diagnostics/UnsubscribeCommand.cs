/*
 * Defines the UNSUBscribe command, which removes subscriptions for one named device through the
 * device channel subscriber. With a channel type it requests that single channel; otherwise it
 * requests every current subscription whose device name matches exactly. Each request is traced as
 * accepted or rejected, and OnUnsubscribeResponse traces the later result.
 */
using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class UnsubscribeCommand : Command
    {
        public UnsubscribeCommand() { }

        public override CmdBase Cmd => new Cmd(
                keyword: "UNSUBscribe",
                description: "Unsubscribe from a device",
                action: Unsubscribe,
                arguments: new Argument[]
                {
                    PRIRORA.DanteDotNet.Diagnostics.CommonDiagnostics.MandatoryDeviceNameArg,
                    OptionalChannelTypeArg
                });

        void Unsubscribe(UserArgumentValues args)
        {
            string deviceName = ExtractMandatoryDeviceName(args);
            if (deviceName == null)
                return;

            // A usable channel argument limits the request to that one channel and skips the loop
            // below.
            if (ExtractChannelType(args, out ChannelType channel))
            {
                RequestUnsubscribe(channel, deviceName);
                return;
            }

            // The name test here is an exact, case-sensitive comparison, unlike the partial match
            // in PrintDevice; when no subscription matches, nothing is requested or printed.
            foreach (ClientSubscription subscription in ConMonClient.DeviceChannelSubscriber.AllSubscriptions.Where((existing) => existing.DeviceName == deviceName))
                RequestUnsubscribe(subscription.Channel, deviceName);
        }

        void RequestUnsubscribe(ChannelType channel, string deviceName)
        {
            SubscriptionRequest request = new SubscriptionRequest(channel, deviceName)
            {
                Callback = OnUnsubscribeResponse
            };
            // A rejection is traced as an error here, whereas SubscribeCommand traces it as a
            // warning.
            if (ConMonClient.DeviceChannelSubscriber.Unsubscribe(request))
                Trace.TraceEvent(TraceEventType.Information, 0, $"Request to unsubscribe from {channel} channel of {deviceName} accepted.");
            else
                Trace.TraceEvent(TraceEventType.Error, 0, $"Request to unsubscribe from {channel} channel of {deviceName} rejected.");
        }

        public static void OnUnsubscribeResponse(SubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, $"Response to request to unsubscribe from {request.Channel} of {request.DeviceName}: {request.ResultString}");
        }
    }
}
