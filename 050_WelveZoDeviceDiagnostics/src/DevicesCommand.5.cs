/*
 * Handles the Devices command, which prints either device summaries or per-component details for
 * devices in DeviceRegistry.PublicInstance. Execute first narrows the devices by an optional
 * case-insensitive name fragment, then branches on the components argument. Without it, devices
 * are ordered by name with NaturalSortComparer.Ascending and handed to DevicesPrinter. With it,
 * PrintComponents filters each device's components by channel, parameter ID and state switches
 * before passing them to DeviceComponentsPrinter. The number and state-switch arguments are read
 * only in the component branch.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.Diagnostics;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class DevicesCommand : Command
    {
        private const String DeviceNameArgument = "device name";
        private const String NumberArgument = "number";
        private const String OfflinePendingArgument = "offline pending";
        private const String ContractuallyValidArgument = "contractually valid";
        private const String UnsyncdArgument = "unsync'd";
        private const String VerboseArgument = "verbose";
        private const String ComponentsArgument = "components";
        /// <summary>
        /// Component filter value that turns off parameter ID matching, so every component that
        /// passes the other filters is printed.
        /// </summary>
        private const String AllComponents = "*";

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    @"Devices",
                    @"Print information about all known devices that implement PRIRORA ConMon Protocol.",
                    Execute,
                    new OptionalArgument(
                        DeviceNameArgument,
                        @"Optional device name fragment to filter results by (case insensitive)."),
                    new OptionalArgument(
                        NumberArgument,
                        @"Optional channel number/index to filter by."),
                    new SwitchValueArgument(
                        'c',
                        ComponentsArgument,
                        @"Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.",
                        AllComponents),
                    new SwitchArgument(
                        'o',
                        OfflinePendingArgument,
                        @"Filters by device components that have offline pending states."),
                    new SwitchArgument(
                        't',
                        ContractuallyValidArgument,
                        @"Filters by device components that are included in the resolved contract."),
                    new SwitchArgument(
                        'u',
                        UnsyncdArgument,
                        @"Filters by device components for which the state is not sync'd."),
                    new SwitchArgument(
                        'v',
                        VerboseArgument,
                        @"Print verbose information instead of summaries."));
            }
        }

        private void Execute(UserArgumentValues args)
        {
            String nameFragment;
            var devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();
            if( args.GetValueForArgument(DevicesCommand.DeviceNameArgument, out nameFragment) )
            {
                // Both sides are lowered so matching ignores case. ToArray evaluates the filter
                // once, here, before either branch enumerates the result.
                devices = devices.Where(d => d.Name.ToLower().Contains(nameFragment.ToLower())).ToArray();
            }
            String componentFilter;
            if( args.GetValueForArgument(DevicesCommand.ComponentsArgument, out componentFilter) )
            {
                PrintComponents(devices, args, componentFilter);
            }
            else
            {
                // Only the verbose switch reaches DevicesPrinter; the number, offline pending,
                // contractually valid and unsync'd arguments are ignored on this path.
                DevicesPrinter.Print(devices.OrderBy(d => d.Name, NaturalSortComparer.Ascending), args.ArgumentIsPresent(DevicesCommand.VerboseArgument)); return;
            }
        }

        private static void PrintComponents(IEnumerable<RenraTroDevice> devices, UserArgumentValues args, String componentFilter)
        {
            var verbose = args.ArgumentIsPresent(DevicesCommand.VerboseArgument);
            Int32 channel;
            // When the number argument cannot be read, filterByChannel is false and components are
            // kept whatever their channel.
            Boolean filterByChannel = args.GetInt32ValueForArgument(DevicesCommand.NumberArgument, out channel);
            var offlinePendingOnly = args.ArgumentIsPresent(DevicesCommand.OfflinePendingArgument);
            var contractuallyValidOnly = args.ArgumentIsPresent(DevicesCommand.ContractuallyValidArgument);
            var unsyncdOnly = args.ArgumentIsPresent(DevicesCommand.UnsyncdArgument);

            foreach (RenraTroDevice device in devices)
            {
                var name = device.Name;
                var componentsById = device.ComponentLookup.ComponentsById;
                RenraTroDeviceComponent[] components, matches;
                if( !filterByChannel )
                {
                    components = componentsById.Values.ToArray();
                }
                else
                {
                    // The channel is taken from the dictionary key, not from the component object.
                    components = componentsById.Where(p => p.Key.Channel == channel).
                        Select(p => p.Value).ToArray();
                }
                
                // This is a comparison with the literal "*". Any other value is a case-insensitive
                // substring test on the parameter ID text, so "temp" keeps an ID whose ToString is
                // "RoomTemp".
                if (componentFilter != AllComponents)
                {
                    components = components.Where(c => c.Id.ParameterId.ToString().ToLower().Contains(componentFilter.ToLower())).ToArray();
                }

                // This message covers only the channel and ID filters. A device with no components
                // at all also lands here.
                if (!components.Any())
                {
                    Console.WriteLine("Device \"{0}\" has no components as specified.\n", name);
                }
                else
                {
                    // Each state switch is an AND filter of the form !flag || condition, so an
                    // unset switch passes everything. With -o and -u together, only components
                    // that have an offline requested state and are also not synchronised remain.
                    matches = components.Where(c => !offlinePendingOnly || c.HasOfflineRequestedState)
                        .Where(c => !contractuallyValidOnly || c.IsContractuallyValid)
                        .Where(c => !unsyncdOnly || !c.StateIsSynchronised).ToArray();
                    // Devices whose components all fail the state switches are skipped silently,
                    // unlike the no-components case above.
                    if( matches.Length == 0 ) continue;

                    // The cast to Object lets ?? pair Context with a string fallback, so "no
                    // context" is printed when Context is null.
                    Console.WriteLine("Components of {0} ({1}):\n", name, (Object)device.Context ?? "no context");
                    DeviceComponentsPrinter.Print(matches, verbose);
                }
                
            }
        }
    }
}
