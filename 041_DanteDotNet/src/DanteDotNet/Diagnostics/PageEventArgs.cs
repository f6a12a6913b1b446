/*
 * Implements the "Devices" console command, which lists known routing devices and prints chosen
 * sections of information about them. Cmd describes the command, binding Run and every argument.
 * Run gets the device list from PrintToolbox, which applies the optional name filter and sorts the
 * result. It then calls one printer per switch that is present, in a fixed order, and passes the
 * shared verbose flag and, for the stale and change sections, the zero flag. When no section
 * switch is given, it falls back to the general status table in MemorySerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class PageEventArgs : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        /// <summary>
        /// The value, if given, is matched in PrintToolbox as a case-insensitive substring of
        /// either device name.
        /// </summary>
        private static readonly Argument nameArg = new OptionalArgument("name", "Partial name filter.");

        private static readonly Argument txArg = new SwitchArgument('t', "TX",
            "Print information about the device's TX channels.");
        private static readonly Argument rxArg = new SwitchArgument('r', "RX",
            "Print information about the device's RX channels.");

        private static readonly Argument connectionsArg = new SwitchArgument('c', "connections",
            "Print information about the device's network connections to the local host and its adapters.");

        private static readonly Argument sampleRateArg = new SwitchArgument('s', "samplerate",
            "Print information about each device's sample rate status.");
        private static readonly Argument manufacturerArg = new SwitchArgument('m', "manf",
            "Print information about each device's manufacturer versions status.");
        private static readonly Argument vlanArg = new SwitchArgument('l', "vlan",
            "Print information about each device's switch VLAN configuration.");

        private static readonly Argument verboseArg = new SwitchArgument('v', "verbose",
            "Print verbose information instead of summaries.");

        private static readonly Argument queryArg = new SwitchArgument('q', "query",
            "Print Query-Status information for each device.");

        private static readonly Argument staleArg = new SwitchArgument('a', "stale",
            "Print mark stale information for each device.");

        private static readonly Argument changeArg = new SwitchArgument('h', "change",
            "Print change flag information for each device.");

        private static readonly Argument preferredMasterArg = new SwitchArgument('p', "preferred",
            "Preferred Master setting for each device.");

        private static readonly Argument syncExternalArg = new SwitchArgument('e', "syncext",
            "Sync To External setting for each device.");

        /// <summary>
        /// Read in Run, but passed only to the stale and change printers, so it has no effect on
        /// the other sections.
        /// </summary>
        private static readonly Argument zeroArg = new SwitchArgument('z', "zero",
            "Zero (reset) specified information for each device.");

        #region Command
        /// <summary>
        /// Builds a new Cmd on every access, listing the arguments in the order shown to the user.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("Devices", "Print information about all devices to which connections have been opened.",
                    Run, nameArg, txArg, rxArg, connectionsArg,
                    sampleRateArg, manufacturerArg, vlanArg, verboseArg, queryArg, staleArg,
                    changeArg, preferredMasterArg, syncExternalArg, zeroArg);
            }
        }
        #endregion Command

        private void Run(UserArgumentValues args)
        {
            // The list is already filtered and sorted, and every section below prints this same
            // array.
            RoutingDevice[] devices = PrintToolbox(args);

            // An empty result, whether no devices exist or the filter matched none, prints only
            // this message with no count or tables.
            if(devices.Length == 0)
            {
                Console.WriteLine("No devices.");
                return;
            }

            Console.WriteLine("Number of devices: " + devices.Length);
            Console.WriteLine();

            // Set by each section that runs, and decides whether the default table is needed at
            // the end.
            bool printedAny = false;
            // Both flags are read once and shared by all sections.
            bool verbose = args.ArgumentIsPresent(verboseArg.Name);
            bool zero = args.ArgumentIsPresent(zeroArg.Name);

            // The order of these checks fixes the output order when several switches are given;
            // for example, -r -t still prints TX before RX.
            if(args.ArgumentIsPresent(txArg.Name))
            {
                TxChannelsPrinter.Print(devices,verbose);
                printedAny = true;
            }

            if(args.ArgumentIsPresent(rxArg.Name))
            {
                RxChannelsPrinter.Print(devices,verbose);
                printedAny = true;
            }

            if(args.ArgumentIsPresent(connectionsArg.Name))
            {
                DeviceConnectionsPrinter.Print(devices,verbose);
                printedAny = true;
            }

            if(args.ArgumentIsPresent(sampleRateArg.Name))
            {
                ActivityList.ChangeMemory(devices,verbose);
                printedAny = true;
            }

            if(args.ArgumentIsPresent(manufacturerArg.Name))
            {
                ActivityResolver.RebuildPath(devices,verbose);
                printedAny = true;
            }

            if(args.ArgumentIsPresent(vlanArg.Name))
            {
                BookmarkAttribute.SaveStream(devices,verbose);
                printedAny = true;
            }

            if(args.ArgumentIsPresent(queryArg.Name))
            {
                ReferenceFactory.SaveStream(devices,verbose);
                printedAny = true;
            }

            if(args.ArgumentIsPresent(staleArg.Name))
            {
                FormConverter.DisposeFunction(devices,verbose,zero);
                printedAny = true;
            }

            if(args.ArgumentIsPresent(changeArg.Name))
            {
                DeviceSet.SaveStream(devices,verbose,zero);
                printedAny = true;
            }

            if(args.ArgumentIsPresent(preferredMasterArg.Name))
            {
                PathEventArgs.SaveStream(devices,verbose);
                printedAny = true;
            }

            if(args.ArgumentIsPresent(syncExternalArg.Name))
            {
                OutlineLayout.SaveStream(devices,verbose);
                printedAny = true;
            }

            // With only -v or -z given, no section runs, so the default table is printed, verbose
            // for -v, and -z has no effect.
            if(printedAny)
            {
                return;
            }

            MemorySerializer.DisposeFunction(devices,verbose);
        }

        /// <summary>
        /// Public and static, so other commands can reuse the same filtered and sorted device
        /// selection from parsed arguments.
        /// </summary>
        public static RoutingDevice[] PrintToolbox(UserArgumentValues args)
        {
            IEnumerable<RoutingDevice> allDevices = RoutingDevice.GetAllRoutingDevices().AsEnumerable();

            // A device passes if either Name or ActualName contains the filter, ignoring case; for
            // example, "amp" matches a device named "Amp-01".
            if(args.GetValueForArgument(nameArg.Name,out string nameFilter))
            {
                allDevices = allDevices.Where(
                                device => device.Names.Name.IndexOf(nameFilter,
                                    StringComparison.OrdinalIgnoreCase) >= 0
                                        || device.Names.ActualName.IndexOf(nameFilter,
                                            StringComparison.OrdinalIgnoreCase) >= 0
                             );
            }

            // Sorts by Names.ToString() with NaturalSortComparer.Ascending, and ToArray fixes the
            // lazy query into one snapshot, so the filter runs once and Run can use Length.
            return allDevices.OrderBy(p => p.Names.ToString(),NaturalSortComparer.Ascending).ToArray();
        }
    }
}
