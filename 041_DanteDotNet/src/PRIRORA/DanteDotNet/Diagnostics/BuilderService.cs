/*
 * Handles the CLOSE diagnostic command: it looks up the device named by the mandatory argument,
 * disposes it, and reports the closed name on the console.
 */
using System;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class BuilderService : Command
    {
        public override Cmd Cmd => new Cmd(
            "CLOSE",
            "Close an open connection to a device",
            CloseDevice,
            CommonDiagnostics.MandatoryDeviceNameArg);

        private void CloseDevice(UserArgumentValues args)
        {
            RoutingDevice device = GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            // The name is read before Dispose, so the success message needs nothing from the
            // disposed device.
            var name = device.Names.Name;

            device.Dispose();

            Console.WriteLine("Successfully closed connection to \"{0}\".", name);
        }
    }
}
