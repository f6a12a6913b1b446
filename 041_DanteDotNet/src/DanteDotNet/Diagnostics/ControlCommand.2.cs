/*
 * Sends a unicast control message, tagged with the vendor ID, to a device named on the command
 * line. The command is exported as a PaneStack.NetworkService, which is the type that PaneStack's
 * SEND level is parameterized with. The immediate result of the request is printed at once, and
 * the later response is traced through a static callback.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using SolteRen.ConMon;
using SolteRen;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PaneStack.NetworkService))]
    class ControlCommand : PaneStack.NetworkService
    {
        public ControlCommand()
        { }

        #region ICommand
        public override CmdBase Cmd
        {
            get
            {
                CmdBase ret = new Cmd("CONTrol", "Send a unicast control message using PRIRORA vendor ID, optionally with data.",
                                      SendControlMessage,
                                      CommonDiagnostics.MandatoryDeviceNameArg,
                                      Command.OptionalDataArgument);
                return ret;
            }
        }
        #endregion

        /// <summary>
        /// Sends one unicast message to the named device, tagged with the PRIRORA vendor ID. The
        /// payload holds whatever optional data was given.
        /// </summary>
        private void SendControlMessage(UserArgumentValues args)
        {
            string deviceName = Command.ExtractMandatoryDeviceName(args);
            // A null name stops the command here, so no request is built or sent.
            if (deviceName == null)
                return;
            TxMessageRequest cmd = new TxMessageRequest(new TxMessage(deviceName, Command.JalveVikId, new MessagePayload(Command.ExtractOptionalData(args))));
            // The callback is attached before the request is submitted, so the response can be
            // reported.
            cmd.Callback = OnControlMessageResponse;
            // Only the submit result is printed here. The delivery outcome arrives later in
            // OnControlMessageResponse.
            Command.StandardPrintResult("Request to send control message to " + deviceName, Client.RequestSendControlMessage(cmd));
        }

        /// <summary>
        /// Traces the destination device name and the error string of the completed request.
        /// </summary>
        public static void OnControlMessageResponse(TxMessageRequest request)
        {
            Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send control message to " + request.Message.DestinationDeviceName + ": " + request.ErrorString);
        }
    }
}
