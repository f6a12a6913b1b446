/*
 * Implements the OPENLocal command, which takes no arguments. It asks DanteAPI.Devices to open the
 * local device and prints whether a device came back.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Encapsulates opening a connection to the local device.
    internal sealed class RegistryCollection : Command
    {
        #region Private instance methods

        private void ConnectPage()
        {
            var device = DanteAPI.Devices.OpenLocalDevice();
            
            // A null device is the only failure case checked.
            Console.WriteLine(device == null ? "Failed to open connection to local device." : "Successfully opened connection to local device.");
        }

        #endregion

        #region ICommand implementation

        public override Cmd Cmd => new Cmd("OPENLocal", "Open a connection to the local device", ConnectPage);

        #endregion
    }
}
