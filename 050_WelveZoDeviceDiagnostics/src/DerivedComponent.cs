/*
 * Defines console commands that act on the devices in DeviceRegistry.PublicInstance.AllDevices:
 * auto-validation on or off, the global auto-validation timeout, TX buffering, device and
 * component listings, revalidation and synchronisation. Each command exposes a BuildCmd property
 * that bundles its name, help text, its private Execute handler and its argument definitions into
 * a new Cmd. Each Execute reads values from UserArgumentValues using the same constant argument
 * names that BuildCmd declared, picks devices by name and calls into each device. Name matching
 * differs between commands: most use a case-insensitive fragment, BUFFERTX needs an exact
 * case-sensitive name, and SYNC uses a case-sensitive fragment. The commands share no state of
 * their own beyond the registry and TxManagerController.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device.Diagnostics
{
    /// <summary>
    /// The Export attribute lets MEF composition discover this class as a Command implementation.
    /// </summary>
    [Export(typeof(Command))]
    sealed class AutoValidateCommand : Command
    {
        /// <summary>
        /// These names are used both to declare the arguments in BuildCmd and to read their values
        /// in Execute, so the two uses must stay identical.
        /// </summary>
        const string DeviceArgument = "device";
        const string StateArgument = "state";

        public AutoValidateCommand() { }

        /// <summary>
        /// A new Cmd is built on each get, with Execute passed as the handler and the state
        /// argument mandatory while the device argument is optional.
        /// </summary>
        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "AutoVALidate",
                    "Auto Validate PRIRORA ConMon devices after sending buffered messages.",
                    Execute,
                    new MandatoryArgument(StateArgument,
                                          "Boolean state to be applied: true "
                                          + "starts auto-validation; false stops auto-validation."),
                    new OptionalArgument(DeviceArgument, 
                                         "Part name (case-insensitive) of the "
                                         + "device to configure. "
                                         + "(Otherwise applied to ALL devices)"));
            }
        }

        /// <summary>
        /// Selects devices by a case-insensitive name fragment, or all devices when no fragment is
        /// given, and applies one boolean auto-validation state to every selected device's TX
        /// buffer.
        /// </summary>
        void Execute(UserArgumentValues args)
        {
            string nameFilter;
            string deviceName = null;

            // nameFilter stays null when the device argument is absent or its value can't be read,
            // and null means every device is selected below.
            nameFilter = null;
            if (args.ArgumentIsPresent(DeviceArgument)
                && args.GetValueForArgument(DeviceArgument,
                                            out deviceName))
            {
                // The filter is lower-cased once here and each device name is lower-cased when
                // compared, so the fragment "pump" matches a device named "MainPump2".
                nameFilter = deviceName.ToLower();
            }

            bool state;
            // The name is resolved before the state is checked, but nothing is changed on any
            // device unless the state reads as a boolean.
            if (!args.GetBoolValueForArgument(StateArgument, out state))
                return;

            RenraTroDevice[] devices;
            if (nameFilter != null)
            {
                devices = (from device in DeviceRegistry.PublicInstance.AllDevices
                           where device.Name.ToLower().Contains(nameFilter)
                           select device).ToArray();
                // An empty result is reported only when a filter was given; with no filter and an
                // empty registry the loop below simply prints nothing.
                if (devices.Length == 0)
                {
                    Console.WriteLine("Failed to resolve \"{0}\" to a device.",
                                      deviceName);
                    return;
                }
            }
            else
            {
                devices = DeviceRegistry.PublicInstance.AllDevices.ToArray();
            }

            foreach (RenraTroDevice device in devices)
            {
                // A fragment can match several devices, and each one receives the same state.
                device.TxBuffer.SetAutoValidateDevice(state);
                Console.WriteLine("Set Auto Validation state to {0} for {1}.",
                                  state, device);
            }
        }
    }

    [Export(typeof(Command))]
    sealed class AutoValidateTimeoutCommand : Command
    {
        const string TimeoutArgument = "timeout";

        public AutoValidateTimeoutCommand() { }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "AutoVALidateTimeout",
                    "Timeout for PRIRORA ConMon device Auto Validation.",
                    Execute,
                    new OptionalArgument(TimeoutArgument,
                                         "New timeout value in milliseconds. (Otherwise, will display current value"));
            }
        }

        /// <summary>
        /// When the timeout argument is absent, or the UInt32 read fails, the current value is
        /// displayed instead of being changed; for example, "5000" sets the timeout to 5000 ms.
        /// </summary>
        void Execute(UserArgumentValues args)
        {
            uint timeout;
            if (args.GetUInt32ValueForArgument(TimeoutArgument, out timeout))
            {
                // The timeout is set through the static TxManagerController, not on any single
                // device.
                TxManagerController.SetAutoValidateTimeout(timeout);
                Console.WriteLine("Set Auto Validation Timeout to {0} ms.",
                                  timeout);
            }
            else
            {
                uint currentTimeout = TxManagerController.GetAutoValidateTimeout();
                Console.WriteLine("Current Auto Validation Timeout: {0} ms.", currentTimeout);
            }
        }
    }

    [Export(typeof(Command))]
    sealed class BufferTxCommand : Command
    {
        const string DeviceArgument = "device";
        const string StateArgument = "state";

        public BufferTxCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "BUFFERTX",
                    "Configures TX buffering on PRIRORA ConMon devices.",
                    Execute,
                    new MandatoryArgument(DeviceArgument,
                                          "Exact name (case-sensitive) of the device to configure."),
                    new MandatoryArgument(StateArgument,
                                          "Boolean state to be applied: true "
                                          + "starts TX buffering; false stops "
                                          + "buffering and causes all buffered "
                                          + "data to be transmitted."));
            }
        }

        /// <summary>
        /// Both arguments are mandatory, and Execute returns without output if either value can't
        /// be read.
        /// </summary>
        void Execute(UserArgumentValues args)
        {
            string deviceName;
            if (!args.GetValueForArgument(DeviceArgument,
                                          out deviceName))
            {
                return;
            }

            bool state;
            if (!args.GetBoolValueForArgument(StateArgument, out state))
                return;

            // string.Equals makes an ordinal, case-sensitive comparison of the whole name, so
            // "pump1" doesn't match "Pump1"; an array is still used because more than one device
            // could carry the same name.
            RenraTroDevice[] devices = (from device in DeviceRegistry.PublicInstance.AllDevices
                              where string.Equals(device.Name,
                                                  deviceName)
                              select device).ToArray();
            if (devices.Length == 0)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a device.",
                                  deviceName);
                return;
            }
            
            foreach (RenraTroDevice device in devices)
            {
                IBuffersTxComponentStates txBuffer = device.TxBuffer;
                // The command instance itself is passed to StartBuffering or StopBuffering, and
                // the boolean each returns picks the success or failure wording of the message.
                bool succeeded = state ? txBuffer.StartBuffering(this) :
                                           txBuffer.StopBuffering(this);
                Console.WriteLine("{0} set TX buffering state to {1} for {2}.",
                                  succeeded ? "Successfully " : "Failed to ", state,
                                  device);
            }
        }
    }

    [Export(typeof(Command))]
    sealed class DevicesCommand : Command
    {
        const string DeviceNameArgument = "device name";
        const string NumberArgument = "number";
        const string OfflinePendingArgument = "offline pending";
        const string ContractuallyValidArgument = "contractually valid";
        const string UnsynchronisedArgument = "unsync'd";
        const string VerboseArgument = "verbose";
        const string ComponentsArgument = "components";
        /// <summary>
        /// The value "*" given to the components switch disables filtering by component ID while
        /// still selecting component mode.
        /// </summary>
        const string AllComponents = "*";

        public DevicesCommand() { }

        public override CmdBase BuildCmd
        {
            get
            {
                Cmd cmd = new Cmd(
                    "Devices",
                    "Print information about all known devices that implement PRIRORA ConMon Protocol.",
                    Execute,
                    new OptionalArgument(DeviceNameArgument,
                                         "Optional device name fragment to filter results by (case insensitive)."),
                    new OptionalArgument(NumberArgument,
                                         "Optional channel number/index to filter by."),
                    new SwitchValueArgument('c', ComponentsArgument, 
                                            "Print information about components of devices rather "
                                            + "than devices themselves by specifying a component ID "
                                            + "fragment; use {0} to print all components.", AllComponents),
                    new SwitchArgument('o', OfflinePendingArgument,
                                       "Filters by device components that have offline pending states."),
                    new SwitchArgument('t', ContractuallyValidArgument,
                                       "Filters by device components that are included "
                                       + "in the resolved contract."),
                    new SwitchArgument('u', UnsynchronisedArgument,
                                       "Filters by device components for which the state is not sync'd."),
                    new SwitchArgument('v', VerboseArgument,
                                       "Print verbose information instead of summaries."));
                return cmd;
            }
        }

        /// <summary>
        /// Narrows devices by a case-insensitive name fragment, then prints either per-device
        /// summaries or, when the components switch is present, a filtered component listing. The
        /// number, -o, -t and -u filters only take effect in component mode.
        /// </summary>
        void Execute(UserArgumentValues args)
        {
            string nameFilter;
            var devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();

            if (args.GetValueForArgument(DeviceNameArgument,
                                        out nameFilter))
            {
                // ToArray materialises the filtered devices, so the same set is used by whichever
                // printer runs next.
                devices = (from device in devices
                           where device.Name.ToLower().Contains(nameFilter.ToLower())
                           select device).ToArray();
            }

            string componentFilter;
            if (args.GetValueForArgument(ComponentsArgument, out componentFilter))
            {
                PrintComponents(devices, args, componentFilter);
            }
            else
            {
                DevicesPrinter.Print(devices, args.ArgumentIsPresent(VerboseArgument));
            }
        }

        /// <summary>
        /// For each device, applies filters in order: channel number, component ID fragment, then
        /// the offline-pending, contractually-valid and unsynchronised switches. Devices are
        /// printed one block at a time.
        /// </summary>
        static void PrintComponents(IEnumerable<RenraTroDevice> devices, UserArgumentValues args, string componentFilter)
        {
            int channel;

            bool verbose = args.ArgumentIsPresent(VerboseArgument);
            // filterByChannel is false when the number argument is absent or not an Int32, and
            // then components on all channels are kept.
            bool filterByChannel = args.GetInt32ValueForArgument(NumberArgument,
                                                                 out channel);
            bool offlinePending = args.ArgumentIsPresent(OfflinePendingArgument);
            bool contractuallyValid = args.ArgumentIsPresent(ContractuallyValidArgument);
            bool unsynchronised = args.ArgumentIsPresent(UnsynchronisedArgument);

            foreach (RenraTroDevice device in devices)
            {
                string deviceName = device.Name;
                Dictionary<ComponentId, RenraTroDeviceComponent> componentsById
                    = device.ComponentLookup.ComponentsById;

                IEnumerable<RenraTroDeviceComponent> selected;
                if (filterByChannel)
                {
                    selected = from kvp in componentsById
                               where kvp.Key.Channel == channel
                               select kvp.Value;
                }
                else
                {
                    selected = componentsById.Values;
                }

                RenraTroDeviceComponent[] components = selected.ToArray();

                // Unless the filter is "*", a component is kept when its ParameterId text,
                // lower-cased, contains the lower-cased filter, so "temp" matches "Temperature".
                if (componentFilter != AllComponents)
                {
                    components = (from component in components
                                  where component.Id.ParameterId.ToString().ToLower().Contains(componentFilter.ToLower())
                                  select component).ToArray();
                }

                // A device that has no components after the channel and ID filters gets a message,
                // whereas a device whose components are all removed by the switch filters below is
                // skipped silently.
                if (components.Length == 0)
                {
                    Console.WriteLine("Device \"{0}\" has no components as specified.\n",
                                      deviceName);
                    continue;
                }

                // Each where clause passes every component when its switch is absent, and the
                // switches combine as AND; with -o and -u, only components that have an offline
                // requested state and are not synchronised remain.
                var filtered = from aComponent in components
                               where !offlinePending || aComponent.HasOfflineRequestedState
                               where !contractuallyValid || aComponent.IsContractuallyValid
                               where !unsynchronised || !aComponent.StateIsSynchronised
                               select aComponent;

                RenraTroDeviceComponent[] matches = filtered.ToArray();
                if (matches.Length == 0)
                    continue;

                // A null Context is shown as "no context".
                Console.WriteLine("Components of {0} ({1}):\n",
                                  deviceName, device.Context ?? "no context");
                DeviceComponentsPrinter.Print(matches, verbose);
            }
        }
    }

    [Export(typeof(Command))]
    sealed class RevalidateCommand : Command
    {
        const string DeviceNameArgument = "device name";

        public RevalidateCommand() { }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "REVALIDATE",
                    "Revalidates device(s) by requesting a bulk status update.",
                    Execute,
                    new OptionalArgument(DeviceNameArgument,
                                         "Device name fragment to filter results by (case insensitive)."));
            }
        }

        /// <summary>
        /// Selects devices by a case-insensitive name fragment, or all devices when none is given,
        /// and for each one logs a warning trace, invalidates its state and then validates it
        /// again. A fragment that matches nothing produces no output.
        /// </summary>
        void Execute(UserArgumentValues args)
        {
            string nameFilter;
            var devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();

            if (args.GetValueForArgument(DeviceNameArgument,
                                        out nameFilter))
            {
                devices = (from device in devices
                           where device.Name.ToLower().Contains(nameFilter.ToLower())
                           select device).ToArray();
            }

            foreach (RenraTroDevice device in devices)
            {
                device.TraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Warning,
                    0,
                    "Revalidating via command line.");
                Console.WriteLine("Revalidating {0}.", device);

                IValidatesState state = device.State;
                // Validate(false) runs only when Invalidate succeeded, so a device that fails to
                // invalidate gets a single failure message and no validation attempt.
                if (!state.Invalidate())
                {
                    Console.WriteLine("Failed to invalidate {0}.", device);
                }
                else if (!state.Validate(false))
                {
                    Console.WriteLine("Failed to validate {0}.", device);
                }
            }
        }
    }

    [Export(typeof(Command))]
    sealed class SyncCommand : Command
    {
        const string DeviceNameArgument = "deviceName";

        public SyncCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "SYNC",
                    "Attempts to synchronise devices by pushing out any unsynchronised parameter states.",
                    Execute,
                    new OptionalArgument(DeviceNameArgument,
                                         "Full or partial name of the "
                                         + "device(s) to be synchronised; omit "
                                         + "to target all known devices."));
            }
        }

        /// <summary>
        /// Device selection and synchronisation are kept separate; the query from SelectDevices is
        /// deferred and is first enumerated inside Synchronise.
        /// </summary>
        void Execute(UserArgumentValues args)
        {
            Synchronise(SelectDevices(args));
        }

        private IEnumerable<RenraTroDevice> SelectDevices(UserArgumentValues args)
        {
            string nameFilter;
            var devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();
            if (args.GetValueForArgument(DeviceNameArgument,
                                         out nameFilter))
            {
                // Unlike the other commands, this match uses string.Contains without lower-casing,
                // so it is case-sensitive: "pump" won't match "MainPump2".
                devices = devices.Where(device => device.Name.Contains(nameFilter));
            }
            return devices;
        }

        static void Synchronise(IEnumerable<RenraTroDevice> devices)
        {
            // Only devices whose Synchroniser reports that they are not synchronised are kept, and
            // ToArray fixes that set before any of them is synchronised.
            RenraTroDevice[] unsynchronised = (from device in devices
                              where !device.Synchroniser.IsSynchronised
                              select device).ToArray();

            // The same message appears whether the name fragment matched no devices or every
            // matched device was already synchronised.
            if (unsynchronised.Length == 0)
            {
                Console.WriteLine("No devices to synchronise.");
                return;
            }

            foreach (RenraTroDevice device in unsynchronised)
            {
                device.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning,
                                        0,
                                        "Synchronising via command line.");
                // string.Format renders a null Context as an empty string, giving a description
                // such as "Pump1 ()".
                string description = string.Format("{0} ({1})", device.Name,
                                         device.Context);

                Console.WriteLine("Synchronising {0}.", description);

                // A failure is reported and the loop carries on with the remaining devices.
                if (!device.Synchroniser.Synchronise())
                    Console.WriteLine("Failed to synchronise {0}.", description);
            }
        }
    }
}
