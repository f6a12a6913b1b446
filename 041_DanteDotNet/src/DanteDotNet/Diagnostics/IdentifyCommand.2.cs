using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command to send an identification request to a device.
    /// </summary>
    internal class IdentifyCommand : ConMon.Command
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public IdentifyCommand()
        {
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                // Only a device name is taken; the identify message carries no user data.
                return new Cmd("IDentify", "Send an identification request to a device.", SendIdentify, 
                    CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void SendIdentify(UserArgumentValues args)
        {
            // Stops when the mandatory device name could not be read.
            string deviceName = ExtractMandatoryDeviceName(args);
            if (deviceName == null)
            {
                return;
            }

            // The message comes from the factory instead of a TxMessage built here, so no vendor
            // ID or payload is set in this command.
            var request = new TxMessageRequest(new IdentifyQueryMessageFactory().BuildMessage(deviceName))
            {
                Callback = PrintSendIdentifyResult
            };
            // Sent without acknowledgement, so the success printed next reflects only that the
            // request was handed over.
            bool sent = Client.RequestSendControlMessage(request, false);
                // Never acknowledge it.
            StandardPrintResult("Request to send identify message to " + deviceName,
                                sent);
        }

        /// <summary>
        /// A callback method to print the result of a request to send an identification 
        /// message to a device.
        /// </summary>
        /// <param name="request">The control message sending request.</param>
        public static void PrintSendIdentifyResult(TxMessageRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "Response to request to send identify message to " +
                             request.Message.DestinationDeviceName + ": " +
                             request.ErrorString);
        }
    }
}
