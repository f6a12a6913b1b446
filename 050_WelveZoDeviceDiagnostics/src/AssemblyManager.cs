/*
 * Defines console diagnostic commands that are exported through MEF as Command instances. They act
 * on PRIRORA ConMon devices taken from DeviceRegistry.PublicInstance.AllDevices. Each class's
 * BuildCmd declares the command name, help text, handler and arguments. The handler reads the
 * parsed UserArgumentValues, selects devices by name, then calls the device's TX buffer, component
 * lookup, state or synchroniser, or TxManagerController, and writes the outcome to the console.
 * Name matching differs by command: AutoValidate, Devices and Revalidate match a case-insensitive
 * fragment, BufferTx needs an exact case-sensitive name, and Sync matches a case-sensitive
 * fragment.
 */
namespace WelveZo.Device.Diagnostics {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Diagnostics;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Device.Diagnostics;

    #region Auto Validate Commands

    /// <summary>
    /// The MEF Export attribute publishes the class under the Command contract, so composition can
    /// discover it without a direct reference.
    /// </summary>
    [Export(typeof(Command))]
    internal sealed class AutoValidateCommand : Command {
        public AutoValidateCommand() {
        }

        /// <summary>
        /// Expression-bodied, so every read builds a new Cmd. The state argument is mandatory and
        /// the device filter is optional.
        /// </summary>
        public override CmdBase BuildCmd => new Cmd("AutoVALidate",
            "Auto Validate PRIRORA ConMon devices after sending buffered messages.",
            Execute,
            new MandatoryArgument(StateArg, "Boolean state to be applied: true starts auto-validation; false stops auto-validation."),
            new OptionalArgument(DeviceArg, "Part name (case-insensitive) of the device to configure. (Otherwise applied to ALL devices)")
            );

        /// <summary>
        /// These constants are both the argument names declared in BuildCmd and the keys used to
        /// read values in Execute, so the two uses must stay identical.
        /// </summary>
        private const string DeviceArg = "device";
        private const string StateArg = "state";

        private void Execute(UserArgumentValues args) {
            string nameFilter = null;
            string deviceName = null;

            // The filter is lowercased once here and each device name is lowercased in the query
            // below, which makes matching case-insensitive; for example, "Amp" becomes "amp" and
            // matches a device named "MainAmp1".
            if (args.ArgumentIsPresent(DeviceArg) && args.GetValueForArgument(DeviceArg, out deviceName)) {
                nameFilter = deviceName.ToLower();
            }

            bool state;
            // If no boolean state is obtained, the method returns before any device is touched.
            if (!args.GetBoolValueForArgment(StateArg, out state)) {
                return;
            }

            RenraTroDevice[] devices;

            if (nameFilter != null) { // Targeting specific device?
                // Filter by name param:
                devices = DeviceRegistry.PublicInstance.AllDevices.Where(d => d.Name.ToLower().Contains(nameFilter)).ToArray();

                // The "failed to resolve" message appears only when a filter was given; with no
                // filter and an empty registry the loop below simply prints nothing.
                if (devices.Length == 0) {
                    Console.WriteLine("Failed to resolve \"{0}\" to a device.", deviceName);
                    return;
                }
            } else { // Targeting ALL devices
                devices = DeviceRegistry.PublicInstance.AllDevices.ToArray();
            }

            // Every matching device is updated, so a short fragment can switch auto-validation on
            // several devices at once.
            foreach (var device in devices) {
                device.TxBuffer.SetAutoValidateDevice(state);
                Console.WriteLine("Set Auto Validation state to {0} for {1}.", state, device);
            }
        }
    }

    /// <summary>
    /// Unlike AutoValidateCommand, this setting goes through TxManagerController rather than a
    /// single device's TX buffer.
    /// </summary>
    [Export(typeof(Command))]
    internal sealed class AutoValidateTimeoutCommand : Command {
        public AutoValidateTimeoutCommand() {
        }

        public override CmdBase BuildCmd => new Cmd("AutoVALidateTimeout",
            "Timeout for PRIRORA ConMon device Auto Validation.",
            Execute,
            new OptionalArgument(TimeoutArg, "New timeout value in milliseconds. (Otherwise, will display current value")
            );

        private const string TimeoutArg = "timeout";

        private void Execute(UserArgumentValues args) {
            uint timeout;

            // When no timeout value is obtained, the command falls through to the read branch and
            // only reports the current value.
            if (args.GetUInt32ValueForArgument(TimeoutArg, out timeout)) { // Set
                TxManagerController.SetAutoValidateTimeout(timeout);
                Console.WriteLine("Set Auto Validation Timeout to {0} ms.", timeout);
            } else { // Get
                var current = TxManagerController.GetAutoValidateTimeout();
                Console.WriteLine("Current Auto Validation Timeout: {0} ms.", current);
            }
        }
    }

    #endregion

    #region Buffer TX Command

    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class BufferTxCommand : PRIRORA.WelveZo.Diagnostics.Command {
        public BufferTxCommand() {
        }

        public override CmdBase BuildCmd => new Cmd(
            "BUFFERTX",
            "Configures TX buffering on PRIRORA ConMon devices.",
            Execute,
            new MandatoryArgument(DeviceArg, "Exact name (case-sensitive) of the device to configure."),
            new MandatoryArgument(StateArg, "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted.")
            );

        private const string DeviceArg = "device";
        private const string StateArg = "state";

        private void Execute(UserArgumentValues args) {
            string deviceName;
            // The device name is mandatory; without it the method returns before reading the
            // state.
            if (!args.GetValueForArgument(DeviceArg, out deviceName)) {
                return;
            }

            bool state;
            if (!args.GetBoolValueForArgment(StateArg, out state)) {
                return;
            }

            // string.Equals with no comparison argument is ordinal and case-sensitive, so only
            // exact names match; several devices with the same name are all processed.
            var devices = DeviceRegistry.PublicInstance.AllDevices.Where(d => string.Equals(d.Name, deviceName)).ToArray();
            if (devices.Length == 0) {
                Console.WriteLine("Failed to resolve \"{0}\" to a device.", deviceName);
                return;
            }

            foreach (var device in devices) {
                var txBuffer = device.TxBuffer;
                // The command instance is passed as the caller to StartBuffering and
                // StopBuffering, and each device's result is reported separately.
                var success = state ? txBuffer.StartBuffering(this) : txBuffer.StopBuffering(this);
                Console.WriteLine("{0} set TX buffering state to {1} for {2}.", success ? "Successfully " : "Failed to ", state, device);
            }
        }
    }

    #endregion Buffer TX Command

    #region Device Diagnostics Commands

    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class DevicesCommand : PRIRORA.WelveZo.Diagnostics.Command {
        /// <summary>
        /// The names contain spaces and an apostrophe; they are used verbatim as argument keys in
        /// both BuildCmd and the handlers.
        /// </summary>
        private const string DeviceNameArg = "device name";
        private const string NumberArg = "number";
        private const string OfflinePendingArg = "offline pending";
        private const string ContractuallyValidArg = "contractually valid";
        private const string UnsyncedArg = "unsync'd";
        private const string VerboseArg = "verbose";
        private const string ComponentsArg = "components";
        /// <summary>
        /// Appears in the help text as the "all components" value; PrintComponents compares against
        /// the same literal "*".
        /// </summary>
        private const string AllComponents = "*";

        public DevicesCommand() {
        }

        public override CmdBase BuildCmd => new Cmd(
            "Devices",
            "Print information about all known devices that implement PRIRORA ConMon Protocol.",
            Execute,
            new OptionalArgument(DeviceNameArg, "Optional device name fragment to filter results by (case insensitive)."),
            new OptionalArgument(NumberArg, "Optional channel number/index to filter by."),
            new SwitchValueArgument('c', ComponentsArg, "Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.", AllComponents),
            new SwitchArgument('o', OfflinePendingArg, "Filters by device components that have offline pending states."),
            new SwitchArgument('t', ContractuallyValidArg, "Filters by device components that are included in the resolved contract."),
            new SwitchArgument('u', UnsyncedArg, "Filters by device components for which the state is not sync'd."),
            new SwitchArgument('v', VerboseArg, "Print verbose information instead of summaries.")
            );

        private void Execute(UserArgumentValues args) {
            var devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();

            string nameFilter;
            if (args.GetValueForArgument(DeviceNameArg, out nameFilter)) {
                // ToArray materialises the filtered set once, so the name filter is not re-run
                // when the sequence is enumerated later.
                devices = devices.Where(d => d.Name.ToLower().Contains(nameFilter.ToLower())).ToArray();
            }

            string componentFilter;
            // When the components switch is present it takes precedence. The number, -o, -t and -u
            // filters apply only on this path, because DevicesPrinter receives only the verbose
            // flag.
            if (args.GetValueForArgument(ComponentsArg, out componentFilter)) {
                PrintComponents(devices, args, componentFilter);
                return;
            }

            DevicesPrinter.Print(devices, args.ArgumentIsPresent(VerboseArg));
        }

        private static void PrintComponents(IEnumerable<RenraTroDevice> devices, UserArgumentValues args, string componentFilter) {
            var verbose = args.ArgumentIsPresent(VerboseArg);
            int channel;
            // The channel filter is active only when the number argument yields an Int32.
            var filterByChannel = args.GetInt32ValueForArgument(NumberArg, out channel);
            var offlinePendingOnly = args.ArgumentIsPresent(OfflinePendingArg);
            var contractuallyValidOnly = args.ArgumentIsPresent(ContractuallyValidArg);
            var unsyncedOnly = args.ArgumentIsPresent(UnsyncedArg);

            foreach (var device in devices) {
                var deviceName = device.Name;

                var componentsById = device.ComponentLookup.ComponentsById;

                IEnumerable<RenraTroDeviceComponent> components;
                if (!filterByChannel) {
                    components = componentsById.Values;
                } else {
                    // Channel filtering reads the dictionary key, for example number 2 keeps only
                    // entries whose key has Channel 2, while the fragment filter below uses each
                    // component's own Id.ParameterId.
                    components = componentsById.Where(b => b.Key.Channel == channel)
                        .Select(b => b.Value);
                }
                RenraTroDeviceComponent[] matching, filtered;

                matching = components.ToArray();

                // "*" skips fragment matching; otherwise the lowercased ParameterId text must
                // contain the lowercased fragment.
                if (componentFilter != "*") {
                    matching = matching.Where(c => {
                        var parameterId = c.Id.ParameterId;
                        return parameterId.ToString().ToLower().Contains(componentFilter.ToLower());
                    }).ToArray();
                }

                // The message covers only channel and fragment misses. Devices whose matches are
                // all removed by the switch filters below are skipped without any output.
                if (matching.Length == 0) {
                    Console.WriteLine("Device \"{0}\" has no components as specified.\n", deviceName);
                    continue;
                }

                // Each clause passes everything when its switch is off, so the active switches
                // combine as AND; with -o and -u, a component is kept only if it has an offline
                // requested state and is not synchronised.
                filtered = matching.Where(c => !offlinePendingOnly || c.HasOfflineRequestedState)
                    .Where(c => !contractuallyValidOnly || c.IsContractuallyValid)
                    .Where(c => !unsyncedOnly || !c.StateIsSynchronised)
                    .ToArray();

                if (filtered.Length == 0) {
                    continue;
                }

                // A null Context is shown as "no context".
                Console.WriteLine("Components of {0} ({1}):\n", deviceName, device.Context ?? "no context");
                DeviceComponentsPrinter.Print(filtered, verbose);
            }
        }
    }
    #endregion Device Diagnostics Commands

    #region Revalidate and Sync Commands

    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class RevalidateCommand : PRIRORA.WelveZo.Diagnostics.Command {
        public RevalidateCommand() {
        }

        public override CmdBase BuildCmd => new Cmd(
            "REVALIDATE",
            "Revalidates device(s) by requesting a bulk status update.",
            Execute,
            new OptionalArgument(DeviceNameArg, "Device name fragment to filter results by (case insensitive).")
            );

        private const string DeviceNameArg = "device name";

        private void Execute(UserArgumentValues args) {
            var devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();

            string nameFilter;
            if (args.GetValueForArgument(DeviceNameArg, out nameFilter)) {
                // Without a name argument, every registered device is revalidated.
                devices = devices.Where(d => d.Name.ToLower().Contains(nameFilter.ToLower())).ToArray();
            }

            foreach (var device in devices) {
                // A warning is written to the device's own trace source before acting, so a
                // revalidation started from the command line shows up in that device's log.
                device.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Revalidating via command line.");
                Console.WriteLine("Revalidating {0}.", device);
                var state = device.State;

                // Validate runs only after Invalidate succeeds; the else-if ensures each device
                // reports at most one failure.
                if (!state.Invalidate()) {
                    Console.WriteLine("Failed to invalidate {0}.", device);
                } else if (!state.Validate(false)) {
                    Console.WriteLine("Failed to validate {0}.", device);
                }
            }
        }
    }

    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class SyncCommand : PRIRORA.WelveZo.Diagnostics.Command {
        public SyncCommand() {
        }

        public override CmdBase BuildCmd => new Cmd(
            "SYNC",
            "Attempts to synchronise devices by pushing out any unsynchronised parameter states.",
            Execute,
            new OptionalArgument(DeviceNameArg, "Full or partial name of the device(s) to be synchronised; omit to target all known devices.")
            );

        /// <summary>
        /// This key differs from the "device name" key used by the other commands, so users must
        /// type the argument name as declared here.
        /// </summary>
        private const string DeviceNameArg = "deviceName";

        /// <summary>
        /// Target selection and synchronisation are kept separate: GetTargetDevices filters by name
        /// and Synchronise acts on the result.
        /// </summary>
        private void Execute(UserArgumentValues args) => Synchronise(GetTargetDevices(args));

        private IEnumerable<RenraTroDevice> GetTargetDevices(UserArgumentValues args) {
            var devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();
            string nameFilter;
            if (args.GetValueForArgument(DeviceNameArg, out nameFilter)) {
                // string.Contains is ordinal here, so the fragment is case-sensitive, unlike in
                // Devices and Revalidate. The query is lazy and runs when Synchronise enumerates
                // it.
                devices = devices.Where(d => d.Name.Contains(nameFilter));
            }

            return devices;
        }

        private static void Synchronise(IEnumerable<RenraTroDevice> devices) {
            // ToArray evaluates IsSynchronised once for each device before any work starts;
            // devices already synchronised are skipped. A name filter that matches nothing also
            // ends in the "No devices to synchronise" message.
            var unsynchronised = devices.Where(b => !b.Synchroniser.IsSynchronised)
                .ToArray();

            if (unsynchronised.Length == 0) {
                Console.WriteLine("No devices to synchronise.");
                return;
            }

            foreach (var device in unsynchronised) {
                device.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Synchronising via command line.");
                // With string interpolation, a null Context prints as empty parentheses.
                var description = $"{device.Name} ({device.Context})";
                Console.WriteLine("Synchronising {0}.", description);
                var synchroniser = device.Synchroniser;
                // A failure is reported and the loop continues with the remaining devices.
                var success = synchroniser.Synchronise();

                if (!success) {
                    Console.WriteLine("Failed to synchronise {0}.", description);
                }
            }
        }
    }

    #endregion
}
