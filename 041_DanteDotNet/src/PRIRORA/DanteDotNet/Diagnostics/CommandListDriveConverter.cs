/*
 * Adds a PING console command that looks up a named routing device and sends it a ping request,
 * then reports the outcome to the console from the request's callback.
 */
using System;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class CommandListDriveConverter : Routing.Command
    {
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("PING", "Ping a Dante routing device", CmdCallback, CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void CmdCallback(UserArgumentValues args)
        {
            var dev = GetExistingDeviceFromArg(args);
            if (dev == null)
            {
                return;
            }

            // The command returns once the request is sent; the result is printed later, when the
            // callback runs.
            dev.RequestPing(new PingRequest
            {
                Callback = request =>
                {
                    if (request.WasSuccessful)
                    {
                        // The device's browsed name is read inside the callback, so the printed
                        // name is the one current when the result arrives.
                        Console.WriteLine("Ping to " + dev.Names.BrowsedName + " succeeded.");
                    }
                    else
                    {
                        Console.WriteLine("Ping to " + dev.Names.BrowsedName + " failed with \"" + request.ResultString + "\".");
                    }
                },
            });
        }
    }
}
