/*
 * Provides the UNSUBscribe command, which needs a device name and takes an optional channel. With
 * a channel it sends one unsubscribe request for that channel. Without one it sends a request for
 * each current subscription of that device. Each request's acceptance is traced at once, and its
 * outcome is traced later by OnUnsubscribeResponse.
 */
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ToolboxTokenEditorSerializer : Command
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxTokenEditorSerializer"/> class.
        /// </summary>
        public ToolboxTokenEditorSerializer()
            : base()
        { }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public override CmdBase Cmd => new Cmd("UNSUBscribe", "Unsubscribe from a device", Unsubscribe, CommonDiagnostics.MandatoryDeviceNameArg, OptionalChannelTypeArg);

        private void Unsubscribe(UserArgumentValues args)
        {
            string deviceName = ExtractMandatoryDeviceName(args);
            if (deviceName == default)
                return;

            // When no channel is obtained, control falls through to unsubscribing every channel of
            // the device.
            if (ExtractChannelType(args, out ChannelType channel))
            {
                UnsubscribeFromChannel(channel, deviceName);
                return;
            }

            // This match needs the exact name, case included, unlike the substring match of
            // PrintDevice. If nothing matches, no request is sent and nothing is printed.
            foreach (ClientSubscription target in ConMonClient.DeviceChannelSubscriber.AllSubscriptions.Where(s => s.DeviceName == deviceName))
                UnsubscribeFromChannel(target.Channel, deviceName);
        }

        private void UnsubscribeFromChannel(ChannelType channel, string deviceName)
        {
            var request = new SubscriptionRequest(channel, deviceName) { Callback = OnUnsubscribeResponse, };
            // A rejected request is traced as an error, while SUBscribe traces its rejections as
            // warnings.
            if (ConMonClient.DeviceChannelSubscriber.Unsubscribe(request))
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Request to unsubscribe from {channel} channel of {deviceName} accepted.");
            else
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"Request to unsubscribe from {channel} channel of {deviceName} rejected.");
        }

        /// <summary>
        /// Called when the request has been resolved.
        /// </summary>
        /// <param name="request">The request.</param>
        public static void OnUnsubscribeResponse(SubscriptionRequest request) => Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Response to request to unsubscribe from {request.Channel} of {request.DeviceName}: {request.ResultString}");
    }
}
