/*
 * Defines the SUBscribe command, which asks the device channel subscriber to subscribe to one
 * channel type on one named device. Both arguments are mandatory, and the command stops if either
 * cannot be extracted. The request's acceptance or rejection is traced at once, and
 * OnSubscribeResponse traces the later result.
 */
using System;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class SubscribeCommand : Command
    {
        public SubscribeCommand() { }

        public override CmdBase Cmd => new Cmd(
                keyword: "SUBscribe",
                description: "Subscribe to a channel on a device",
                action: Subscribe,
                arguments: new Argument[]
                {
                    PRIRORA.DanteDotNet.Diagnostics.CommonDiagnostics.MandatoryDeviceNameArg,
                    MandatoryChannelTypeArg
                });

        void Subscribe(UserArgumentValues args)
        {
            string deviceName = ExtractMandatoryDeviceName(args);
            if (deviceName == null)
                return;

            // When ExtractChannelType returns false there is no channel to use, so nothing is
            // requested.
            if (!ExtractChannelType(args, out ChannelType channel))
                return;

            SubscriptionRequest request = new SubscriptionRequest(channel, deviceName)
            {
                Callback = OnSubscribeResponse
            };
            // The return value of Subscribe decides only the immediate trace; the outcome of an
            // accepted request comes through OnSubscribeResponse.
            if (ConMonClient.DeviceChannelSubscriber.Subscribe(request))
                Trace.TraceEvent(TraceEventType.Information, 0, $"Request to subscribe to {channel} channel of {deviceName} accepted.");
            else
                Trace.TraceEvent(TraceEventType.Warning, 0, $"Request to subscribe to {channel} channel of {deviceName} rejected.");
        }

        public static void OnSubscribeResponse(SubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, $"Response to request to subscribe to {request.Channel} of {request.DeviceName}: {request.ResultString}");
        }
    }
}
