using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// CONTrol command: sends a unicast control message with the PRIRORA vendor ID to one named
    /// device.
    /// </summary>
    internal class DatabaseDesignerEditorSerializer : Command
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseDesignerEditorSerializer"/> class.
        /// </summary>
        public DatabaseDesignerEditorSerializer()
            : base()
        { }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public override CmdBase Cmd => new Cmd("CONTrol", "Send a unicast control message using PRIRORA vendor ID, optionally with data.", SendControlMessage, CommonDiagnostics.MandatoryDeviceNameArg, OptionalDataArgument);

        private void SendControlMessage(UserArgumentValues args)
        {
            string deviceName = ExtractMandatoryDeviceName(args);
            // A default name means extraction failed; no message is built or sent.
            if (deviceName == default)
                return;

            var request = new TxMessageRequest(new TxMessage(deviceName, JalveVikId, new MessagePayload(ExtractOptionalData(args)), "Diagnostics.ControlCommand")) { Callback = OnControlMessageResponse, };
            // The result printed says only whether the request was sent; the real outcome is only traced
            // later by OnControlMessageResponse.
            bool sent = ConMonClient.RequestSendControlMessage(request, false);
            StandardPrintResult("Request to send control message to " + deviceName, sent);
        }

        /// <summary>
        /// Called when the request has been resolved.
        /// </summary>
        /// <param name="request">The request.</param>
        public static void OnControlMessageResponse(TxMessageRequest request) => Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Response to request to send control message to " + request.Message.DestinationDeviceName + ": " + request.ResultString);
    }
}
