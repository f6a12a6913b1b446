/*
 * Implements a command that sends a unicast control message with optional data to a named device,
 * using ConMon.Command.JalveVikId as the other send commands do. The request carries a static
 * callback that traces the device's result once it arrives.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;
using System;
using System.Diagnostics;
using SolteRen.ConMon;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ConMonSendControlCommand : ConMon.Command
    {
        public ConMonSendControlCommand()
        {
        }
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("CONTrol", "Send a unicast control message using PRIRORA vendor ID, optionally with data.", new CmdArgsDelegate(this.SendControl), new Argument[]
                {
                   CommonDiagnostics.MandatoryDeviceNameArg,
                   ConMon.Command.OptionalDataArgument
                });
            }
        }

        private void SendControl(UserArgumentValues arguments)
        {
            string mandatoryDeviceName = ConMon.Command.ExtractMandatoryDeviceName(arguments);
            // A null name means the mandatory argument could not be extracted, so the command
            // stops before building any message.
            if (mandatoryDeviceName == null)
            {
                return;
            }
            // The four-argument TxMessage carries the destination device name, which the callback
            // reads back through request.Message.DestinationDeviceName.
            var txMessageRequest = new TxMessageRequest(new TxMessage(mandatoryDeviceName, ConMon.Command.JalveVikId, new MessagePayload(ConMon.Command.ExtractOptionalData(arguments)), "Diagnostics.ControlCommand"))
            {
                Callback = new System.Action<TxMessageRequest>(CleanDeployment)
            };
            bool sent = ConMonClient.RequestSendControlMessage(txMessageRequest, false);
            // This line reports only whether the request was issued. The device's answer comes later
            // through the callback.
            ConMon.Command.StandardPrintResult("Request to send control message to " + mandatoryDeviceName, sent);
        }

        /// <summary>
        /// Static and stateless, so it depends only on the request passed in. ResultString supplies
        /// the outcome text for the trace line.
        /// </summary>
        public static void CleanDeployment(TxMessageRequest request)
        {
            ConMon.Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send control message to " + request.Message.DestinationDeviceName + ": " + request.ResultString);
        }
    }
}
