/*
 * Unsubscribes from a named device on one channel, or on every channel it is configured to
 * subscribe to. Each unsubscribe request is submitted to the channels subscriber. Its acceptance
 * or rejection is traced at once, and the final response is traced through a static callback.
 */
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;
using System.Linq;
using System.Diagnostics;
using SolteRen.ConMon;
using SolteRen;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Exported as a SubscriptionsCommandLevel.SubscriptionCommand so that MEF composition can discover this command; the only
    /// constructor is the parameterless one.
    /// </summary>
    [Export(typeof(SubscriptionsCommandLevel.SubscriptionCommand))]
    class UnsubscribeCommand : SubscriptionsCommandLevel.SubscriptionCommand
    {
        public UnsubscribeCommand()
        { }

        #region ICommand
        public override CmdBase Cmd
        {
            get
            {
                CmdBase ret = new Cmd("UNSUBscribe", "Unsubscribe from a device",
                                      Unsubscribe,
                                      CommonDiagnostics.MandatoryDeviceNameArg,
                                      Command.OptionalChannelTypeArg);
                return ret;
            }
        }
        #endregion

        private void Unsubscribe(UserArgumentValues args)
        {
            // A null name ends the command without sending any request.
            string deviceName = Command.ExtractMandatoryDeviceName(args);
            if (deviceName == null)
                return;

            ChannelType channel;
            // If a channel is given, only that channel is unsubscribed. Otherwise every configured
            // subscription for the device is used. For example, a device subscribed on Status and
            // one other channel gets two requests.
            if (Command.ExtractChannelType(args, out channel))
            {
                RequestUnsubscribe(channel, deviceName);
            }
            else
            {
                // Names are compared with ==, which is case-sensitive. If nothing matches, no
                // request is sent and nothing is traced.
                foreach (ClientSubscription subscription in Client.ConfiguredChannelSubscriptions.AllSubscriptions.Where(x => x.DeviceName == deviceName))
                    RequestUnsubscribe(subscription.Channel, deviceName);
            }
        }

        private void RequestUnsubscribe(ChannelType channel, string deviceName)
        {
            SubscriptionRequest cmd = new SubscriptionRequest(channel, deviceName);
            cmd.Callback = OnUnsubscribeResponse;
            // The bool only reports whether the request was accepted for processing. The outcome
            // arrives later in OnUnsubscribeResponse.
            if (Client.ChannelsSubscriber.Unsubscribe(cmd))
                Command.Trace.TraceEvent(TraceEventType.Information, 0, "Request to unsubscribe from " + channel + " channel of " + deviceName + " accepted.");
            else
                Command.Trace.TraceEvent(TraceEventType.Error, 0, "Request to unsubscribe from " + channel + " channel of " + deviceName + " rejected.");
        }

        /// <summary>
        /// Traces the channel, the device name and the error string from the completed request.
        /// </summary>
        public static void OnUnsubscribeResponse(SubscriptionRequest request)
        {
            Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to unsubscribe from " + request.Channel + " of " + request.DeviceName + ": " + request.ErrorString);
        }
    }
}
