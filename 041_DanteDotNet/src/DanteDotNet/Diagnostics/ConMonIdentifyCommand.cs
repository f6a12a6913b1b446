/*
 * Registers a command that takes a mandatory device name, builds an identify query for that device
 * and asks the ConMon client to send it as a control message. The immediate printout reports only
 * whether the send request was accepted. The device's response arrives later and is traced by the
 * static callback.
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
    internal class ConMonIdentifyCommand : ConMon.Command
    {
        public ConMonIdentifyCommand()
        {
        }
        public override CmdBase Cmd
        {
            get
            {
                // The property builds a fresh Cmd each time it is read, binding SendIdentify as
                // the handler with the shared mandatory device-name argument.
                return new Cmd("IDentify", "Send an identification request to a device.", new CmdArgsDelegate(this.SendIdentify), new Argument[]
                {
                   CommonDiagnostics.MandatoryDeviceNameArg
                });
            }
        }

        private void SendIdentify(UserArgumentValues arguments)
        {
            string mandatoryDeviceName = ConMon.Command.ExtractMandatoryDeviceName(arguments);
            if (mandatoryDeviceName == null)
            {
                return;
            }
            var txMessageRequest = new TxMessageRequest(new IdentifyQueryMessageFactory().BuildMessage(mandatoryDeviceName))
            {
                Callback = new System.Action<TxMessageRequest>(CleanDeployment)
            };
            bool sent = ConMonClient.RequestSendControlMessage(txMessageRequest, false);
            ConMon.Command.StandardPrintResult("Request to send identify message to " + mandatoryDeviceName, sent);
        }

        public static void CleanDeployment(TxMessageRequest request)
        {
            ConMon.Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send identify message to " + request.Message.DestinationDeviceName + ": " + request.ResultString);
        }
    }
}
