/*
 * Provides the CLOSE command, which disposes the existing routing device named by the mandatory
 * argument and reports its name.
 */
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using OutputHelper = System.Console;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ControlService : Routing.Command
    {
        public override Cmd Cmd => new Cmd("CLOSE",
            "Close an open connection to a device",
            Close, CommonDiagnostics.MandatoryDeviceNameArg);

        private void Close(UserArgumentValues arguments)
        {
            RoutingDevice? device = GetExistingDeviceFromArg(arguments);
            if (device == null) {
                return;
            }
            // The name is read before Dispose so the success message can still use it once the
            // device is closed.
            string deviceName = device.Names.Name;
            device.Dispose();
            OutputHelper.WriteLine("Successfully closed connection to \"{0}\".", deviceName);
        }
    }
}
