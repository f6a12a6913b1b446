/*
 * Implements the Devices console command: it collects the routing devices, optionally narrowed by
 * a name substring and sorted naturally, and prints one report for each switch given. Execute
 * checks the switches in a fixed order and hands the same device array and verbose flag to the
 * matching printer, so several switches produce several reports in that order. The zero switch is
 * not a report of its own; its presence travels as an extra flag to the stale and change reports.
 * With no report switch, a single default output is produced.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using System;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class DevicesCommand : Command
    {
        #region CmdInterp Stuff

        /// <summary>
        /// Its value, when given, becomes the case-insensitive substring filter applied in
        /// GetDevices.
        /// </summary>
        private static readonly Argument nameArgument =
            new OptionalArgument("name", "Partial name filter.");
        private static readonly Argument txArgument = new SwitchArgument('t', "TX",
            "Print information about the device's TX channels.");
        private static readonly Argument rxArgument = new SwitchArgument('r', "RX",
            "Print information about the device's RX channels.");
        private static readonly Argument connectionsArgument =
            new SwitchArgument('c', "connections", "Print information about the device's " +
                                                     "network connections to the local host and its adapters.");
        private static readonly Argument sampleRateArgument = new SwitchArgument('s', "samplerate",
            "Print information about each device's sample rate status.");
        private static readonly Argument versionsArgument = new SwitchArgument('v', "ver",
            "Print information about each device's versions status.");
        private static readonly Argument manufacturerArgument = new SwitchArgument('m', "manf",
            "Print information about each device's manufacturer versions status.");
        private static readonly Argument vlanArgument = new SwitchArgument('l', "vlan",
            "Print information about each device's switch VLAN configuration.");
        /// <summary>
        /// Its presence is passed as the verbose flag to whichever reports run, including the
        /// default one.
        /// </summary>
        private static readonly Argument verboseArgument = new SwitchArgument('b', "verbose",
            "Print verbose information instead of summaries.");

        private static readonly Argument queryArgument = new SwitchArgument('q', "query",
            "Print Query-Status information for each device.");
        private static readonly Argument staleArgument = new SwitchArgument('a', "stale",
            "Print mark stale information for each device.");
        private static readonly Argument changeArgument = new SwitchArgument('h', "change",
            "Print change flag information for each device.");
        private static readonly Argument preferredArgument = new SwitchArgument('p', "preferred",
            "Preferred Master setting for each device.");
        private static readonly Argument syncExtArgument = new SwitchArgument('e', "syncext",
            "Sync To External setting for each device.");
        /// <summary>
        /// Only the stale and change reports receive this flag; the other reports ignore it, and on
        /// its own it selects no report, so the default output still runs.
        /// </summary>
        private static readonly Argument zeroArgument = new SwitchArgument('z', "zero",
            "Zero (reset) specified information for each device.");

        /// <summary>
        /// Expression-bodied, so each read builds a new Cmd that binds Execute to the full argument
        /// list.
        /// </summary>
        public override Cmd Cmd => new Cmd("Devices",
            "Print information about all devices to which connections have been opened.", Execute,
            nameArgument,
            txArgument, rxArgument, connectionsArgument, sampleRateArgument,
            versionsArgument, manufacturerArgument, vlanArgument,
            verboseArgument, queryArgument,
            staleArgument, changeArgument,
            preferredArgument, syncExtArgument, zeroArgument
            );

        private void Execute(UserArgumentValues args)
        {
            // Read once and reused for every report, so all reports show the same filtered, sorted
            // set.
            var device = GetDevices(args);
            // An empty set, for example from a filter that matches nothing, ends the command here
            // before any switch is examined.
            if (device.Length == 0)
            {
                Console.WriteLine("No devices.");
                return;
            }
            Console.WriteLine("Number of devices: " + device.Length);
            Console.WriteLine();

            var isVerbose = args.ArgumentIsPresent(verboseArgument.Name);
            var force = args.ArgumentIsPresent(zeroArgument.Name);
            // Stays false only if no report switch is present, and it decides whether the default
            // output runs at the end.
            var isPrinted = false;
            if (args.ArgumentIsPresent(txArgument.Name))
            {
                TxChannelsPrinter.Print(device, isVerbose);
                isPrinted = true;
            }
            if (args.ArgumentIsPresent(rxArgument.Name))
            {
                RxChannelsPrinter.Print(device, isVerbose);
                isPrinted = true;
            }
            if (args.ArgumentIsPresent(connectionsArgument.Name))
            {
                DeviceConnectionsPrinter.Print(device, isVerbose);
                isPrinted = true;
            }
            if (args.ArgumentIsPresent(sampleRateArgument.Name))
            {
                PartitionInvoker.CheckComponent(device, isVerbose);
                isPrinted = true;
            }
            if (args.ArgumentIsPresent(versionsArgument.Name))
            {
                StoreType.CleanAspect(device, isVerbose);
                isPrinted = true;
            }
            if (args.ArgumentIsPresent(manufacturerArgument.Name))
            {
                ManufacturerVersionsPrinter.Print(device, isVerbose);
                isPrinted = true;
            }
            if (args.ArgumentIsPresent(vlanArgument.Name))
            {
                FormSerializer.AddCommand(device, isVerbose);
                isPrinted = true;
            }
            if (args.ArgumentIsPresent(queryArgument.Name))
            {
                ToolboxSet.AddCommand(device, isVerbose);
                isPrinted = true;
            }
            // This report and the change report also take the zero flag; with both the stale and
            // zero switches given, force is true here.
            if (args.ArgumentIsPresent(staleArgument.Name))
            {
                ConnectionFactory.DisposeGroup(device, isVerbose, force);
                isPrinted = true;
            }
            if (args.ArgumentIsPresent(changeArgument.Name))
            {
                ContextStack.AddCommand(device, isVerbose, force);
                isPrinted = true;
            }
            if (args.ArgumentIsPresent(preferredArgument.Name))
            {
                BookmarkStream.AddCommand(device, isVerbose);
                isPrinted = true;
            }
            if (args.ArgumentIsPresent(syncExtArgument.Name))
            {
                TextFileAttribute.AddCommand(device, isVerbose);
                isPrinted = true;
            }
            // Reached when only verbose, zero or the name filter were given, or nothing at all.
            if (!isPrinted)
            {
                MenuManager.DisposeGroup(device, isVerbose);
            }
        }

        /// <summary>
        /// Returns all of the devices, in natural sort order. If the name filter is given,
        /// only the devices whose name or actual name contains it, ignoring case, are returned.
        /// </summary>
        public static RoutingDevice[] GetDevices(UserArgumentValues args)
        {
            // Starts from every known routing device; the filter and sort are deferred until
            // ToArray below.
            var result = RoutingDevice.GetAllRoutingDevices().AsEnumerable();

            if (args.GetValueForArgument(nameArgument.Name, out var nameFilter))
            {
                // IndexOf >= 0 means the filter occurs anywhere in the string, so "amp" matches a
                // device named "StageAmp" through either its name or its actual name.
                result = result.Where(l => l.Names.Name.IndexOf(nameFilter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                      l.Names.ActualName.IndexOf(nameFilter, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            // The sort key is the Names string, and ToArray materialises the query so Execute can
            // take Length and pass the array to several reports without re-running the filter.
            return result.OrderBy(l => l.Names.ToString(), NaturalSortComparer.Ascending).ToArray();
        }
        #endregion
    }
}
