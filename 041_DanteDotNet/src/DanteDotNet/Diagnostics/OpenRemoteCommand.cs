/*
 * Provides the OPENRemote console command, which gets or opens a connection to a named device and
 * prints that connection's state. OpenRemote first warns when the browser's device list lacks the
 * name, then calls GetOrOpenConnectionToDevice. A null result prints a failure message. Otherwise
 * the device's State is printed.
 */
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class OpenRemoteCommand : Command
    {
        // Constructors

        public OpenRemoteCommand()
        {
        }

        // Methods

        private void OpenRemote(UserArgumentValues args)
        {
            string deviceName;
            args.GetValueForArgument("device name", out deviceName);

            // The warning is advisory: the connection attempt goes ahead whether or not the
            // browser knows the name.
            WarnIfUnknownToBrowser(deviceName);

            var device = GetOrOpenConnectionToDevice(deviceName);

            if (device == null)
            {
                System.Console.WriteLine("Failed to open connection to \"{0}\".", deviceName);
                return;
            }

            System.Console.WriteLine(
                "Connection to \"{0}\" is now in state: {1}.",
                deviceName,
                ((SolteRen.Routing.Device)device).State);
        }

        private void WarnIfUnknownToBrowser(string deviceName)
        {
            // String.Equals here is an ordinal, case-sensitive comparison, so "Amp1" and "amp1" do
            // not match.
            if (!Device.GetAllValidDevices().Any(x => x.Name.Equals(deviceName)))
            {
                System.Console.WriteLine("Warning: device \"{0}\" is unknown to the browser.", deviceName);
            }
        }

        // Properties

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "OPENRemote",
                    "Open a connection to a remote device",
                    this.OpenRemote,
                    CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }
    }
}
