/*
 * Handles the OPENRemote console command, which takes a device name, warns when the browser knows
 * no valid device of that name, then gets or opens a routing connection and prints its state. An
 * unknown name produces only a warning and the connection attempt still goes ahead. A null
 * connection is reported as a failure.
 */
using System;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Routing;

using SolteRen.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class OpenRemoteCommand : Command
    {
        public OpenRemoteCommand() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "OPENRemote", "Open a connection to a remote device",
                    HandleCommand, CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void HandleCommand(UserArgumentValues args)
        {
            string deviceName;
            args.GetValueForArgument("device name", out deviceName);

            // The warning comes before the connection attempt, so it is printed even when the
            // connection then opens.
            WarnIfUnknown(deviceName);

            RoutingDevice theDevice = 
                GetOrOpenConnectionToDevice(deviceName);

            if (theDevice == null)
            {
                Console.WriteLine("Failed to open connection to \"{0}\".", deviceName);
                return;
            }

            Console.WriteLine(
                "Connection to \"{0}\" is now in state: {1}.",
                deviceName, theDevice.State);
        }

        private void WarnIfUnknown(string deviceName)
        {
            // String.Equals makes this an exact, case-sensitive match: "Amp1" does not match a
            // browsed device named "amp1", so that name draws the warning.
            if (!Device.GetAllValidDevices().Any(
                g => g.Name.Equals(deviceName)))
            {
                Console.WriteLine("Warning: device \"{0}\" is unknown to the browser.", deviceName);
            }
        }
    }
}
