/*
 * Implements the Devices console command, which lists devices known to the imported browser after
 * narrowing them by optional name, device ID, validity and Dante-enabled filters. The Cmd property
 * declares the arguments, and ListDevices reads them back through the same name constants. Each
 * filter is chained as a lazy Where clause over the chosen source. The clauses only run when the
 * result is copied to an array for DevicesPrinter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal class DevicesCommand : Command
    {
        private const string NameArg = "name";
        private const string DeviceIdArg = "deviceId";
        private const string AllArg = "all";
        private const string VerboseArg = "verbose";
        private const string InvalidatedArg = "invalidated";

        [Import]
        private IProvidesBrowser browserProvider;

        public override Cmd Cmd
        {
            get
            {
                // A new Cmd is built on every read of this property. The name is a positional
                // optional argument, the device ID takes a value after -d, and -a, -v and -i are
                // plain on/off switches.
                return new Cmd(
                    name: "Devices",
                    desc: "Print information about devices discovered on the Dante network",
                    handler: ListDevices,
                    args: new Argument[]
                    {
                        new OptionalArgument(
                            name: NameArg,
                            desc: "Partial or whole device name to filter by (case insensitive)."),

                        new SwitchValueArgument(
                            switchChar: 'd',
                            name: DeviceIdArg,
                            desc: "Partial or whole device ID to filter by (case insensitive on hex characters)."),

                        new SwitchArgument(
                            switchChar: 'a',
                            name: AllArg,
                            desc: "All devices (not just Dante-enabled)."),

                        new SwitchArgument(
                            switchChar: 'v',
                            name: VerboseArg,
                            desc: "Display verbose information about devices."),

                        new SwitchArgument(
                            switchChar: 'i',
                            name: InvalidatedArg,
                            desc: "Invalidated devices, i.e. once valid but since reported missing by the browser.")
                    });
            }
        }

        private void ListDevices(UserArgumentValues args)
        {
            PRIRORA.DanteDotNet.Browsing.Browser browser = browserProvider.Browser;

            IEnumerable<Device> source;

            // The -i switch swaps the source to devices the browser has invalidated. The
            // Dante-enabled filter below still applies to them unless -a is also given.
            if (args.ArgumentIsPresent(InvalidatedArg))
            {
                Console.WriteLine("Filtering by invalidation status.");

                source = browser.AllInvalidatedDevices;
            }
            else
                source = browser.AllDevices;
                
            string name;
            if (args.GetValueForArgument(NameArg, out name))
            {
                var nameFilter = new NameFilter();
                // Both sides are lower-cased, so matching ignores case: a name argument of "Stage"
                // becomes "stage" and matches a device named "Stage-Left".
                nameFilter.text = name.ToLower();

                Console.WriteLine("Filtering by device name \"{0}\".", nameFilter.text);

                source = source.Where(nameFilter.Matches);
            }

            string deviceId;
            if (args.GetValueForArgument(DeviceIdArg, out deviceId))
            {
                var deviceIdFilter = new DeviceIdFilter();
                deviceIdFilter.text = deviceId.ToLower();

                Console.WriteLine("Filtering by partial device ID \"{0}\".", deviceIdFilter.text);

                source = source.Where(deviceIdFilter.Matches);
            }

            // Without -a, only devices reporting IsDanteEnabled survive. Each filter is an
            // independent predicate, so their order does not change which devices remain.
            if (!args.ArgumentIsPresent(AllArg))
                source = source.Where(device => device.IsDanteEnabled);

            bool verbose = args.ArgumentIsPresent(VerboseArg);

            DevicesPrinter.PrintDevices(source.ToArray(), verbose);
        }

        private sealed class NameFilter
        {
            public string text;

            public bool Matches(Device device)
            {
                return device.Name.ToLower().Contains(text);
            }
        }

        private sealed class DeviceIdFilter
        {
            public string text;

            public bool Matches(Device device)
            {
                // A device whose ID can't be obtained yields null here and is excluded rather than
                // matched. Otherwise the ID's text is lower-cased, so a filter of "ab" matches an
                // ID containing "AB".
                DeviceId id = device.SafelyGetDeviceId();
                return id != null && id.ToString().ToLower().Contains(text);
            }
        }
    }
}
