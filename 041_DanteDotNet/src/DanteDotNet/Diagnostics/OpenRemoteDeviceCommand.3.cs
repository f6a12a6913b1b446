/*
 * Opens, or reuses, a connection to a remote device named on the command line and prints the
 * resulting connection state. The name is first checked against the injected browser's device list
 * only to print a warning, and the connection attempt goes ahead either way.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class OpenRemoteDeviceCommand :
        Command
    {
        /// <summary>
        /// MEF composition fills this field, so it is null until the part is composed, and
        /// WarnIfUnknownToBrowser depends on it being set.
        /// </summary>
        [Import]
        private IProvidesBrowser browserProvider;

        public OpenRemoteDeviceCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("OPENRemote",
                    "Open a connection to a remote device",
                    OpenRemoteDevice, new[] { CommonDiagnostics.MandatoryDeviceNameArg });
            }
        }

        private void OpenRemoteDevice(UserArgumentValues args)
        {
            string name;
            args.GetValueForArgument("device name", out name);
            WarnIfUnknownToBrowser(name);
            RoutingDevice loadedDevice = GetOrOpenConnectionToDevice(name);
            if (loadedDevice == null)
            {
                Console.WriteLine("Failed to open connection to \"{0}\".",
                    name);
                return;
            }

            Console.WriteLine("Connection to \"{0}\" is now in state: {1}.",
                name, loadedDevice.State);
        }

        private void WarnIfUnknownToBrowser(string name)
        {
            // This is an exact, case-sensitive comparison: "Mixer" does not match a browsed device
            // named "mixer", so a difference in case alone still prints the warning.
            if (!browserProvider.Browser.AllDevices.Any(
                i => i.Name.Equals(name)))
            {
                Console.WriteLine("Warning: device \"{0}\" is unknown to the browser.",
                    name);
            }
        }
    }
}
