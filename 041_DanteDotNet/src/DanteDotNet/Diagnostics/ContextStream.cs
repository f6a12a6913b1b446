/*
 * Implements the UNSUBscribe command for a required device name. If a channel type is given, only
 * that channel is unsubscribed. Otherwise each channel the device subscriber lists for that device
 * is unsubscribed in turn. Every request is logged at once as accepted or rejected, and
 * ShowEmulator logs the response that later comes back through the request's Callback.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using SolteRen.ConMon;
    using PRIRORA.DanteDotNet.DanteAPI;
    using System.Diagnostics;

    class ContextStream : Command
    {
        public override CmdBase Cmd => new Cmd(@"UNSUBscribe", @"Unsubscribe from a device", ExitServer, CommonDiagnostics.MandatoryDeviceNameArg, OptionalChannelTypeArg);

        private void ExitServer(UserArgumentValues outputCollection)
        {
            string wordFragments = ExtractMandatoryDeviceName(outputCollection);
            // A null name ends the command with no request sent.
            if (wordFragments == null) return;

            if (ExtractChannelType(outputCollection, out ChannelType tagStore)) GenerateControl(tagStore, wordFragments);
            else
            {
                // Matches device names exactly and case-sensitively. If no subscription matches,
                // the loop below sends nothing.
                IEnumerable<ChannelType> subscribedChannelsList = from subscription in ConMonClient.DeviceChannelSubscriber.AllSubscriptions
                                                                  where subscription.DeviceName == wordFragments
                                                                  select subscription.Channel;

                foreach (ChannelType channelType in subscribedChannelsList) GenerateControl(channelType, wordFragments);
            }
        }

        private void GenerateControl(ChannelType channelType, string remoteServerName)
        {
            SubscriptionRequest subscriptionRequest = new SubscriptionRequest(channelType, remoteServerName)
            {
                Callback = ShowEmulator
            };

            // The bool only says whether the request was taken; a rejection is logged as an Error,
            // and the outcome arrives later in ShowEmulator.
            if (ConMonClient.DeviceChannelSubscriber.Unsubscribe(subscriptionRequest))
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 $@"Request to unsubscribe from {channelType} channel of {remoteServerName} accepted.");
            else
                Trace.TraceEvent(TraceEventType.Error, 0,
                                 $@"Request to unsubscribe from {channelType} channel of {remoteServerName} rejected.");
        }

        /// <summary>
        /// Callback for each unsubscribe request. It logs the channel, the device and the request's
        /// ErrorString.
        /// </summary>
        public static void ShowEmulator(SubscriptionRequest subscriptionRequest)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                             $@"Response to request to unsubscribe from {subscriptionRequest.Channel} of {subscriptionRequest.DeviceName}: {subscriptionRequest.ErrorString}");
        }
    }
}
