/*
 * Implements the Devices console command, which prints either device summaries or the components
 * of devices. Execute narrows the registry by an optional case-insensitive name fragment. If the
 * components switch carries a value, it hands the devices to PrintComponents; otherwise
 * DevicesPrinter prints them, verbosely when the v switch is present. PrintComponents builds one
 * ComponentFilter from the arguments and, per device, filters components first by channel and ID
 * fragment, then by the o, t and u switches, before passing the survivors to
 * DeviceComponentsPrinter.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class DevicesCommand : Command
    {
        private sealed class DeviceNameFilter
        {
            public string nameFragment;

            internal bool Matches(RenraTroDevice device)
            {
                // Ordinal, case-insensitive search, so "PUMP" matches "MainPump"; an empty
                // fragment matches every name.
                return device.Name.IndexOf(this.nameFragment, StringComparison.OrdinalIgnoreCase) >= 0;
            }

        }

        /// <summary>
        /// Fields are set once in PrintComponents and then read by the predicate methods, which are
        /// passed to Where as method groups.
        /// </summary>
        private sealed class ComponentFilter
        {
            public int channel;
            public string idFragment;
            public bool offlinePendingOnly;
            public bool contractuallyValidOnly;
            public bool unsynchronisedOnly;

            /// <summary>
            /// Takes a dictionary entry because the channel is read from the ComponentId key, not
            /// from the component.
            /// </summary>
            internal bool IsOnChannel(KeyValuePair<ComponentId, RenraTroDeviceComponent> entry)
            {
                return entry.Key.Channel == this.channel;
            }

            internal bool MatchesIdFragment(RenraTroDeviceComponent component)
            {
                ParameterId parameterId = component.Id.ParameterId;
                // Both sides are lowered, so fragment "Temp" matches any parameter ID whose text
                // contains "temp" in any case.
                return parameterId.ToString().ToLower().Contains(idFragment.ToLower());
            }

            internal bool PassesOfflinePending(RenraTroDeviceComponent component)
            {
                // Each Passes method returns true when its switch is off, so unset switches leave
                // the list unchanged and set ones combine with AND; with -o and -u, only
                // components that have an offline requested state and are not synchronised remain.
                return !offlinePendingOnly || component.HasOfflineRequestedState;
            }

            internal bool PassesContractuallyValid(RenraTroDeviceComponent component)
            {
                return !contractuallyValidOnly || component.IsContractuallyValid;
            }

            internal bool PassesUnsynchronised(RenraTroDeviceComponent component)
            {
                return !unsynchronisedOnly || !component.StateIsSynchronised;
            }

        }

        private const string DeviceNameArgument = "device name";
        private const string ChannelArgument = "number";
        private const string OfflinePendingArgument = "offline pending";
        private const string ContractuallyValidArgument = "contractually valid";
        private const string UnsyncedArgument = "unsync'd";
        private const string VerboseArgument = "verbose";
        private const string ComponentsArgument = "components";
        /// <summary>
        /// Value of the components switch that means no ID filtering; the switch's help text refers
        /// to it through {0}.
        /// </summary>
        private const string AllComponents = "*";

        public override PRIRORA.CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd(
                    "Devices",
                    "Print information about all known devices that implement PRIRORA ConMon Protocol.",
                    Execute,

                    new OptionalArgument(
                        DeviceNameArgument,
                        "Optional device name fragment to filter results by (case insensitive)."
                        ),
                    new OptionalArgument(
                        ChannelArgument,
                        "Optional channel number/index to filter by."
                        ),
                    new SwitchValueArgument(
                        'c',
                        ComponentsArgument,
                        "Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.",
                        AllComponents
                        ),
                    new SwitchArgument(
                        'o',
                        OfflinePendingArgument,
                        "Filters by device components that have offline pending states."
                        ),
                    new SwitchArgument(
                        't',
                        ContractuallyValidArgument,
                        "Filters by device components that are included in the resolved contract."
                        ),
                    new SwitchArgument(
                        'u',
                        UnsyncedArgument,
                        "Filters by device components for which the state is not sync'd."
                        ),
                    new SwitchArgument(
                        'v',
                        VerboseArgument,
                        "Print verbose information instead of summaries."
                        )
                    );
            }
        }

        private void Execute(UserArgumentValues arguments)
        {
            DeviceNameFilter nameFilter = new DeviceNameFilter();

            IEnumerable<RenraTroDevice> devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable<RenraTroDevice>();
            if (arguments.GetValueForArgument(DeviceNameArgument, out nameFilter.nameFragment))
            {
                // ToArray evaluates the name filter once here; without a fragment, devices stays a
                // lazy view over the registry.
                devices = devices.Where(nameFilter.Matches).ToArray();
            }

            string componentIdFragment;
            if (arguments.GetValueForArgument(ComponentsArgument, out componentIdFragment))
            {
                PrintComponents(devices, arguments, componentIdFragment);
            }
            else
            {
                DevicesPrinter.Print(devices, arguments.ArgumentIsPresent(VerboseArgument));
            }

        }

        private static void PrintComponents(IEnumerable<RenraTroDevice> devices, UserArgumentValues arguments, string componentIdFragment)
        {
            ComponentFilter filter = new ComponentFilter();

            filter.idFragment = componentIdFragment;

            bool verbose = arguments.ArgumentIsPresent(VerboseArgument);

            // filterByChannelNumber is false when the number is absent or isn't read as an int,
            // and filter.channel is then ignored.
            bool filterByChannelNumber = arguments.GetInt32ValueForArgument(ChannelArgument, out filter.channel);
            filter.offlinePendingOnly = arguments.ArgumentIsPresent(OfflinePendingArgument);
            filter.contractuallyValidOnly = arguments.ArgumentIsPresent(ContractuallyValidArgument);
            filter.unsynchronisedOnly = arguments.ArgumentIsPresent(UnsyncedArgument);

            foreach (RenraTroDevice device in devices)
            {
                var deviceName = device.Name;
                var allComponents = device.ComponentLookup.ComponentsById;

				RenraTroDeviceComponent[] componentsFilteredBetter;
                // Without a channel the dictionary values are used directly; with one, entries are
                // filtered on their key and then projected to their values.
                IEnumerable<RenraTroDeviceComponent> componentsFiltered = filterByChannelNumber ?
                    allComponents.Where(filter.IsOnChannel).Select(entry => entry.Value) :
					allComponents.Values;

                componentsFilteredBetter = componentsFiltered.ToArray();

                if (filter.idFragment != AllComponents)
                {
                    componentsFilteredBetter = componentsFilteredBetter.Where(filter.MatchesIdFragment).ToArray();
                }

                // This message covers only the channel and ID filters; it comes before the switch
                // filters, so a device with no matching IDs is reported while one with matching
                // IDs is not.
                if (componentsFilteredBetter.Length == 0)
                {
                    Console.WriteLine("Device \"{0}\" has no components as specified.\n", deviceName);
                    continue;
                }

                RenraTroDeviceComponent[] componentsFilteredBetterAgain;
                componentsFilteredBetterAgain = componentsFilteredBetter
                    .Where(filter.PassesOfflinePending)
                    .Where(filter.PassesContractuallyValid)
                    .Where(filter.PassesUnsynchronised).ToArray();

                // A device whose matching components all fail the switch filters is skipped with
                // no output at all.
                if (componentsFilteredBetterAgain.Length == 0) continue;

                // The cast to object lets ?? substitute "no context" when Context is null.
                Console.WriteLine("Components of {0} ({1}):\n", deviceName, (object)device.Context ?? "no context");
                DeviceComponentsPrinter.Print(componentsFilteredBetterAgain, verbose);
            }
        }
    }
}
