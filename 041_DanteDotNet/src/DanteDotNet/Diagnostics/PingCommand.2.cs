/*
 * Handles the PING console command. It resolves an existing routing device from the device-name
 * argument and sends it a ping request. The request's callback prints either a reply or the
 * failure's result string, so the handler itself prints nothing and its output appears whenever
 * the callback runs.
 */
using System;

using SolteRen.Routing;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class PingCommand : Command
    {
        public PingCommand() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "PING", "Ping a Dante routing device",
                    HandleCommand, CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void HandleCommand(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);
            // A null device ends the command with no ping sent.
            if (device == null)
            {
                return;
            }

            // The lambda captures device, so the provisional name is read when the callback runs,
            // not when the request is built.
            device.RequestPing(
                new PingRequest
                {
                    Callback =
                        x =>
                        {
                            if (x.WasSuccessful)
                            {
                                System.Console.WriteLine
                                    ("Ping reply from " + device.Names.ProvisionalName);
                                return;
                            }

                            System.Console.WriteLine
                                ("Ping to " + device.Names.ProvisionalName
                                 + " failed with " + x.ResultString);
                        }
                });
        }
    }
}
