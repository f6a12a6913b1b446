using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using System;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Opens a connection to the device.
    /// </summary>
    internal sealed class OpenRemoteCommand : Command
    {
        /// <summary>
        ///     Gets the command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("OPENRemote", "Open a connection to a remote device", Execute,
                    CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            // Defines OPENRemote, which reads a device name and gets an existing connection to it
            // or opens a new one. It prints either a failure message or the connection's state. A
            // console warning is printed first when the browser's list of valid devices has no
            // exact name match. That warning does not stop the attempt, so names unknown to the
            // browser can still be tried.
            string deviceName;
            args.GetValueForArgument("device name", out deviceName);

            WarnIfUnknownDevice(deviceName);

            var device = GetOrOpenConnectionToDevice(deviceName);

            // A null device means no connection could be obtained or opened, and only the failure
            // message is printed.
            if (device == null)
            {
                Console.WriteLine("Failed to open connection to \"{0}\".", deviceName);

                return;
            }

            // The state is printed as it reads right after GetOrOpenConnectionToDevice returns.
            Console.WriteLine("Connection to \"{0}\" is now in state: {1}.",
                deviceName, device.State);
        }

        private void WarnIfUnknownDevice(string deviceName)
        {
            // string.Equals compares ordinally and case-sensitively, so "Mixer" and "mixer" do not
            // match here.
            if (
                !Device.GetAllValidDevices()
                    .Any(l => l.Name.Equals(deviceName)))
                Console.WriteLine("Warning: device \"{0}\" is unknown to the browser.", deviceName);
        }
    }
}
