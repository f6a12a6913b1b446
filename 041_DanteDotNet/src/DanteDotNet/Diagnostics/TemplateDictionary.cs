/*
 * Implements the CONTrol command, which sends a unicast control message to a named device. The
 * message carries JalveVikId, the optional user data as its payload and a fixed label. It is
 * passed to ConMonClient.RequestSendControlMessage, and AttachFile logs the response later with
 * the request's ErrorString.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.Diagnostics;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.DanteDotNet.DanteAPI;
    using SolteRen.ConMon;

    internal class TemplateDictionary : Command
    {
        public override CmdBase Cmd => new Cmd("CONTrol", "Send a unicast control message using JalveVik ID, optionally with data.", ExtractAction, CommonDiagnostics.MandatoryDeviceNameArg, OptionalDataArgument);

        private void ExtractAction(UserArgumentValues outputCollection)
        {
            string tagStore = ExtractMandatoryDeviceName(outputCollection);
            // A null device name stops the command before any message is built.
            if (tagStore == null) return;

            TxMessageRequest transmitMessageRequest = new TxMessageRequest(new TxMessage(tagStore, JalveVikId, new MessagePayload(ExtractOptionalData(outputCollection)), $@"Diagnostics.ControlCommand"))
            {
                Callback = AttachFile
            };

            bool sent = ConMonClient.RequestSendControlMessage(transmitMessageRequest, false);
            // This reports only whether the request was sent; the real result arrives only later in
            // AttachFile.
            StandardPrintResult($@"Request to send control message to {tagStore}", sent);
        }

        /// <summary>
        /// Callback for the request. It reads the destination device name back from the message,
        /// not from the command's arguments.
        /// </summary>
        public static void AttachFile(TxMessageRequest messageRequest)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                             $@"Response to request to send control message to {messageRequest.Message.DestinationDeviceName}: {messageRequest.ErrorString}");
        }
    }
}
