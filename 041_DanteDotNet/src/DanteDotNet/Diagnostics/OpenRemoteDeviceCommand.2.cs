/*
 * Reads a device name, prints a warning if the browser's list of valid devices has no device of
 * that exact name, then asks GetOrOpenConnectionToDevice for a connection and prints either a
 * failure message or the connection's state. The warning never stops the command; the connection
 * attempt runs whether or not the browser knows the name. The Cmd property ties Run to the shared
 * mandatory device-name argument, and DeviceNameMatcher carries the typed name into the LINQ
 * predicate.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Linq;

    using SolteRen.Browsing;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.Routing;

    /// <summary>Sets up a connection to a remote device.</summary>
    /// <remarks>Rough and ready implementation, no validation of args/responses etc.</remarks>
    internal sealed class OpenRemoteDeviceCommand : Command
    {
        /// <summary>
        /// Gets the definition of the command itself.
        /// </summary>
        public override Cmd Cmd
        {
            get { return new Cmd("OPENRemote", "Open a connection to a remote device", this.Run, CommonDiagnostics.MandatoryDeviceNameArg); }
        }

        /// <summary>
        /// Holds the typed name so that HasName can be handed to Any as a method group.
        /// </summary>
        private sealed class DeviceNameMatcher
        {
            public string DeviceName;
            public bool HasName(Device device)
            {
                // Matching uses Equals on the name, so a name that differs only in spacing or
                // letter case counts as unknown.
                return device.Name.Equals(this.DeviceName);
            }
        }

        /// <summary>
        /// Invoked when the command is run.
        /// </summary>
        /// <param name="args">Arguments for command.</param>
        private void Run(UserArgumentValues args)
        {
            string deviceName;
            args.GetValueForArgument("device name", out deviceName);

            // Only advisory: a name the browser has not seen still goes on to the connection
            // attempt.
            this.WarnIfUnknownToBrowser(deviceName);
            var device = this.GetOrOpenConnectionToDevice(deviceName);
            if (device == null)
            {
                Console.WriteLine("Failed to open connection to \"{0}\".", deviceName);
                return;
            }
            // The state is printed as it is when the call returns, which may not be a final state.
            Console.WriteLine("Connection to \"{0}\" is now in state: {1}.", deviceName, device.State);
        }

        private void WarnIfUnknownToBrowser(string deviceName)
        {
            var matcher = new DeviceNameMatcher();
            matcher.DeviceName = deviceName;
            // Any stops at the first match, and an empty device list always leads to the warning.
            var knownDevice = global::PRIRORA.DanteDotNet.Browsing.BrowserProvider.Instance.Browser.AllValidDevices.Any(matcher.HasName);
            if (!knownDevice)
            {
                Console.WriteLine("Warning: device \"{0}\" is unknown to the browser.", matcher.DeviceName);
            }
        }
    }
}
