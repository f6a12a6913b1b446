using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command to unsubscribe the client from a device.
    /// </summary>
    internal class UnsubscribeCommand : ConMon.Command
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public UnsubscribeCommand()
        {
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override CmdBase Cmd
        {
            // Each read builds a fresh Cmd bound to this instance's Unsubscribe callback; nothing
            // is cached between reads.
            get
            {
                return new Cmd("UNSUBscribe",
                                       "Unsubscribe from a device",
                                       Unsubscribe,
                                       CommonDiagnostics.MandatoryDeviceNameArg,
                                       OptionalChannelTypeArg);
            }
        }

        /// <summary>
        /// Callback to get the argument and call UnsubscribeFromDevice.
        /// </summary>
        /// <param name="args">The command arguments.</param>
        private void Unsubscribe(UserArgumentValues args)
        {
            // A null name means the mandatory argument could not be read, so the command stops
            // without sending anything.
            string deviceName = ExtractMandatoryDeviceName(args);
            if (deviceName == null)
            {
                return;
            }
            ChannelType channel;
            // When no channel type is given, the command falls through to every configured
            // subscription for the device instead of failing.
            if (ExtractChannelType(args, out channel))
            {
                UnsubscribeFromDevice(channel, deviceName);
            }
            else
            {
                // Unsubscribe from every configured subscription of the device.
                foreach (var cs in Client.ConfiguredChannelSubscriptions.AllSubscriptions
                    .Where(i => i.DeviceName == deviceName))
                {
                    // One request is sent per matching subscription; if the device has none
                    // configured, nothing is sent and nothing is printed.
                    UnsubscribeFromDevice(cs.Channel, deviceName);
                }
            }
        }

        // Calls the Unsubscribe API.
        /// <summary>
        /// Uses the client to unsubscribe from a device.
        /// </summary>
        /// <param name="channel">The channel type.</param>
        /// <param name="deviceName">The name of the device.</param>
        private void UnsubscribeFromDevice(ChannelType channel, string deviceName)
        {
            var subscriptionRequest = new SubscriptionRequest(channel, deviceName)
            {
                Callback = PrintUnsubscribeResult
            };
            // The return value only says whether the request was accepted; the outcome arrives
            // later through PrintUnsubscribeResult.
            if (Client.ChannelsSubscriber.Unsubscribe(subscriptionRequest))
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "Request to unsubscribe from " + channel +
                                 " channel of " + deviceName + " accepted.");
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                                 "Request to unsubscribe from " + channel +
                                 " channel of " + deviceName + " rejected.");
            }
        }

        /// <summary>
        /// A callback method to print the result of the unsubscription request.
        /// </summary>
        /// <param name="request">The unsubscription request.</param>
        public static void PrintUnsubscribeResult(SubscriptionRequest request)
        {
            // Runs when the response to the request arrives, after the accepted or rejected trace
            // has already been written.
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "Response to request to unsubscribe from " +
                             request.Channel + " of " + request.DeviceName +
                             ": " + request.ErrorString);
        }
    }
}
