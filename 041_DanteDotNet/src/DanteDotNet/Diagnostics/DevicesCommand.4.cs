/*
 * Implements the Devices diagnostic command, which prints information about routing devices. The
 * Cmd property assembles the command from static argument definitions and binds PrintDevices as
 * its handler. PrintDevices takes a filtered, sorted snapshot from GetSelectedDevices and then
 * runs one printer for each switch present, in a fixed order. It falls back to the summary table
 * only when no switch printed a table. The verbose flag goes to every printer, while zero reaches
 * only the stale and change printers.
 */
using System;
using System.Linq;
using Argument = PRIRORA.CmdInterp.Argument;
using Cmd = PRIRORA.CmdInterp.Cmd;
using CmdArgsDelegate = PRIRORA.CmdInterp.CmdArgsDelegate;
using DanteDevice = SolteRen.Routing.Device;
using OptionalArgument = PRIRORA.CmdInterp.OptionalArgument;
using Routing = PRIRORA.DanteDotNet.Diagnostics.Routing;
using RoutingDevice = PRIRORA.DanteDotNet.Routing.RoutingDevice;
using StringComparison = System.StringComparison;
using SwitchArgument = PRIRORA.CmdInterp.SwitchArgument;
using UserArgumentValues = PRIRORA.CmdInterp.UserArgumentValues;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class DevicesCommand : Routing.Command
    {
        public DevicesCommand()
        {
        }

        /// <summary>
        /// This is the only argument that carries a value; NameFilter uses it as a substring. Every
        /// other argument is a switch that is only checked for presence.
        /// </summary>
        private static readonly Argument nameArgument = new OptionalArgument(name: "name", description: "Partial name filter.");

        private static readonly Argument txArgument = new SwitchArgument(shortcut: 't', name: "TX",
            description: "Print information about the device's TX channels.");

        private static readonly Argument rxArgument = new SwitchArgument(shortcut: 'r', name: "RX",
            description: "Print information about the device's RX channels.");

        private static readonly Argument connectionsArgument =
            new SwitchArgument(shortcut: 'c', name: "connections",
                description:
                "Print information about the device's network connections to the local host and its adapters.");

        private static readonly Argument sampleRateArgument = new SwitchArgument(shortcut: 's', name: "samplerate",
            description: "Print information about each device's sample rate status.");

        private static readonly Argument manufacturerArgument = new SwitchArgument(shortcut: 'm', name: "manf",
            description: "Print information about each device's manufacturer versions status.");

        private static readonly Argument vlanArgument = new SwitchArgument(shortcut: 'l', name: "vlan",
            description: "Print information about each device's switch VLAN configuration.");

        private static readonly Argument verboseArgument = new SwitchArgument(shortcut: 'v', name: "verbose",
            description: "Print verbose information instead of summaries.");

        private static readonly Argument queryArgument = new SwitchArgument(shortcut: 'q', name: "query",
            description: "Print Query-Status information for each device.");

        private static readonly Argument staleArgument = new SwitchArgument(shortcut: 'a', name: "stale",
            description: "Print mark stale information for each device.");

        private static readonly Argument changeArgument =
            new SwitchArgument(shortcut: 'h', name: "change",
                description: "Print change flag information for each device.");

        private static readonly Argument preferredArgument = new SwitchArgument(shortcut: 'p', name: "preferred",
            description: "Preferred Master setting for each device.");

        private static readonly Argument syncExternalArgument =
            new SwitchArgument(shortcut: 'e', name: "syncext",
                description: "Sync To External setting for each device.");

        private static readonly Argument zeroArgument = new SwitchArgument(shortcut: 'z', name: "zero",
            description: "Zero (reset) specified information for each device.");

        /// <summary>
        /// Builds a fresh argument array and a new Cmd on every get. The array order is the order
        /// in which the arguments are handed to Cmd.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                var arguments = new[]
                {
                    nameArgument, txArgument, rxArgument, connectionsArgument, sampleRateArgument, manufacturerArgument,
                    vlanArgument, verboseArgument, queryArgument, staleArgument, changeArgument, preferredArgument,
                    syncExternalArgument, zeroArgument
                };

                return new Cmd(name: "Devices",
                    description: "Print information about all devices to which connections have been opened.",
                    new CmdArgsDelegate(PrintDevices), arguments);
            }
        }

        /// <summary>
        /// Runs with the parsed user arguments once the Devices command is invoked through the
        /// delegate bound in Cmd.
        /// </summary>
        private void PrintDevices(UserArgumentValues userArguments)
        {
            // Takes a snapshot array, so the count and every printer below see the same devices in
            // the same order.
            var allDevices = GetSelectedDevices(userArguments);

            // An empty selection prints only this message and none of the tables. It occurs when
            // no devices are known or when the name filter matches none.
            if (allDevices.Length == 0)
            {
                System.Console.WriteLine("No devices.");

                return;
            }

            System.Console.WriteLine("Number of devices: " + allDevices.Length);
            System.Console.WriteLine();

            // Any switch that prints its own table sets this flag. When it stays false, the
            // summary table at the end is printed instead.
            var didFullTable = false;

            var verbose = userArguments.ArgumentIsPresent(verboseArgument.Name);
            // Only the stale and change printers use this flag. If zero is given without either of
            // those switches, it has no effect and the summary is printed.
            var reset = userArguments.ArgumentIsPresent(zeroArgument.Name);

            // Switches are not exclusive. With both t and r present, for example, the TX table
            // prints first, then the RX table, and the summary is skipped.
            if (userArguments.ArgumentIsPresent(txArgument.Name))
            {
                Routing.TxChannelsPrinter.Print(allDevices, verbose);
                didFullTable = true;
            }

            if (userArguments.ArgumentIsPresent(rxArgument.Name))
            {
                Routing.RxChannelsPrinter.Print(allDevices, verbose);
                didFullTable = true;
            }

            if (userArguments.ArgumentIsPresent(connectionsArgument.Name))
            {
                Routing.DeviceConnectionsPrinter.Print(allDevices, verbose);
                didFullTable = true;
            }

            if (userArguments.ArgumentIsPresent(sampleRateArgument.Name))
            {
                SampleRatePrinter.Print(allDevices, verbose);
                didFullTable = true;
            }

            // The manf, vlan, query, preferred and syncext switches each pass the devices to the
            // method named in their block, with only the verbose flag.
            if (userArguments.ArgumentIsPresent(manufacturerArgument.Name))
            {
                TextFileOptions.SortStore(allDevices, verbose);
                didFullTable = true;
            }

            if (userArguments.ArgumentIsPresent(vlanArgument.Name))
            {
                QueueFactory.ReplaceDomain(allDevices, verbose);
                didFullTable = true;
            }

            if (userArguments.ArgumentIsPresent(queryArgument.Name))
            {
                ActivatorSerializer.ReplaceDomain(allDevices, verbose);
                didFullTable = true;
            }

            // Stale and change are the only two outputs that also receive the reset flag read from
            // the zero switch.
            if (userArguments.ArgumentIsPresent(staleArgument.Name))
            {
                RegistryInfo.BatchBuildServer(allDevices, verbose, reset);
                didFullTable = true;
            }

            if (userArguments.ArgumentIsPresent(changeArgument.Name))
            {
                TreeNodeCollection.ReplaceDomain(allDevices, verbose, reset);
                didFullTable = true;
            }

            if (userArguments.ArgumentIsPresent(preferredArgument.Name))
            {
                ToolbarType.ReplaceDomain(allDevices, verbose);
                didFullTable = true;
            }

            if (userArguments.ArgumentIsPresent(syncExternalArgument.Name))
            {
                ViewOptions.ReplaceDomain(allDevices, verbose);
                didFullTable = true;
            }

            // Execution continues to the summary only when none of the eleven table switches was
            // given.
            if (didFullTable)
            {
                return;
            }

            DeviceSummaryPrinter.Print(allDevices, verbose);
        }

        /// <summary>
        /// Public and static so that the same selection can be reused outside this command. It
        /// starts from RoutingDevice.GetAllRoutingDevices and applies the name filter only when the
        /// name argument was supplied. It then orders the devices by the string form of Names using
        /// NaturalSortComparer.Ascending.
        /// </summary>
        public static RoutingDevice[] GetSelectedDevices(UserArgumentValues userArguments)
        {
            var nameFilter = new NameFilter();

            var selectedDevices = RoutingDevice.GetAllRoutingDevices().AsEnumerable();

            // GetValueForArgument writes straight into the filter's Text field. When it returns
            // false, no Where is added and every device is kept.
            if (userArguments.GetValueForArgument(nameArgument.Name, out nameFilter.Text))
            {
                selectedDevices =
                    selectedDevices.Where(nameFilter.Matches);
            }

            // Where and OrderBy are deferred, so ToArray is what actually runs the filter and the
            // sort, and runs them once.
            return selectedDevices
                .OrderBy(device => ((DanteDevice)device).Names.ToString(), comparer: PRIRORA.UtilsLib.NaturalSortComparer.Ascending)
                .ToArray();
        }

        /// <summary>
        /// Holds the filter text so that Matches can be passed as a method group to Where.
        /// </summary>
        private sealed class NameFilter
        {
            public string Text;

            internal bool Matches(RoutingDevice device)
            {
                // A device matches when Text occurs anywhere in either Name or ActualName,
                // ignoring case. The second test, "not less than zero", means the same as "at
                // least zero". For example, the text "amp" matches a device whose Name is
                // "StageAmp1".
                return ((DanteDevice)device).Names.Name.IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                       !(((DanteDevice)device).Names.ActualName.IndexOf(Text, StringComparison.OrdinalIgnoreCase) < 0);
            }
        }
    }
}
