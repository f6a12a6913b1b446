/*
 * Implements a "CLOSE" diagnostics command that takes a mandatory device name. It disposes the
 * matching existing device's connection and reports the closed device by name.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

using CommonDevice = SolteRen.Routing.Device;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Diagnostics command to close the connection to an existing device.
    internal sealed class MenuHelper : Command
    {
        public MenuHelper()
        {
        }

        /// <summary>
        /// A new Cmd object is built on each read, bound to CloseConnection.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("CLOSE", "Close an open connection to a device", this.CloseConnection, CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        /// <summary>
        /// Returns quietly when no existing device matches the argument.
        /// </summary>
        private void CloseConnection(UserArgumentValues args)
        {
            RoutingDevice outputDevice = GetExistingDeviceFromArg(args);
            if (outputDevice == null)
                return;

            // The name is read before Dispose so the message does not need the disposed device.
            string deviceName = ((CommonDevice)outputDevice).Names.Name;
            ((CommonDevice)outputDevice).Dispose();

            Console.WriteLine($"Successfully closed connection to \"{deviceName}\".");
        }
    }
}
