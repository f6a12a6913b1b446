/*
 * Console command that sends a ping request to an already known routing device. The outcome is
 * printed later through the request's callback, not by Execute itself.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class PingCommand : Command
    {
        public override Cmd Cmd => new Cmd("PING", "Ping a Dante routing device", Execute, CommonDiagnostics.MandatoryDeviceNameArg);


        private void Execute(UserArgumentValues args)
        {
            RoutingDevice? device = GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            // The lambda captures the device so that the callback, which receives only the
            // request, can still name the device in its output.
            PingRequest request = new PingRequest {Callback = reply => OnPingReply(device, reply)};

            device.RequestPing(request);
        }


        /// <summary>
        /// Runs when the reply arrives, after Execute has returned; a failed ping also prints the
        /// request's ResultString.
        /// </summary>
        private static void OnPingReply(RoutingDevice device, PingRequest request)
        {
            if (request.WasSuccessful)
            {
                Console.WriteLine("Ping reply from " + device.Names.ProvisionalName);
            }
            else
            {
                Console.WriteLine("Ping to " + device.Names.ProvisionalName + " failed with " + request.ResultString);
            }
        }
    }
}
