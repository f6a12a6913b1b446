/*
 * Adds an OPENRemote console command that opens, or reuses, a connection to a named device and
 * prints the connection's state. It warns first when the browser does not know the name, but it
 * still tries to connect.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;


namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class ViewOptionsDriveConverter : Routing.Command
    {
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("OPENRemote", "Open a connection to a remote device", CmdCallback,
                    CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void CmdCallback(UserArgumentValues args)
        {
            string name;
            // The argument is read by its literal name and the return value is ignored, so name
            // stays null if the argument is absent.
            args.GetValueForArgument("device name", out name);
            // This is only a warning; the command goes on to open the connection for an unknown
            // name.
            WarnIfUnknownToBrowser(name);
            var device = GetOrOpenConnectionToDevice(name);
            // A null device means the connection could not be obtained, so no state is printed.
            if (device == null)
            {
                Console.WriteLine("Failed to open connection to \"{0}\".", name);
                return;
            }
            Console.WriteLine("Connection to \"{0}\" is now in state: {1}.", name, device.State);
        }

        private void WarnIfUnknownToBrowser(string deviceName)
        {
            #region preconditions

            // Matching uses Equals, so it is exact and case-sensitive.
            if (!SolteRen.Browsing.Device.GetAllValidDevices().Any(d => d.Name.Equals(deviceName)))
            {
                Console.WriteLine("Warning: device \"{0}\" is unknown to the browser.", deviceName);
            }

            #endregion
        }
    }
}
