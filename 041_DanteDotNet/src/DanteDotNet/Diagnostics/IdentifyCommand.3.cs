/*
 * Sends an identification request to a device named on the command line. The message is built by
 * IdentifyQueryMessageFactory and sent through the same RequestSendControlMessage call that
 * CONTrol uses. The submit result is printed at once, and the response is traced later.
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
    class IdentifyCommand : PaneStack.NetworkService
    {
        public IdentifyCommand()
        { }

        #region ICommand
        public override CmdBase Cmd
        {
            get
            {
                CmdBase ret = new Cmd("IDentify", "Send an identification request to a device.",
                                      SendIdentifyMessage,
                                      CommonDiagnostics.MandatoryDeviceNameArg);
                return ret;
            }
        }
        #endregion

        private void SendIdentifyMessage(UserArgumentValues args)
        {
            string deviceName = Command.ExtractMandatoryDeviceName(args);
            // A null name ends the command without sending anything.
            if (deviceName == null)
                return;

            TxMessageRequest cmd = new TxMessageRequest(new IdentifyQueryMessageFactory().BuildMessage(deviceName));
            // The callback is set before submission so that the response can be traced.
            cmd.Callback = OnIdentifyMessageResponse;
            Command.StandardPrintResult("Request to send identify message to " + deviceName, Client.RequestSendControlMessage(cmd));
        }

        /// <summary>
        /// Traces the destination device name and the error string once the request completes.
        /// </summary>
        public static void OnIdentifyMessageResponse(TxMessageRequest request)
        {
            Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send identify message to " + request.Message.DestinationDeviceName + ": " + request.ErrorString);
        }
    }
}
