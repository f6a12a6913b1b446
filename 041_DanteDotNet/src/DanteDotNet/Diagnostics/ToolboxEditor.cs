/*
 * Implements the IDentify command. It builds an identify query for a named device with
 * IdentifyQueryMessageFactory and sends it as a control message. As with CONTrol, the immediate
 * result of the send request is printed, and AttachFile logs the device's response later.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.Diagnostics;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.DanteDotNet.DanteAPI;
    using SolteRen.ConMon;

    internal class ToolboxEditor : Command
    {
        public override CmdBase Cmd => new Cmd("IDentify", "Send an identification request to a device.", ToggleClient, CommonDiagnostics.MandatoryDeviceNameArg);

        private void ToggleClient(UserArgumentValues outputCollection)
        {
            string tagStore = ExtractMandatoryDeviceName(outputCollection);
            // A null device name ends the command without building a message.
            if (tagStore == null) return;

            TxMessageRequest transmitMessageRequest = new TxMessageRequest(new IdentifyQueryMessageFactory().BuildMessage(tagStore))
            {
                Callback = AttachFile
            };

            bool sent = ConMonClient.RequestSendControlMessage(transmitMessageRequest, false);
            // Reports whether the request was made; the device's reply comes through AttachFile.
            StandardPrintResult($@"Request to send identify message to {tagStore}", sent);
        }

        /// <summary>
        /// The CONTrol callback has the same name, but this one labels its log line as an identify
        /// message.
        /// </summary>
        public static void AttachFile(TxMessageRequest messageRequest)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                             $@"Response to request to send identify message to {messageRequest.Message.DestinationDeviceName}: {messageRequest.ErrorString}");
        }
    }
}
