/*
 * Provides the CLOSE diagnostic command. It takes a mandatory device name, looks up the existing
 * device, disposes it, and then confirms on the console using the device's name.
 */
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Implements the "CLOSE" command, which closes an open connection
    /// to a device.
    /// </summary>
    internal sealed class CloseCommand : Command
    {

        public CloseCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                // Each read of this property builds a new Cmd that binds the Close handler to the
                // shared mandatory device-name argument.
                return new Cmd("CLOSE", "Close an open connection to a device", Close, new Argument[] { CommonDiagnostics.MandatoryDeviceNameArg });
            }
        }

        private void Close(UserArgumentValues args)
        {
            RoutingDevice device = this.GetExistingDeviceFromArg(args);
            if (device == null)
                return;
            // The name is captured before Dispose, so the confirmation message does not depend on
            // the device after it is released.
            var deviceName = device.Names.Name;

            device.Dispose();

            System.Console.WriteLine("Successfully closed connection to \"{0}\".", deviceName);
        }
    }
}
