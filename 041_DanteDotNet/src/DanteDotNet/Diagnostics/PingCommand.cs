/*
 * Provides the PING console command, which pings a named device and prints the outcome. Ping
 * returns early if the device cannot be resolved. Otherwise it builds a PingRequest whose callback
 * prints either success or the failure's result string, using the device's browsed name. It then
 * hands the request to the device.
 */
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class PingCommand : Command
    {
        // Constructors

        public PingCommand()
        {
        }

        // Methods

        private void Ping(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            // Output comes from the callback, not from Ping itself. The lambda captures device so
            // the message can name it.
            var request = new PingRequest
            {
                Callback = result =>
                {
                    if (result.WasSuccessful)
                    {
                        System.Console.WriteLine("Ping to " + ((Device)device).Names.BrowsedName + " succeeded.");
                    }

                    else
                    {
                        // The result string is wrapped in quotes, so an empty reason still shows
                        // as "".
                        System.Console.WriteLine("Ping to " + ((Device)device).Names.BrowsedName + " failed with \"" + result.ResultString + "\".");
                    }
                }
            };

            device.RequestPing(request);
        }

        // Properties

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "PING",
                    "Ping a Dante routing device",
                    this.Ping,
                    CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }
    }
}
