using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>MEF component that provides a command which purges devices from the local system by name.</summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class PurgeDevicesCommand : IDeviceCommand
    {
        public const string CommandName = "Purge";
        public const string CommandDescription = "Removes Dante devices that aren't online from the local system.";

        /// <summary>
        /// Optional argument used to supply the name of a device to purge from the system.
        /// </summary>
        /// <remarks>The argument value may be a complete or partial device name.</remarks>
        public static readonly OptionalArgument DeviceNameArgument = new OptionalArgument(
            description: "Optional name of a device, which may be full or partial.",
            name: "deviceName");

        /// <summary>
        /// Filled in by MEF after construction, so it is unset inside the constructor and only used
        /// from the command callback.
        /// </summary>
        [Import]
        private Purger purger;

        public CmdBase BuildCmd() => new Cmd(
            name: CommandName,
            description: CommandDescription,
            cmdArgsDelegate: OnInvoked,
            arguments: new[] { DeviceNameArgument });

        /// <summary>
        /// Callback invoked when the command is run.
        /// </summary>
        private void OnInvoked(UserArgumentValues args)
        {
            // The name is looked up via the argument object's own Name, so renaming the argument
            // keeps the lookup in step.
            if (args.GetValueForArgument(DeviceNameArgument.Name, out var deviceName)) {
                PurgeByName(deviceName);
            }
            else {
                PurgeAllNotOnline();
            }
        }

        /// <summary>
        /// Callback invoked when a device name argument is present
        /// </summary>
        /// <param name="deviceName">The device name argument.</param>
        private void PurgeByName(string deviceName)
        {
            // A zero result is taken as failure; any non-zero result prints the names the purger
            // reports.
            if (purger.PurgeDevicesByName(deviceName, out var purgedNames) != 0) {
                Console.WriteLine($"Purged {purgedNames}.");
            }
            else {
                Console.WriteLine($"Failed to purge \"{deviceName}\" from the system.");
            }
        }

        /// <summary>Callback invoked when a device name argument is <i>not</i> present.</summary>
        private void PurgeAllNotOnline()
        {
            var purgedCount = purger.PurgeAllDevicesNotOnline();
            // Zero covers both "nothing offline" and "nothing could be removed"; the two are not
            // told apart here.
            if (purgedCount == 0) {
                Console.WriteLine("No devices could be purged at the present time.");
            }
            else {
                // A plural suffix is added only above one, so 1 prints "device" and 3 prints
                // "devices".
                Console.WriteLine($"Purged {purgedCount} device{(purgedCount > 1 ? "s" : string.Empty)}.");
            }
        }
    }
}
