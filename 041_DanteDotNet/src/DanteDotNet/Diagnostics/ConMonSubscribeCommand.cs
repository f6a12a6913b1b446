/*
 * Implements a command that subscribes to one channel on a named device. Both the device name and
 * the channel type are mandatory, and if either cannot be extracted the handler returns without
 * making a request. Subscribe's return value says only whether the request was accepted; the
 * static callback later traces the result carried by the completed request.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using System.Diagnostics;
using SolteRen.ConMon;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ConMonSubscribeCommand : ConMon.Command
    {
        public ConMonSubscribeCommand()
        {
        }
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("SUBscribe", "Subscribe to a channel on a device", new CmdArgsDelegate(this.SubscribeToChannel), new Argument[]
                {
                   PRIRORA.DanteDotNet.Diagnostics.CommonDiagnostics.MandatoryDeviceNameArg,
                   ConMon.Command.MandatoryChannelTypeArg
                });
            }
        }

        private void SubscribeToChannel(UserArgumentValues arguments)
        {
            string mandatoryDeviceName = ConMon.Command.ExtractMandatoryDeviceName(arguments);
            if (mandatoryDeviceName == null)
            {
                return;
            }
            ChannelType channelType;
            // ExtractChannelType reports success through its return value and delivers the channel
            // through the out parameter.
            if (!ConMon.Command.ExtractChannelType(arguments, out channelType))
            {
                return;
            }
            // The request keeps the channel and device name, which the callback reads back as
            // Channel and DeviceName.
            var subscriptionRequest = new SubscriptionRequest(channelType, mandatoryDeviceName)
            {
                Callback = new System.Action<SubscriptionRequest>(SelectProject)
            };
            // Acceptance is traced as Information and rejection as Warning. The outcome of an
            // accepted request comes later through SelectProject.
            if (ConMonClient.DeviceChannelSubscriber.Subscribe(subscriptionRequest))
            {
                ConMon.Command.Trace.TraceEvent(TraceEventType.Information, 0, "Request to subscribe to " + channelType + " channel of " + mandatoryDeviceName + " accepted.");
                return;
            }
            ConMon.Command.Trace.TraceEvent(TraceEventType.Warning, 0, "Request to subscribe to " + channelType + " channel of " + mandatoryDeviceName + " rejected.");
        }

        public static void SelectProject(SubscriptionRequest request)
        {
            ConMon.Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to subscribe to " + request.Channel + " of " + request.DeviceName + ": " + request.ResultString);
        }
    }
}
