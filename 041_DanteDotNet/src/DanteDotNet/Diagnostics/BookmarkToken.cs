/*
 * Defines a diagnostics command, exported through MEF as a Command, that lists routing devices and
 * prints tables about them. The Cmd property describes the command and its nine arguments, and
 * binds AddToolbar as its handler. When the command runs, AddToolbar calls InsertVector to take an
 * array of the devices, narrowed by the name argument when one is given. It then calls one printer
 * for each switch that was supplied. The argument objects are static and shared, and their Name
 * values are the keys used to look up what the user supplied.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof (PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class BookmarkToken : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        /// <summary>
        /// Positional and optional; when it is supplied, InsertVector keeps only devices whose
        /// names contain its text.
        /// </summary>
        private static readonly Argument NameArgument = new OptionalArgument(
            "name", // argument name
            "Partial name filter." // short description
            );

        private static readonly Argument TxArgument = new SwitchArgument(
            't', // one-character flag/switch
            "TX", // long flag/switch
            "Print information about the device's TX channels." // short description
            );
        private static readonly Argument RxArgument = new SwitchArgument(
            'r', // one-character flag/switch
            "RX", // long flag/switch
            "Print information about the device's RX channels." // short description
            );
        private static readonly Argument ConnectionsArgument = new SwitchArgument(
            'c', // one-character flag/switch
            "connections", // long flag/switch
            "Print information about the device's network connections to the local host and its adapters." // short description
            );
        private static readonly Argument SampleRateArgument = new SwitchArgument(
            's', // one-character flag/switch
            "samplerate", // long flag/switch
            "Print information about each device's sample rate status." // short description
            );
        private static readonly Argument ManufacturerVersionsArgument = new SwitchArgument(
            'm', // one-character flag/switch
            "manf", // long flag/switch
            "Print information about each device's manufacturer versions status." // short description
            );
        private static readonly Argument VlanArgument = new SwitchArgument(
            'l', // one-character flag/switch
            "vlan", // long flag/switch
            "Print information about each device's switch VLAN configuration." // short description
            );
        /// <summary>
        /// Selects no section by itself; its presence is read once and passed to every printer that
        /// runs, including the default one.
        /// </summary>
        private static readonly Argument VerboseArgument = new SwitchArgument(
            'v', // one-character flag/switch
            "verbose", // long flag/switch
            "Print verbose information instead of summaries." // short description
            );
        private static readonly Argument QueryArgument = new SwitchArgument(
            'q', // one-character flag/switch
            "query", // long flag/switch
            "Print Query-Status information for each device." // short description
            );

        /// <inheritdoc />
        public override Cmd Cmd
        {
            // Builds a new Cmd on each read, but always reuses the same static argument instances
            // whose names AddToolbar later looks up.
            get
            {
                return new Cmd("Devices", // command name
                    "Print information about all devices to which connections have been opened.", // short description
                    AddToolbar, // delegate to handle operation
                    NameArgument, TxArgument, RxArgument, ConnectionsArgument, SampleRateArgument,
                    ManufacturerVersionsArgument, VlanArgument, VerboseArgument, QueryArgument
                    );
            }
        }

        /// <exception cref="CmdException"> . </exception>
        private void AddToolbar(UserArgumentValues suppliedArguments)
        {
            var devices = InsertVector(suppliedArguments);

            // An empty array ends the command before any count or table is printed, whether there
            // are no devices at all or the name filter matched none.
            if (devices.Length == 0)
            {
                Console.WriteLine("No devices.");
                return;
            }

            Console.WriteLine("Number of devices: " + devices.Length);
            Console.WriteLine();

            // Records whether any switch printed a section, so the default summary runs only when
            // none did.
            var displayed = false;

            var verbose = suppliedArguments.ArgumentIsPresent(VerboseArgument.Name);

            // Sections print in this fixed order whatever order the switches were typed in, and
            // several switches combine; for example, -r -t prints the TX section before the RX
            // section.
            if (suppliedArguments.ArgumentIsPresent(TxArgument.Name))
            {
                TxChannelsPrinter.Print(devices, verbose);
                displayed = true;
            }

            if (suppliedArguments.ArgumentIsPresent(RxArgument.Name))
            {
                RxChannelsPrinter.Print(devices, verbose);
                displayed = true;
            }

            if (suppliedArguments.ArgumentIsPresent(ConnectionsArgument.Name))
            {
                DeviceConnectionsPrinter.Print(devices, verbose);
                displayed = true;
            }

            if (suppliedArguments.ArgumentIsPresent(SampleRateArgument.Name))
            {
                PackageProvider.ReplaceControl(devices, verbose);
                displayed = true;
            }

            if (suppliedArguments.ArgumentIsPresent(ManufacturerVersionsArgument.Name))
            {
                ConnectionEditor.LoadCondition(devices, verbose);
                displayed = true;
            }

            if (suppliedArguments.ArgumentIsPresent(VlanArgument.Name))
            {
                ProjectFactory.DisconnectNetwork(devices, verbose);
                displayed = true;
            }

            if (suppliedArguments.ArgumentIsPresent(QueryArgument.Name))
            {
                AssistantLayout.DisconnectNetwork(devices, verbose);
                displayed = true;
            }

            // Passing only -v still reaches the default printer below, in verbose form, because -v
            // sets no section flag.
            if (displayed)
                return;

            // if nothing else printed, print by default
            PartitionSerializer.LoadCondition(devices, verbose);
        }

        /// <exception cref="CmdException"> Unrecognized values. </exception>
        public static RoutingDevice[] InsertVector(UserArgumentValues suppliedArguments)
        {
            // Receives the name filter's value only when GetValueForArgument reports that it was
            // supplied.
            string filter;
            var devices = RoutingDevice.All.AsEnumerable();
            if (suppliedArguments.GetValueForArgument(NameArgument.Name, out filter))
            {
                // string.Contains is ordinal and case-sensitive, and a device matches on either
                // its Name or its ActualName; for example, a filter of Amp matches a device named
                // StageAmp2 but not stageamp2. The casts require every entry of RoutingDevice.All
                // to be a SolteRen.Routing.Device.
                devices =
                    RoutingDevice.All.Where(
                        device => ((SolteRen.Routing.Device) device).Names.Name.Contains(filter) ||
                                  ((SolteRen.Routing.Device) device).Names.ActualName.Contains(filter));
            }

            // Running the query once gives the handler a fixed array that it can count and pass to
            // several printers without re-running the filter.
            return devices.ToArray();
        }
    }
}
