/*
 * Registers, through MEF export, the "CONTrol" command, which sends a unicast control message to a
 * named device under the vendor ID held in Command.JalveVikId, with an optional data payload.
 * Execute builds the message request, submits it and prints the immediate result. ExitTreeNode is
 * attached as the request's callback and later traces the destination device with the response's
 * error string.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using Log = PRIRORA.Severity.LogAggregator;

using PRIRORA.CmdInterp;
using ReferenceLoader;

using PRIRORA.UtilsLib;

using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using SolteRen.ConMon;
using SolteRen;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    ///<remarks>
    /// Send a unicast control message using PRIRORA vendor ID, optionally with data.
    ///</remarks>
    [Export(typeof(SelectionHelper))]
    class FunctionLayout : SelectionHelper
    {
        public FunctionLayout()
        {}

        public override ToolbarStream Cmd
        {
            get
            {

                string name = "CONTrol";
                string description = "Send a unicast control message using PRIRORA vendor ID, optionally with data.";
                StoreSet action = Execute;
                // The device name is mandatory and comes first; the data argument may be omitted.
                SolutionLoader[] arguments = new SolutionLoader[]
                {
                    CommonDiagnostics.MandatoryDeviceNameArg,
                    Command.OptionalDataArgument
                };

                return new TeltanexScope(
                    name,
                    description,
                    action,
                    arguments);

            }
        }

        private void Execute(IconDesigner arguments)
        {
            string deviceName = Command.ExtractMandatoryDeviceName(arguments);
            // Without a device name, no request is built or sent.
            if (deviceName == null)
                return;

            // The payload bytes are passed straight from ExtractOptionalData. The callback is set
            // before the request is handed to the client, so the response can reach ExitTreeNode.
            TxMessageRequest messageRequest = new TxMessageRequest(
                message: new TxMessage(
                    dstDeviceName: deviceName,
                    vendorId: Command.JalveVikId,
                    payload: new MessagePayload(
                        bytes: Command.ExtractOptionalData(arguments))))
            {
                Callback = ExitTreeNode
            };

            Command.StandardPrintResult(
                "Request to send control message to " + deviceName,
                Client.RequestSendControlMessage(messageRequest));
        }


        /// <summary>
        /// This callback will be called with the response to the send request
        /// </summary>
        public static void ExitTreeNode(TxMessageRequest request)
        {
            // The destination name is read back from the request's own message rather than from
            // the command arguments.
            Command.Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Response to request to send control message to " +
                request.Message.DestinationDeviceName + 
                ": " +
                request.ErrorString);
        }
    }
}
