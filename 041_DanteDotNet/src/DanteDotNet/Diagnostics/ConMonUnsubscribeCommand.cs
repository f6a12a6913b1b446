/*
 * Implements an unsubscribe command for a named device with an optional channel. When a channel is
 * given, it issues one unsubscribe request. Without one, it looks up every existing subscription
 * whose device name equals the given name and issues one request per channel found. Each request
 * is traced at once as accepted or rejected, and the static callback traces the final result.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;
using System;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ConMonUnsubscribeCommand : ConMon.Command
    {
        public ConMonUnsubscribeCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("UNSUBscribe", "Unsubscribe from a device", new CmdArgsDelegate(this.UnsubscribeDevice), new Argument[]
                {
                   CommonDiagnostics.MandatoryDeviceNameArg,
                   ConMon.Command.OptionalChannelTypeArg
                });
            }
        }

        private void UnsubscribeDevice(UserArgumentValues arguments)
        {
            ConMonUnsubscribeCommand.DeviceNameMatch deviceMatch = new DeviceNameMatch();
            deviceMatch.deviceName = ConMon.Command.ExtractMandatoryDeviceName(arguments);
            if (deviceMatch.deviceName == null)
            {
                return;
            }
            ChannelType channelType;
            // When no channel is extracted, the fallback below covers every channel the device is
            // currently subscribed to.
            if (ConMon.Command.ExtractChannelType(arguments, out channelType))
            {
                RequestUnsubscribe(channelType, deviceMatch.deviceName);
                return;
            }
            // The match is exact and case-sensitive, unlike the partial, case-insensitive match in
            // the print command. So "amp" does not remove the subscriptions of "Amp-1".
            foreach (ClientSubscription subscription in from candidate in ConMonClient.DeviceChannelSubscriber.AllSubscriptions
                                                        where deviceMatch.Matches(candidate)
                                                        select candidate)
            {
                // The name passed on is the typed one, which equals the subscription's own name
                // because of the exact match.
                RequestUnsubscribe(subscription.Channel, deviceMatch.deviceName);
            }
        }

        private void RequestUnsubscribe(ChannelType channel, string deviceName)
        {
            SubscriptionRequest request = new SubscriptionRequest(channel, deviceName)
            {
                Callback = new System.Action<SubscriptionRequest>(UpdateView)
            };
            if (ConMonClient.DeviceChannelSubscriber.Unsubscribe(request))
            {
                ConMon.Command.Trace.TraceEvent(TraceEventType.Information, 0, "Request to unsubscribe from " + channel + " channel of " + deviceName + " accepted.");
                return;
            }
            // Rejection is traced as Error here, while the subscribe command traces it as Warning.
            ConMon.Command.Trace.TraceEvent(TraceEventType.Error, 0, "Request to unsubscribe from " + channel + " channel of " + deviceName + " rejected.");
        }

        public static void UpdateView(SubscriptionRequest request)
        {
            ConMon.Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to unsubscribe from " + request.Channel + " of " + request.DeviceName + ": " + request.ResultString);
        }
        /// <summary>
        /// The query captures this object, so its where clause compares each subscription against
        /// the name extracted above.
        /// </summary>
        private sealed class DeviceNameMatch
        {
            public string deviceName;
            public bool Matches(ClientSubscription subscription)
            {
                return subscription.DeviceName == this.deviceName;
            }
        }
    }
}
