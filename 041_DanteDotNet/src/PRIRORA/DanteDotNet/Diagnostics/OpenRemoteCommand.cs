/*
 * Provides the OPENRemote command, exported through MEF, which opens or reuses a connection to a
 * named device. OpenRemote reads the device name and warns when the browser does not list it. It
 * then asks the base class for a connection and prints either a failure message or the
 * connection's current state.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics {
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class OpenRemoteCommand : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        /// <summary>
        /// This starts as null and is filled in by MEF composition. WarnIfUnknownToBrowser reads it
        /// without checking.
        /// </summary>
        [Import]
        IProvidesBrowser browserProvider = null;

        public OpenRemoteCommand() : base() { }

        public override Cmd Cmd {
            get {
                return new Cmd(
                    "OPENRemote",
                    "Open a connection to a remote device",
                    OpenRemote,
                    CommonDiagnostics.MandatoryDeviceNameArg
                );
            }
        }

        void OpenRemote(UserArgumentValues args) {
            string deviceName;
            args.GetValueForArgument("device name", out deviceName);

            // The warning is advisory only, and the open is still attempted for names the browser
            // does not know.
            WarnIfUnknownToBrowser(deviceName);

            RoutingDevice device = GetOrOpenConnectionToDevice(deviceName);
            if (device == null) {
                Console.WriteLine("Failed to open connection to \"{0}\".", deviceName);
                return;
            }
            Console.WriteLine("Connection to \"{0}\" is now in state: {1}.",
                deviceName, device.State);
        }

        private void WarnIfUnknownToBrowser(string deviceName) {

            // Each valid device's Name is matched by exact Equals against the typed name, with no
            // trimming or case folding.
            bool isKnown = browserProvider.Browser.AllValidDevices.Any(
                (value) => { return value.Name.Equals(deviceName); });
            if (!isKnown) {
                Console.WriteLine("Warning: device \"{0}\" is unknown to the browser.",
                    deviceName);
            }
        }
    }
}
