/*
 * Defines the CONTrol command. It reads a mandatory device name and optional data bytes, builds a
 * TxMessage addressed to that device, and queues it through
 * ConMonClient.RequestSendControlMessage. OnControlResponse traces the later result.
 */
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Sends a unicast control message to one named device, carrying JalveVikId and optional data.
    /// </summary>
    internal class SendControlCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        public SendControlCommand() { }

        public override CmdBase Cmd => new Cmd(
                    keyword: "CONTrol",
                    description: "Send a unicast control message using Contoso vendor ID, optionally with data.",
                    action: SendControl,
                    arguments: new Argument[]
                    {
                        CommonDiagnostics.MandatoryDeviceNameArg,
                        OptionalDataArgument
                    });

        void SendControl(UserArgumentValues args)
        {
            string deviceName = ExtractMandatoryDeviceName(args);
            // A null name ends the command before any message is built.
            if (deviceName == null)
                return;

            // This TxMessage form takes the destination device name first; the monitoring base
            // uses the form without a destination.
            TxMessageRequest request = new TxMessageRequest(new TxMessage(deviceName, JalveVikId, new MessagePayload(ExtractOptionalData(args)), "Diagnostics.ControlCommand"))
            {
                Callback = OnControlResponse
            };

            bool sent = ConMonClient.RequestSendControlMessage(request);

            // Success only confirms that the request was queued.
            StandardPrintResult($"Request to send control message to {deviceName}", sent);
        }

        /// <summary>
        /// Assigned as the request callback. It traces the destination name and the result string,
        /// so failures after queueing appear only in the trace output.
        /// </summary>
        public static void OnControlResponse(TxMessageRequest request)
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Response to request to send control message to {request.Message.DestinationDeviceName}: {request.ResultString}");
        }
    }
}
