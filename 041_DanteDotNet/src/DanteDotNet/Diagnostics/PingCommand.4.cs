/*
 * Defines PING, which resolves an existing device and sends it a PingRequest. The request's
 * callback prints either a reply line or the failure's result string. Execute returns as soon as
 * the request is issued, and the output appears whenever the callback runs.
 */
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Pings a Dante device.
    /// </summary>
    internal sealed class PingCommand : Command
    {
        /// <summary>
        ///     Gets the command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("PING", "Ping a Dante routing device", Execute,
                    CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            if (device == null) return;

            // The lambda captures device, so the provisional name printed is the one the device
            // has when the reply is handled.
            var request = new PingRequest
            {
                Callback = reply =>
                {
                    if (reply.WasSuccessful)
                        Console.WriteLine("Ping reply from " + device.Names.ProvisionalName);
                    else
                        Console.WriteLine(
                            "Ping to " + device.Names.ProvisionalName + " failed with " + reply.ResultString);
                }
            };

            device.RequestPing(request);
        }
    }
}
