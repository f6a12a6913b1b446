using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// IDentify command: sends an identify query message to one named device.
    /// </summary>
    internal class NetworkLoaderEditorSerializer : Command
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkLoaderEditorSerializer"/> class.
        /// </summary>
        public NetworkLoaderEditorSerializer()
            : base()
        { }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public override CmdBase Cmd => new Cmd("IDentify", "Send an identification request to a device.", SendIdentify, CommonDiagnostics.MandatoryDeviceNameArg);

        private void SendIdentify(UserArgumentValues args)
        {
            string deviceName = ExtractMandatoryDeviceName(args);
            // A default name means extraction failed; no message is built or sent.
            if (deviceName == default)
                return;

            var request = new TxMessageRequest(new IdentifyQueryMessageFactory().BuildMessage(deviceName)) { Callback = OnIdentifyResponse, };
            // Sent via the control-message path; the printed result says only whether it was sent and the real
            // result arrives in OnIdentifyResponse.
            bool sent = ConMonClient.RequestSendControlMessage(request, false);
            StandardPrintResult("Request to send identify message to " + deviceName, sent);
        }

        /// <summary>
        /// Called when the request has been resolved.
        /// </summary>
        /// <param name="request">The request.</param>
        public static void OnIdentifyResponse(TxMessageRequest request) => Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Response to request to send identify message to " + request.Message.DestinationDeviceName + ": " + request.ResultString);
    }
}
