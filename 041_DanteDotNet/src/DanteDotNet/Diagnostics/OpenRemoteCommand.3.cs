/*
 * Console command that takes a device name and warns when no valid browsed device has that name.
 * It then gets or opens a routing connection and prints either the connection's current state or a
 * failure message.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class OpenRemoteCommand : Command
    {
        public override Cmd Cmd => new Cmd("OPENRemote", "Open a connection to a remote device",   Execute,              CommonDiagnostics.MandatoryDeviceNameArg);


        private void Execute(UserArgumentValues args)
        {
            args.GetValueForArgument("device name", out string deviceName);

            // The warning is advisory only: execution goes on, and a connection is still attempted
            // for a name the browser does not list.
            WarnIfUnknown(deviceName);

            RoutingDevice? device = GetOrOpenConnectionToDevice(deviceName);

            if (device == null)
            {
                Console.WriteLine("Failed to open connection to \"{0}\".", deviceName);

                return;
            }

            Console.WriteLine("Connection to \"{0}\" is now in state: {1}.", deviceName, device.State);
        }


        private void WarnIfUnknown(string deviceName)
        {
            // All returns true on an empty sequence, so the warning also appears when the browser
            // currently lists no valid devices at all.
            if (Device.GetAllValidDevices().All(device => !device.Name.Equals(deviceName)))
            {
                Console.WriteLine("Warning: device \"{0}\" is unknown to the browser.", deviceName);
            }
        }
    }
}
