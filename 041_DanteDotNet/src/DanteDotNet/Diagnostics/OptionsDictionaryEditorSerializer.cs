/*
 * Provides the SUBscribe command, which needs both a device name and a channel type. It builds a
 * SubscriptionRequest for that pair and hands it to the device channel subscriber. Two results are
 * traced: whether the request was accepted, right away, and its final outcome, later, through
 * OnSubscribeResponse.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class OptionsDictionaryEditorSerializer : Command
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsDictionaryEditorSerializer"/> class.
        /// </summary>
        public OptionsDictionaryEditorSerializer()
            : base()
        { }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public override CmdBase Cmd => new Cmd("SUBscribe", "Subscribe to a channel on a device", SubscribeToChannel, CommonDiagnostics.MandatoryDeviceNameArg, MandatoryChannelTypeArg);

        private void SubscribeToChannel(UserArgumentValues args)
        {
            string deviceName = ExtractMandatoryDeviceName(args);
            // A missing name ends the command before any request is built.
            if (deviceName == default)
                return;

            // If no channel type is obtained, the command stops here and nothing is sent.
            if (!ExtractChannelType(args, out ChannelType channel))
                return;

            var request = new SubscriptionRequest(channel, deviceName) { Callback = OnSubscribeResponse, };
            // Acceptance only means the subscriber took the request; a rejection is traced as a
            // warning, and the real result arrives in the callback.
            if (ConMonClient.DeviceChannelSubscriber.Subscribe(request))
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Request to subscribe to {channel} channel of {deviceName} accepted.");
            else
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, $"Request to subscribe to {channel} channel of {deviceName} rejected.");
        }

        /// <summary>
        /// Called when the request has been resolved.
        /// </summary>
        /// <param name="request">The request.</param>
        public static void OnSubscribeResponse(SubscriptionRequest request) => Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Response to request to subscribe to {request.Channel} of {request.DeviceName}: {request.ResultString}");
    }
}
