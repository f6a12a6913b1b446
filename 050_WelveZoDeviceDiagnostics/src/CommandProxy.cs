/*
 * Defines console diagnostics commands that MEF discovers through their Export attributes; each
 * class's BuildCmd describes the command's name, help text and arguments and hands the interpreter
 * its Execute method as the callback. Most commands get their device list from an injected
 * ILooksUpDevices, narrow it with a small nested filter object whose Matches method is passed to
 * LINQ Where, then act on each selected device and report the outcome to the console. Name
 * matching differs between commands: lowercased substring, exact case-sensitive, ordinal
 * ignore-case substring, or case-sensitive substring. The timeout command works on a global
 * setting held by TxManagerController rather than on any device.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    /// <summary>
    /// MEF picks this class up as a Command; DevicesLookup is filled by property import after
    /// construction, so it is only usable once the container has composed the object.
    /// </summary>
    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class AutoValidateCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        /// <summary>
        /// These constants are both the declared argument names and the keys Execute later uses to
        /// read values, so the two must stay identical.
        /// </summary>
        private const string DeviceArgument = "device";
        private const string StateArgument = "state";

        [Import]
        public ILooksUpDevices DevicesLookup { get; private set; }

        public override CmdBase BuildCmd
        {
            get
            {
                // A new Cmd is built on each get; Execute is bound as the callback that receives
                // the parsed argument values.
                return new Cmd("AutoVALidate", "Auto Validate PRIRORA ConMon devices after sending buffered messages.",
                    Execute,
                    new MandatoryArgument(StateArgument, "Boolean state to be applied: true starts auto-validation; false stops auto-validation."),
                    new OptionalArgument(DeviceArgument, "Part name (case-insensitive) of the device to configure. (Otherwise applied to ALL devices)"));
            }
        }

        /// <summary>
        /// Resolves the target devices (one name fragment or all devices), then switches
        /// auto-validation on or off for each through its TxBuffer.
        /// </summary>
        private void Execute(UserArgumentValues args)
        {
            DeviceNameFilter filter = new DeviceNameFilter();
            string deviceName = null;
            // A null fragment is what selects the "all devices" branch below and suppresses the
            // not-found message.
            filter.fragment = null;
            if(args.ArgumentIsPresent(DeviceArgument) &&
                args.GetValueForArgument(DeviceArgument, out deviceName))
            {
                // Lowercased once here so Matches can compare it against each lowercased device
                // name; e.g. "Pump" becomes "pump" and matches a device named "MainPUMP".
                filter.fragment = deviceName.ToLower();
            }

            // If the state cannot be read as a boolean, the command returns before any device is
            // looked up or changed.
            bool value; if(!args.GetBoolValueForArgment(StateArgument, out value)) return;

            // With a fragment, the lookup is filtered by substring; without one, every known
            // device is taken.
            RenraTroDevice[] devices = (filter.fragment != null) ?
                DevicesLookup.AllDevices.Where(filter.Matches).ToArray() :
                DevicesLookup.AllDevices.ToArray();

            // The failure message applies only to an explicit filter; with no filter and no
            // devices the loop simply runs zero times and prints nothing.
            if(filter.fragment != null && devices.Length == 0)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a device.", deviceName);
                return;
            }

            foreach(RenraTroDevice device in devices)
            {
                device.TxBuffer.SetAutoValidateDevice(value);
                Console.WriteLine("Set Auto Validation state to {0} for {1}.", value, device);
            }
        }
        private sealed class DeviceNameFilter
        {
            public string fragment;

            /// <summary>
            /// Only called when fragment is non-null, since Contains is given the fragment
            /// directly.
            /// </summary>
            internal bool Matches(RenraTroDevice device)
            {
                return device.Name.ToLower().Contains(this.fragment);
            }
        }
    }

    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class AutoValidateTimeoutCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        private const string TimeoutArgument = "timeout";

        [Import]
        public ILooksUpDevices DevicesLookup { get; private set; }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("AutoVALidateTimeout", "Timeout for PRIRORA ConMon device Auto Validation.",
                    Execute,
                    new OptionalArgument(TimeoutArgument, "New timeout value in milliseconds. (Otherwise, will display current value"));
            }
        }

        /// <summary>
        /// Sets the timeout when a uint value is obtained; when the call returns false, as with an
        /// omitted argument, the current value is printed instead.
        /// </summary>
        private void Execute(UserArgumentValues args)
        {
            uint value;
            if(args.GetUInt32ValueForArgument(TimeoutArgument, out value))
            {
                // The timeout lives on the static TxManagerController, so it applies globally
                // rather than to the devices from the lookup; values are milliseconds in the uint
                // range.
                TxManagerController.SetAutoValidateTimeout(value);
                Console.WriteLine("Set Auto Validation Timeout to {0} ms.", value);
            }
            else
            {
                uint currentValue = TxManagerController.GetAutoValidateTimeout();
                Console.WriteLine("Current Auto Validation Timeout: {0} ms.", currentValue);
            }
        }
    }

    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class BufferTxCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        private const string DeviceArgument = "device";
        private const string StateArgument = "state";

        [Import]
        public ILooksUpDevices DevicesLookup { get; private set; }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("BUFFERTX", "Configures TX buffering on PRIRORA ConMon devices.",
                    Execute,
                    new MandatoryArgument(DeviceArgument, "Exact name (case-sensitive) of the device to configure."),
                    new MandatoryArgument(StateArgument, "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted."));
            }
        }

        /// <summary>
        /// Both arguments are mandatory; reading the name straight into filter.name lets the filter
        /// and the error message share the one value.
        /// </summary>
        private void Execute(UserArgumentValues args)
        {
            DeviceNameFilter filter = new DeviceNameFilter();
            if(!args.GetValueForArgument(DeviceArgument, out filter.name)) return;

            bool value; if(!args.GetBoolValueForArgment(StateArgument, out value)) return;

            // Exact, case-sensitive matching; if several devices share the name, each of them is
            // changed.
            RenraTroDevice[] devices = DevicesLookup.AllDevices.Where(filter.Matches).ToArray();
            if(devices.Length == 0)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a device.", filter.name);
                return;
            }

            foreach(RenraTroDevice device in devices)
            {
                IBuffersTxComponentStates txBuffer = device.TxBuffer;
                // The boolean state chooses between StartBuffering and StopBuffering, both given
                // this command instance; the returned success flag only shapes the message, so one
                // failure does not stop the loop over the remaining devices.
                bool successResult = value ?
                    txBuffer.StartBuffering(this) :
                    txBuffer.StopBuffering(this);

                Console.WriteLine("{0} set TX buffering state to {1} for {2}.",
                    successResult ? "Successfully " : "Failed to ", value, device);
            }
        }
        private sealed class DeviceNameFilter
        {
            public string name;

            internal bool Matches(RenraTroDevice device)
            {
                // String.Equals with no comparison option compares ordinally, so "Pump" does not
                // match "pump".
                return (String.Equals(device.Name, this.name));
            }
        }
    }

    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class DevicesCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        private const string DeviceNameArgument = "device name";
        private const string NumberArgument = "number";
        /// <summary>
        /// Single-letter switches (o, t, u, v) are declared with these names; ComponentsSwitch also
        /// carries a value, the component fragment or AllComponents.
        /// </summary>
        private const string OfflinePendingSwitch = "offline pending";
        private const string ContractuallyValidSwitch = "contractually valid";
        private const string UnsyncedSwitch = "unsync'd";
        private const string VerboseSwitch = "verbose";
        private const string ComponentsSwitch = "components";
        /// <summary>
        /// Sentinel value for the components switch that turns off fragment filtering in
        /// PrintComponents.
        /// </summary>
        private const string AllComponents = "*";
        private readonly ILooksUpDevices devicesLookup;

        /// <summary>
        /// MEF supplies the lookup through this constructor, so it is available from construction
        /// and held read-only.
        /// </summary>
        [ImportingConstructor]
        private DevicesCommand(ILooksUpDevices devicesLookup)
        {
            this.devicesLookup = devicesLookup;
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("Devices", "Print information about all known devices that implement PRIRORA ConMon Protocol.",
                    Execute,
                    new OptionalArgument(DeviceNameArgument, "Optional device name fragment to filter results by (case insensitive)."),
                    new OptionalArgument(NumberArgument, "Optional channel number/index to filter by."),
                    new SwitchValueArgument('c', ComponentsSwitch, "Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.", AllComponents),
                    new SwitchArgument('o', OfflinePendingSwitch, "Filters by device components that have offline pending states."),
                    new SwitchArgument('t', ContractuallyValidSwitch, "Filters by device components that are included in the resolved contract."),
                    new SwitchArgument('u', UnsyncedSwitch, "Filters by device components for which the state is not sync'd."),
                    new SwitchArgument('v', VerboseSwitch, "Print verbose information instead of summaries."));
            }
        }

        /// <summary>
        /// Filters devices by name when given, then either prints whole devices or, when the
        /// components switch carries a value, the components of those devices.
        /// </summary>
        private void Execute(UserArgumentValues args)
        {
            DeviceNameFilter filter = new DeviceNameFilter();

            IEnumerable<RenraTroDevice> devices = devicesLookup.AllDevices;
            if(args.GetValueForArgument(DeviceNameArgument, out filter.fragment))
                devices = devicesLookup.AllDevices.Where(filter.Matches).ToArray();

            // First, check if we should show components instead of devices
            string path;
            if(args.GetValueForArgument(ComponentsSwitch, out path))
            {
                PrintComponents(devices, args, path);
            }
            else
            {
                // The device summary path uses only the verbose switch; the number and o/t/u
                // filters take effect only in PrintComponents.
                DevicesPrinter.Print(devices, args.ArgumentIsPresent(VerboseSwitch));
            }
        }

        /// <summary>
        /// Narrows each device's components by channel and fragment, reports devices left with
        /// none, then applies the three flag filters and prints the survivors.
        /// </summary>
        private static void PrintComponents(IEnumerable<RenraTroDevice> devices, UserArgumentValues args, string componentFragment)
        {
            ComponentFilter filter = new ComponentFilter();
            filter.componentFragment = componentFragment;
            bool verbose = args.ArgumentIsPresent(VerboseSwitch);
            // hasChannel records whether a channel number was supplied, so an omitted number is
            // not confused with channel 0.
            bool hasChannel = args.GetInt32ValueForArgument(NumberArgument, out filter.channel);

            filter.offlinePendingOnly = args.ArgumentIsPresent(OfflinePendingSwitch);
            filter.contractuallyValidOnly = args.ArgumentIsPresent(ContractuallyValidSwitch);
            filter.unsyncedOnly = args.ArgumentIsPresent(UnsyncedSwitch);

            foreach(RenraTroDevice device in devices)
            {
                string deviceName = device.Name;
                var lookup = device.ComponentLookup.ComponentsById;

                // Each predicate is created from the filter on first use and cached in its field
                // by the ??= pattern, so one delegate is reused across every device; e.g. number 2
                // keeps only entries whose ComponentId.Channel is 2.
                var components = (hasChannel) ?
                    lookup.Where(filter.channelPredicate ??
                        (filter.channelPredicate = filter.MatchesChannel)).Select(pair => pair.Value) :
                    lookup.Values;

                RenraTroDeviceComponent[] parts = components.ToArray();
                // An equality check against "*" skips fragment filtering so every component of the
                // chosen channel, or of the device, is kept.
                if(filter.componentFragment != AllComponents)
                    parts = parts.Where(filter.fragmentPredicate ??
                        (filter.fragmentPredicate = filter.MatchesFragment)).ToArray();
                // This message reflects only the channel and fragment filters; if just the o/t/u
                // flags remove everything, the device is skipped silently below.
                if(parts.Length == 0)
                {
                    Console.WriteLine("Device \"{0}\" has no components as specified.\n", deviceName);
                    continue;
                }

                // The three flag predicates are chained as a logical AND, and each passes
                // everything when its flag is off; e.g. with -o and -u, only components that have
                // an offline requested state and are unsynchronised remain.
                RenraTroDeviceComponent[] matchedParts = parts.Where(filter.offlinePendingPredicate ??
                        (filter.offlinePendingPredicate = filter.MatchesOfflinePending)).
                        Where(filter.contractuallyValidPredicate ?? (filter.contractuallyValidPredicate = filter.MatchesContractuallyValid)).
                        Where(filter.unsyncedPredicate ?? (filter.unsyncedPredicate = filter.MatchesUnsynced)).ToArray();
                if(matchedParts.Length == 0) continue;

                // A null Context is shown as "no context" in the header.
                Console.WriteLine("Components of {0} ({1}):\n", deviceName, (device.Context ?? "no context"));
                DeviceComponentsPrinter.Print(matchedParts, verbose);
            }
        }
        private sealed class DeviceNameFilter
        {
            public string fragment;

            internal bool Matches(RenraTroDevice device)
            {
                return (device.Name.IndexOf(this.fragment, StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }
        /// <summary>
        /// Holds the option values read from the arguments plus cached predicate delegates, so one
        /// instance serves every device in a single PrintComponents call.
        /// </summary>
        private sealed class ComponentFilter
        {
            public int channel;
            public string componentFragment;
            public bool offlinePendingOnly;
            public bool contractuallyValidOnly;
            public bool unsyncedOnly;
            /// <summary>
            /// Null until first use; PrintComponents fills each one lazily and then reuses it.
            /// </summary>
            public Func<KeyValuePair<ComponentId, RenraTroDeviceComponent>, bool> channelPredicate;
            public Func<RenraTroDeviceComponent, bool> fragmentPredicate;
            public Func<RenraTroDeviceComponent, bool> offlinePendingPredicate;
            public Func<RenraTroDeviceComponent, bool> contractuallyValidPredicate;
            public Func<RenraTroDeviceComponent, bool> unsyncedPredicate;

            internal bool MatchesChannel(KeyValuePair<ComponentId, RenraTroDeviceComponent> pair)
            {
                return pair.Key.Channel == this.channel;
            }

            /// <summary>
            /// Matching is a lowercased substring test on the text form of the component's
            /// ParameterId only, so the channel plays no part here.
            /// </summary>
            internal bool MatchesFragment(RenraTroDeviceComponent component)
            {
                ParameterId value = component.Id.ParameterId;
                return value.ToString().ToLower().Contains(componentFragment.ToLower());
            }

            internal bool MatchesOfflinePending(RenraTroDeviceComponent component)
            {
                // With the flag off this returns true for everything; with it on, only components
                // that have an offline requested state pass.
                return (!offlinePendingOnly || component.HasOfflineRequestedState);
            }

            internal bool MatchesContractuallyValid(RenraTroDeviceComponent component)
            {
                return (!contractuallyValidOnly || component.IsContractuallyValid);
            }

            internal bool MatchesUnsynced(RenraTroDeviceComponent component)
            {
                // Inverted test: with the flag on, only components whose state is not synchronised
                // pass.
                return (!unsyncedOnly || !component.StateIsSynchronised);
            }
        }
    }

    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class RevalidateCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        private const string DeviceNameArgument = "device name";
        private readonly ILooksUpDevices devicesLookup;

        [ImportingConstructor]
        private RevalidateCommand(ILooksUpDevices devicesLookup)
        {
            this.devicesLookup = devicesLookup;
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("REVALIDATE", "Revalidates device(s) by requesting a bulk status update.",
                    Execute,
                    new OptionalArgument(DeviceNameArgument, "Device name fragment to filter results by (case insensitive)."));
            }
        }

        /// <summary>
        /// For each selected device, logs a warning, invalidates its state and, only if that
        /// succeeds, validates again; failures are reported per device and the loop continues.
        /// </summary>
        private void Execute(UserArgumentValues args)
        {
            DeviceNameFilter filter = new DeviceNameFilter();

            IEnumerable<RenraTroDevice> devices = devicesLookup.AllDevices;
            if(args.GetValueForArgument(DeviceNameArgument, out filter.fragment))
                devices = devicesLookup.AllDevices.Where(filter.Matches).ToArray();

            foreach(RenraTroDevice device in devices)
            {
                // Logged to the device's own trace source with event id 0 before any change, so
                // the log records the command-line origin even when invalidation later fails.
                device.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning,
                    0, "Revalidating via command line.");

                Console.WriteLine("Revalidating {0}.", device);
                IValidatesState state = device.State;

                bool stateIsValidInMemory = state.Invalidate();
                if(!stateIsValidInMemory)
                {
                    Console.WriteLine("Failed to invalidate {0}.", device);
                    continue; // don't revalidate when in an undefined state!
                }
                else
                {
                    // Validation runs only after a successful invalidate; a false result is
                    // reported but does not halt processing of later devices.
                    bool stateIsValidOffDevice = state.Validate(false);
                    if(!stateIsValidOffDevice)
                        Console.WriteLine("Failed to validate {0}.", device);
                }
            }
        }
        private sealed class DeviceNameFilter
        {
            public string fragment;

            internal bool Matches(RenraTroDevice device)
            {
                return (device.Name.IndexOf(this.fragment, StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }
    }

    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class SyncCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        /// <summary>
        /// The key here is "deviceName", unlike the "device name" key used by the other commands,
        /// so it must match exactly what users type.
        /// </summary>
        private const string DeviceNameArgument = "deviceName";
        private readonly ILooksUpDevices devicesLookup;

        [ImportingConstructor]
        private SyncCommand(ILooksUpDevices devicesLookup)
        {
            this.devicesLookup = devicesLookup;
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("SYNC", "Attempts to synchronise devices by pushing out any unsynchronised parameter states.",
                    Execute,
                    new OptionalArgument(DeviceNameArgument, "Full or partial name of the device(s) to be synchronised; omit to target all known devices."));
            }
        }

        private void Execute(UserArgumentValues args)
        {
            SynchroniseDevices(SelectDevices(args));
        }

        /// <summary>
        /// Returns a lazy query, not an array; it is enumerated once, by the ToArray in
        /// SynchroniseDevices.
        /// </summary>
        private IEnumerable<RenraTroDevice> SelectDevices(UserArgumentValues args)
        {
            DeviceNameFilter filter = new DeviceNameFilter();

            IEnumerable<RenraTroDevice> devices = devicesLookup.AllDevices;
            if(args.GetValueForArgument(DeviceNameArgument, out filter.fragment))
                devices = devices.Where(filter.Matches);

            return devices;
        }

        private static void SynchroniseDevices(IEnumerable<RenraTroDevice> devices)
        {
            // Takes a snapshot of only the devices reporting IsSynchronised false, so devices
            // changing state during the loop do not alter the set; a filter that matches nothing
            // also ends in "No devices to synchronise."
            RenraTroDevice[] unsynchronised = devices.Where(candidate => !candidate.Synchroniser.IsSynchronised).ToArray();
            if(unsynchronised.Length == 0)
            {
                Console.WriteLine("No devices to synchronise.");
                return;
            }

            foreach(RenraTroDevice device in unsynchronised)
            {
                device.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning,
                    0, "Synchronising via command line.");
                // String.Format renders a null Context as empty text, giving "Name ()".
                string name = String.Format("{0} ({1})", device.Name, device.Context);

                Console.WriteLine("Synchronising {0}.", name);
                // A false result from Synchronise is reported and the loop moves on to the next
                // device.
                if(!device.Synchroniser.Synchronise())
                    Console.WriteLine("Failed to synchronise {0}.", name);
            }
        }
        private sealed class DeviceNameFilter
        {
            public string fragment;

            internal bool Matches(RenraTroDevice device)
            {
                // Substring match that is case-sensitive, unlike the ignore-case fragment matching
                // of the Devices and REVALIDATE commands.
                return (device.Name.Contains(this.fragment));
            }
        }
    }
}
