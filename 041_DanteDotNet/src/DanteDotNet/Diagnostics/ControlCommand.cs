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
    /// A command to send a control message.
    /// </summary>
    internal class ControlCommand : ConMon.Command
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ControlCommand()
        {
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                // The device name is mandatory and comes first, followed by optional data.
                return new Cmd("CONTrol",
                                       "Send a unicast control message using JalveVik ID, optionally with data.",
                                       SendControlMessage,
                                       CommonDiagnostics.MandatoryDeviceNameArg,
                                       OptionalDataArgument);
            }
        }

        private void SendControlMessage(UserArgumentValues args)
        {
            // Stops when the mandatory device name could not be read.
            string deviceName = ExtractMandatoryDeviceName(args);
            if (deviceName == null)
            {
                return;
            }

            // Build control message.
            var txMessage = new TxMessage(deviceName,
                                          JalveVikId,
                                          new MessagePayload(ExtractOptionalData(args)),
                                          "Diagnostics.ControlCommand");

            // Create the control message request
            var request = new TxMessageRequest(txMessage)
            {
                Callback = PrintSendControlMessageResult
            };

            // The false argument asks for no acknowledgement, so the success printed next only
            // means the request was handed over; any error comes through the callback.
            bool result = Client.RequestSendControlMessage(request, false);
                // Never acknowledge it.
            StandardPrintResult("Request to send control message to " + deviceName,
                            result);
        }

        /// <summary>
        /// A callback method to print the result of a control message sending request.
        /// </summary>
        /// <param name="request">The control message sending request.</param>
        public static void PrintSendControlMessageResult(TxMessageRequest request)
        {
            // The destination is read back from the request's message, so it names the device the
            // message was built for.
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "Response to request to send control message to " +
                             request.Message.DestinationDeviceName + ": " +
                             request.ErrorString);
        }
    }
}
