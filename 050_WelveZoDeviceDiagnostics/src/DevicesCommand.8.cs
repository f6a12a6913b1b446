/*
 * Exports the Devices command, which prints either device summaries or a filtered listing of
 * device components. Execute optionally narrows the injected device list by a case-insensitive
 * name fragment. If the components switch carries a value it hands off to PrintComponents;
 * otherwise DevicesPrinter prints the devices, verbose or not. PrintComponents fills a
 * ComponentFilter from the arguments and, for each device, narrows components by channel, then by
 * parameter-id fragment, then by the offline-pending, contract and unsync'd switches, before
 * passing the survivors to DeviceComponentsPrinter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class DevicesCommand : Command
    {
        private const string DeviceNameArgument = @"device name";
        private const string ChannelArgument = @"number";
        private const string OfflinePendingSwitch = @"offline pending";
        private const string ContractuallyValidSwitch = @"contractually valid";
        private const string UnsyncedSwitch = @"unsync'd";
        private const string VerboseSwitch = @"verbose";
        private const string ComponentsSwitch = @"components";
        private const string AllComponents = @"*";

        /// <summary>
        /// Supplied once through the importing constructor and read on every run.
        /// </summary>
        private readonly ILooksUpDevices devicesLookup;

        [ImportingConstructor]
        private DevicesCommand(ILooksUpDevices devicesLookup)
        {
            this.devicesLookup = devicesLookup;
        }

        public override CmdBase BuildCmd => new Cmd(
            "Devices",
            @"Print information about all known devices that implement PRIRORA ConMon Protocol.",
            Execute,
            new OptionalArgument(DeviceNameArgument, @"Optional device name fragment to filter results by (case insensitive)."),
            new OptionalArgument(ChannelArgument, @"Optional channel number/index to filter by."),
            new SwitchValueArgument('c', ComponentsSwitch, @"Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.", AllComponents),
            new SwitchArgument('o', OfflinePendingSwitch, @"Filters by device components that have offline pending states."),
            new SwitchArgument('t', ContractuallyValidSwitch, @"Filters by device components that are included in the resolved contract."),
            new SwitchArgument('u', UnsyncedSwitch, @"Filters by device components for which the state is not sync'd."),
            new SwitchArgument('v', VerboseSwitch, @"Print verbose information instead of summaries.")
        );

        private void Execute(UserArgumentValues arguments)
        {
            var filter = new DeviceNameFilter();

            IEnumerable<RenraTroDevice> devices = this.devicesLookup.AllDevices.AsEnumerable();

            // Without a fragment, devices stays the lookup's unfiltered sequence.
            if (arguments.GetValueForArgument(DeviceNameArgument, out filter.nameFragment))
            {
                // Use .ToArray here because we want the array to exist for the rest path flow.
                devices = devices.Where(filter.Matches).ToArray();
            }

            // The component path is taken only when the components switch yields a value, and then
            // the device summary is skipped.
            if (arguments.GetValueForArgument(ComponentsSwitch, out string idFragment))
            {
                PrintComponents(devices, arguments, idFragment);
                return;
            }

            // Reached only without a components value, so the channel and the three filter
            // switches have no effect here.
            DevicesPrinter.Print(devices, arguments.ArgumentIsPresent(VerboseSwitch));
        }

        private static void PrintComponents(IEnumerable<RenraTroDevice> devices, UserArgumentValues arguments, string idFragment)
        {
            var filter = new ComponentFilter();

            filter.idFragment = idFragment;

            bool verbose = arguments.ArgumentIsPresent(VerboseSwitch);
            // filter.channel is passed by ref and keeps its default of zero when no number is
            // read; hasChannel alone decides whether the channel test is applied.
            bool hasChannel = arguments.GetInt32ValueForArgument(ChannelArgument, ref filter.channel);
            filter.offlinePendingOnly = arguments.ArgumentIsPresent(OfflinePendingSwitch);
            filter.contractuallyValidOnly = arguments.ArgumentIsPresent(ContractuallyValidSwitch);
            filter.unsyncedOnly = arguments.ArgumentIsPresent(UnsyncedSwitch);

            foreach (RenraTroDevice device in devices)
            {
                var deviceName = device.Name;
                var componentsById = device.ComponentLookup.ComponentsById;

                // Dictionary entries are filtered by key, so the channel test works on the
                // ComponentId rather than on the component itself.
                IEnumerable<RenraTroDeviceComponent> selected = hasChannel
                        ? componentsById.Where(filter.MatchesChannel).Select(pair => pair.Value)
                        : componentsById.Values;

                var components = selected.ToArray();

                // The literal "*" skips the id test entirely, so "-c *" lists every component that
                // passes the other filters.
                if (filter.idFragment != AllComponents)
                {
                    components = components.Where(filter.MatchesId).ToArray();
                }

                // This message reflects only the channel and id tests; components removed later by
                // the switch filters produce no message.
                if (components.Length == 0)
                {
                    System.Console.WriteLine("Device \"{0}\" has no components as specified.\n", deviceName);
                    continue;
                }

                // Each Passes method returns true when its switch is off, so unset switches leave
                // the array unchanged and set switches combine as an AND.
                var filtered = components
                    .Where(filter.PassesOfflinePending)
                    .Where(filter.PassesContractuallyValid)
                    .Where(filter.PassesUnsynced)
                    .ToArray();

                // A device whose components all fail the switch filters is skipped without any
                // output.
                if (filtered.Length != 0)
                {
                    // When Context is null, the header shows "no context" instead.
                    System.Console.WriteLine("Components of {0} ({1}):\n", deviceName, device.Context ?? @"no context");
                    DeviceComponentsPrinter.Print(filtered, verbose);
                }
            }
        }

        private sealed class DeviceNameFilter
        {
            public string nameFragment;

            public DeviceNameFilter()
            {
            }

            internal bool Matches(RenraTroDevice device)
            {
                // Ordinal, case-insensitive search: fragment "pmp" matches both "MainPMP" and
                // "mainpmp".
                return device.Name.IndexOf(this.nameFragment, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        private sealed class ComponentFilter
        {
            public int channel;
            public string idFragment;
            public bool offlinePendingOnly;
            public bool contractuallyValidOnly;
            public bool unsyncedOnly;

            public ComponentFilter()
            {
            }

            internal bool MatchesChannel(KeyValuePair<ComponentId, RenraTroDeviceComponent> entry)
            {
                return entry.Key.Channel == this.channel;
            }

            internal bool MatchesId(RenraTroDeviceComponent component)
            {
                ParameterId parameterId = component.Id.ParameterId;
                // Only the text form of the parameter id is searched, with both sides lowered;
                // fragment "Temp" matches any id whose ToString contains "temp" in any case.
                return parameterId.ToString().ToLower().Contains(idFragment.ToLower());
            }

            internal bool PassesOfflinePending(RenraTroDeviceComponent component)
            {
                return !offlinePendingOnly || component.HasOfflineRequestedState;
            }

            internal bool PassesContractuallyValid(RenraTroDeviceComponent component)
            {
                return !contractuallyValidOnly || component.IsContractuallyValid;
            }

            internal bool PassesUnsynced(RenraTroDeviceComponent component)
            {
                // Note the negation: with the switch on, only components whose state is not
                // synchronised pass.
                return !unsyncedOnly || !component.StateIsSynchronised;
            }
        }
    }
}
