/*
 * Defines a console command that asks the ConMon channel subscriber to subscribe to one channel
 * type on one named device. Execute reads the device name and channel type arguments and stops
 * early if either cannot be extracted. It then builds a request whose callback is OnResponse and
 * traces whether the subscriber accepted it. The later outcome of the subscription arrives through
 * OnResponse, which traces the request's error string.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.Diagnostics;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using SolteRen.ConMon;

    /// <summary>
    /// Requests that this Dante Domain Manager make a channel subscription.
    /// </summary>
    internal class AddClientSubscription : Command
    {
        #region Operations

        public AddClientSubscription()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each read of this property builds a new Cmd, whose two mandatory arguments are the
        /// device name followed by the channel type.
        /// </summary>
        public override CmdBase Cmd => new Cmd(
            // Command name
            "SUBscribe",
            // Command description
            "Subscribe to a channel on a device",
            // Command execution delegate
            Execute,
            // Command arguments
            CommonDiagnostics.MandatoryDeviceNameArg,
            MandatoryChannelTypeArg
        );

        #endregion

        #region Privates

        private void Execute(UserArgumentValues args)
        {
            string deviceName = ExtractMandatoryDeviceName(args);
            if (deviceName == null)
                return;

            // A null device name or a failed channel extraction returns here, so no request
            // reaches the subscriber unless both arguments are present.
            if (!ExtractChannelType(args, out ChannelType channel))
            {
                return;
            }

            var request = new SubscriptionRequest(channel, deviceName)
            {
                Callback = OnResponse
            };

            // The boolean only tells whether the request was accepted for processing; the result
            // of the subscription itself comes later through OnResponse.
            if (Client.ChannelsSubscriber.Subscribe(request))
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "Request to subscribe to " + channel + " channel of " + deviceName + " accepted.");
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "Request to subscribe to " + channel + " channel of " + deviceName + " rejected.");
            }
        }

        /// <summary>
        /// Everything logged here is read from the request object passed back, not from Execute's
        /// locals, so the handler works whenever the subscriber invokes it.
        /// </summary>
        public static void OnResponse(SubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to subscribe to " +
                request.Channel + " of " + request.DeviceName + ": " + request.ErrorString);
        }

        #endregion
    }
}
