/*
 * Registers the Devices console command, which prints either a summary of registry devices or,
 * with the components switch, their components. Execute narrows the devices by an optional
 * case-insensitive name fragment and then hands off to DevicesPrinter or to PrintComponents.
 * PrintComponents builds a ComponentFilter from the channel argument, the ID fragment and three
 * state switches. For each device it narrows components by channel, then by ID fragment unless
 * that is "*", then by the switches, printing only devices with components left. Filter fields are
 * set before their methods are used as LINQ predicates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using CmdInterp = PRIRORA.CmdInterp;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class DevicesCommand : Command
    {
        public override CmdInterp.CmdBase BuildCmd => new CmdInterp.Cmd(
            "Devices",
            "Print information about all known devices that implement PRIRORA ConMon Protocol.",
            Execute,
            new CmdInterp.OptionalArgument(DeviceNameArgument, "Optional device name fragment to filter results by (case insensitive)."),
            new CmdInterp.OptionalArgument(ChannelArgument, "Optional channel number/index to filter by."),
            new CmdInterp.SwitchValueArgument('c', ComponentsSwitch, "Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.", AllComponents),
            new CmdInterp.SwitchArgument('o', OfflinePendingSwitch, "Filters by device components that have offline pending states."),
            new CmdInterp.SwitchArgument('t', ContractuallyValidSwitch, "Filters by device components that are included in the resolved contract."),
            new CmdInterp.SwitchArgument('u', UnsyncedSwitch, "Filters by device components for which the state is not sync'd."),
            new CmdInterp.SwitchArgument('v', VerboseSwitch, "Print verbose information instead of summaries."));

        private void Execute(CmdInterp.UserArgumentValues arguments)
        {
            var filter = new DeviceNameFilter();
            // Without a name fragment the whole registry passes through unfiltered.
            IEnumerable<RenraTroDevice> devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();

            if (arguments.GetValueForArgument(DeviceNameArgument, out filter.NameFragment))
            {
                // ToArray fixes the matching set once, so neither printer path reruns the name
                // match when it enumerates the devices.
                devices = devices.Where(filter.Matches).ToArray();
            }

            if (arguments.GetValueForArgument(ComponentsSwitch, out string componentIdFragment))
            {
                PrintComponents(devices, arguments, componentIdFragment);
            }
            else
            {
                DevicesPrinter.Print(devices, arguments.ArgumentIsPresent(VerboseSwitch));
            }
        }

        private static void PrintComponents(IEnumerable<RenraTroDevice> devices, CmdInterp.UserArgumentValues arguments, string componentIdFragment)
        {
            var filter = new ComponentFilter { IdFragment = componentIdFragment };
            bool verbose = arguments.ArgumentIsPresent(VerboseSwitch);
            // hasChannel records whether a channel was read; filter.Channel is compared only when
            // it is true, so its value otherwise does not matter.
            bool hasChannel = arguments.GetInt32ValueForArgument(ChannelArgument, out filter.Channel);

            filter.OfflinePendingOnly = arguments.ArgumentIsPresent(OfflinePendingSwitch);
            filter.ContractuallyValidOnly = arguments.ArgumentIsPresent(ContractuallyValidSwitch);
            filter.UnsyncedOnly = arguments.ArgumentIsPresent(UnsyncedSwitch);

            foreach (RenraTroDevice device in devices)
            {
                string deviceName = device.Name;
                Dictionary<ComponentId, RenraTroDeviceComponent> componentsById = device.ComponentLookup.ComponentsById;
                RenraTroDeviceComponent[] components, filteredComponents;

                // With a channel, only dictionary entries whose key carries that channel are kept,
                // so the channel comes from the ComponentId key rather than from the component
                // itself.
                var candidates = !hasChannel
                    ? componentsById.Values
                    : componentsById.Where(filter.MatchesChannel).Select(kvp => kvp.Value);

                components = candidates.ToArray();

                // The "*" fragment skips ID matching, so every component from the channel step
                // stays; any other fragment is matched as a substring of the parameter ID.
                if (filter.IdFragment != AllComponents)
                {
                    components = components.Where(filter.MatchesId).ToArray();
                }

                // An empty channel and ID selection is reported per device, but an empty result
                // after the state switches prints nothing, so such a device drops out of the
                // output without a message.
                if (components.Length == 0)
                {
                    Console.WriteLine("Device \"{0}\" has no components as specified.\n", deviceName);
                }
                else
                {
                    // Each switch predicate returns true when its switch is off, so absent
                    // switches keep every component and present switches combine so that a
                    // component must pass all of them.
                    filteredComponents = components
                        .Where(filter.MatchesOfflinePending)
                        .Where(filter.MatchesContractuallyValid)
                        .Where(filter.MatchesUnsynced)
                        .ToArray();

                    if (filteredComponents.Length != 0)
                    {
                        // A null device context is printed as "no context" in the heading line.
                        Console.WriteLine("Components of {0} ({1}):\n", deviceName, device.Context ?? "no context");
                        DeviceComponentsPrinter.Print(filteredComponents, verbose);
                    }
                }
            }
        }

        private sealed class DeviceNameFilter
        {
            public string NameFragment;

            /// <summary>
            /// Ordinal case-insensitive search; for example the fragment "mon" matches "Pump-MON2"
            /// at index 5.
            /// </summary>
            internal bool Matches(RenraTroDevice device) => device.Name.IndexOf(NameFragment, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private sealed class ComponentFilter
        {
            public int Channel;
            public string IdFragment;
            public bool OfflinePendingOnly, ContractuallyValidOnly, UnsyncedOnly;

            /// <summary>
            /// The key's channel is cast to long and compared with Channel, which is widened to
            /// long too, so an entry matches only on an equal number.
            /// </summary>
            internal bool MatchesChannel(KeyValuePair<ComponentId, RenraTroDeviceComponent> entry) => (long)entry.Key.Channel == Channel;

            internal bool MatchesId(RenraTroDeviceComponent component)
            {
                ParameterId parameterId = component.Id.ParameterId;
                // Both the parameter ID's string form and the fragment are lowercased, so matching
                // ignores case; only the parameter part of the component ID takes part.
                return parameterId.ToString().ToLower().Contains(IdFragment.ToLower());
            }

            internal bool MatchesOfflinePending(RenraTroDeviceComponent component) => !OfflinePendingOnly || component.HasOfflineRequestedState;
            internal bool MatchesContractuallyValid(RenraTroDeviceComponent component) => !ContractuallyValidOnly || component.IsContractuallyValid;
            /// <summary>
            /// Keeps components whose state is not synchronised, the inverse of
            /// StateIsSynchronised, when the unsync'd switch is present.
            /// </summary>
            internal bool MatchesUnsynced(RenraTroDeviceComponent component) => !UnsyncedOnly || !component.StateIsSynchronised;
        }

        const string DeviceNameArgument = "device name";
        const string ChannelArgument = "number";
        const string OfflinePendingSwitch = "offline pending";
        const string ContractuallyValidSwitch = "contractually valid";
        const string UnsyncedSwitch = "unsync'd";
        const string VerboseSwitch = "verbose";
        const string ComponentsSwitch = "components";
        /// <summary>
        /// Serves both as the value text in the components switch help and as the sentinel that
        /// turns off ID matching in PrintComponents.
        /// </summary>
        const string AllComponents = "*";
    }
}
