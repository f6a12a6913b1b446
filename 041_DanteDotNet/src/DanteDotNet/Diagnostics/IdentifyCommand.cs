/*
 * Defines the IDentify command, which sends an identify query to one named device over the control
 * path. IdentifyQueryMessageFactory builds the message. The immediate output reports only whether
 * the request was accepted, and OnIdentifyResponse traces the device's later result.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class IdentifyCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        public IdentifyCommand() { }

        public override CmdBase Cmd => new Cmd(
                keyword: "IDentify",
                description: "Send an identification request to a device.",
                action: Identify,
                arguments: new Argument[]
                {
                    CommonDiagnostics.MandatoryDeviceNameArg
                });

        void Identify(UserArgumentValues args)
        {
            string deviceName = ExtractMandatoryDeviceName(args);
            // ExtractMandatoryDeviceName returns null when there is no usable name, and the
            // command then stops without sending.
            if (deviceName == null)
                return;

            TxMessageRequest request = new TxMessageRequest(new IdentifyQueryMessageFactory().BuildMessage(deviceName))
            {
                Callback = OnIdentifyResponse
            };

            bool sent = ConMonClient.RequestSendControlMessage(request);

            StandardPrintResult($"Request to send identify message to {deviceName}", sent);
        }

        /// <summary>
        /// Runs as the request's callback and only traces the destination name and the result text.
        /// </summary>
        public static void OnIdentifyResponse(TxMessageRequest request)
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Response to request to send identify message to {request.Message.DestinationDeviceName}: {request.ResultString}");
        }
    }
}
