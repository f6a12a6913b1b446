/*
 * Implements a "Devices" console command that gathers routing devices, optionally narrows them
 * with a case-insensitive name filter, sorts them and prints one or more report tables about them.
 * PrintDevices first calls UpdateActivity to get the sorted device array. It then checks each
 * section switch in a fixed order and hands the same array and verbose flag to the matching
 * printer, so several switches produce several reports one after another. The zero switch reaches
 * only the stale and change reports. When no section switch is given, the general device table
 * from ControlDictionary is printed instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ActionResolver : Command
    {
        /// <summary>
        /// Optional positional value; when supplied, UpdateActivity keeps only devices whose Name
        /// or ActualName contains it.
        /// </summary>
        private static readonly Argument nameArgument = new OptionalArgument
            ("name", "Partial name filter.");

        private static readonly Argument txArgument = new SwitchArgument('t', "TX",
            "Print information about the device's TX channels.");

        private static readonly Argument rxArgument = new SwitchArgument('r', "RX",
            "Print information about the device's RX channels.");

        private static readonly Argument connectionsArgument = new SwitchArgument('c', "connections",
            "Print information about the device's network connections to the local host and its adapters.");

        private static readonly Argument sampleRateArgument = new SwitchArgument('s', "samplerate",
            "Print information about each device's sample rate status.");

        private static readonly Argument manufacturerArgument = new SwitchArgument('m', "manf",
            "Print information about each device's manufacturer versions status.");

        private static readonly Argument vlanArgument = new SwitchArgument('l', "vlan",
            "Print information about each device's switch VLAN configuration.");

        private static readonly Argument verboseArgument = new SwitchArgument('v', "verbose",
            "Print verbose information instead of summaries.");

        private static readonly Argument queryArgument = new SwitchArgument('q', "query",
            "Print Query-Status information for each device.");

        private static readonly Argument staleArgument = new SwitchArgument('a', "stale",
            "Print mark stale information for each device.");

        private static readonly Argument changeArgument = new SwitchArgument('h', "change",
            "Print change flag information for each device.");

        private static readonly Argument preferredMasterArgument = new SwitchArgument('p', "preferred",
            "Preferred Master setting for each device.");

        private static readonly Argument syncToExternalArgument = new SwitchArgument('e', "syncext",
            "Sync To External setting for each device.");

        /// <summary>
        /// Has no report of its own and only alters the stale and change reports; on its own it
        /// does not count as a section, so the default table is printed.
        /// </summary>
        private static readonly Argument zeroArgument = new SwitchArgument('z', "zero",
            "Zero (reset) specified information for each device.");

        /// <summary>
        /// Gets the command, when invoked, displays information about the
        /// network's devices.
        /// </summary>
        public override Cmd Cmd =>
            new Cmd("Devices",
                "Print information about all devices to which connections have been opened.",
                PrintDevices,
                new Argument[]
                {
                    nameArgument, txArgument, rxArgument, connectionsArgument, sampleRateArgument,
                    manufacturerArgument, vlanArgument, verboseArgument, queryArgument, staleArgument, changeArgument,
                    preferredMasterArgument, syncToExternalArgument, zeroArgument
                }
            );

        /// <summary>
        /// Handler bound to the Devices command; reports come out in the order of the if-blocks
        /// below, not in the order the switches were typed.
        /// </summary>
        private void PrintDevices(UserArgumentValues args)
        {
            var devices = UpdateActivity(args);
            // An empty array ends the command after this message, whether there were no devices at
            // all or the name filter matched none.
            if (devices.Length == 0)
            {
                Console.WriteLine("No devices.");
                return;
            }
            Console.WriteLine($"Number of devices: {devices.Length}");
            Console.WriteLine();

            // Set by every section switch that is present; verbose and zero are modifiers and
            // never set it, so "Devices -v" alone prints the verbose form of the default table.
            bool anyPrinted = false;

            bool verbose = args.ArgumentIsPresent(verboseArgument.Name);
            bool zero = args.ArgumentIsPresent(zeroArgument.Name);

            if (args.ArgumentIsPresent(txArgument.Name))
            {
                TxChannelsPrinter.Print(devices, verbose);
                anyPrinted = true;
            }
            if (args.ArgumentIsPresent(rxArgument.Name))
            {
                RxChannelsPrinter.Print(devices, verbose);
                anyPrinted = true;
            }
            if (args.ArgumentIsPresent(connectionsArgument.Name))
            {
                DeviceConnectionsPrinter.Print(devices, verbose);
                anyPrinted = true;
            }
            if (args.ArgumentIsPresent(sampleRateArgument.Name))
            {
                DirectoryTable.PublishSelection(devices, verbose);
                anyPrinted = true;
            }
            if (args.ArgumentIsPresent(manufacturerArgument.Name))
            {
                EditorFactory.UncheckStream(devices, verbose);
                anyPrinted = true;
            }
            if (args.ArgumentIsPresent(vlanArgument.Name))
            {
                DeviceQueue.ReplaceBuilder(devices, verbose);
                anyPrinted = true;
            }
            if (args.ArgumentIsPresent(queryArgument.Name))
            {
                WindowStack.ReplaceBuilder(devices, verbose);
                anyPrinted = true;
            }
            if (args.ArgumentIsPresent(staleArgument.Name))
            {
                // Only this call and the change report below receive the zero flag.
                ViewEventArgs.GenerateAssembly(devices, verbose, zero);
                anyPrinted = true;
            }
            if (args.ArgumentIsPresent(changeArgument.Name))
            {
                SelectionSite.ReplaceBuilder(devices, verbose, zero);
                anyPrinted = true;
            }
            if (args.ArgumentIsPresent(preferredMasterArgument.Name))
            {
                PackageDesigner.ReplaceBuilder(devices, verbose);
                anyPrinted = true;
            }
            if (args.ArgumentIsPresent(syncToExternalArgument.Name))
            {
                DeviceDesigner.ReplaceBuilder(devices, verbose);
                anyPrinted = true;
            }
            // Fallback used only when none of the section switches above was present.
            if (!anyPrinted)
            {
                ControlDictionary.GenerateAssembly(devices, verbose);
            }
        }

        /// <summary>
        /// Builds the device list shared by all the reports; being static, it can be called without
        /// a command instance.
        /// </summary>
        public static RoutingDevice[] UpdateActivity(UserArgumentValues args)
        {
            var nameFilter = new NameFilter();
            IEnumerable<RoutingDevice> selectedDevices = RoutingDevice.GetAllRoutingDevices().AsEnumerable();
            // The out argument writes straight into the filter object's field, so the Matches
            // method group attached below sees that value; the Where is added only when a name was
            // supplied, otherwise every device passes.
            if (args.GetValueForArgument(nameArgument.Name, out nameFilter.filter))
            {
                selectedDevices = selectedDevices.Where(nameFilter.Matches);
            }
            // Sorting by the text form of Names with NaturalSortComparer.Ascending and turning the
            // result into an array gives every report the same order, and the deferred filter runs
            // once, here.
            return selectedDevices.OrderBy(device => device.Names.ToString(),
                            NaturalSortComparer.Ascending)
                    .ToArray();
        }

        /// <summary>
        /// Keeps the filter text in a field so that its Matches method can be passed directly to
        /// Where.
        /// </summary>
        private sealed class NameFilter
        {
            public string filter;

            internal bool Matches(RoutingDevice device)
            {
                // Case-insensitive substring test against both the display name and the actual
                // name; for example, a filter "mic" matches a device whose Name is "Stage-MIC-1"
                // even if its ActualName does not contain it.
                return device.Names.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >=
                    0 || device.Names.ActualName.IndexOf(filter,
                    StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }
    }
}
