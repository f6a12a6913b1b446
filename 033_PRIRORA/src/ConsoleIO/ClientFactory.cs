/*
 * Builds the PARAMControl console command, whose handler lists the parameter controllers and
 * monitors registered for routing points. The handler wraps each registry entry as a MenuItemStack
 * and chains lazy substring filters over them. It runs the query once with ToArray and prints each
 * match, either for one slave index or for every slave. Any exception is reported as one console
 * line instead of propagating.
 */
using System;
using System.Linq;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;

namespace ConsoleIO
{
    internal sealed class ClientFactory
    {
        CmdBase cmd;

        internal ClientFactory()
        {
            // The handler is bound here. The regular filter is applied whenever regular is given,
            // whether or not regularity was also supplied.
            Cmd = new Cmd(
                "PARAMControl",
                "Display parameter controllers/monitors associated with routing points.",
                ShowParameterControl,
                new MandatoryArgument("routePoint", "Routing source or destination name (e.g. 'Input A')."),
                new OptionalArgument("regularity", "Regularity of the parent of the route point."),
                new OptionalArgument("regular", "Regular of the parent of the route point (must be supplied if regularity was)."),
                new SwitchArgument('v', "verbose", "Display verbose output (ignored if -s is specified)."),
                new SwitchValueArgument('s', "slaveIndex", "Index of a formatted slave.")
            );
        }

        /* Properties */

        public CmdBase Cmd
        {
            get => cmd;
            private set => cmd = value;
        }

        void ShowParameterControl(UserArgumentValues arguments)
        {
            try
            {
                var routePointFilter = new RoutePointFilter();
                // routePoint is required, so every record must contain it as a case-sensitive
                // ordinal substring of its DestString.
                arguments.GetValueForArgument("routePoint", out routePointFilter.routePoint);

// ReSharper disable PossibleMultipleEnumeration
                var menuItemStackRecords = DspAudioParameterControllersLookup.DspDestParameterControlRegistry.Records
                    .Select(entry => new MenuItemStack<string, IProvidesParameterControl>(entry.Key.ToString(), entry.Value))
                    .Where(routePointFilter.Matches);

                // Each optional filter reassigns the same lazy query, so nothing is enumerated
                // until ToArray. When no regularity value is reported, that filter is skipped.
                if (arguments.GetEnumValueForArgument("regularity", out AssignerRegularity regularity))
                {
                    // The enum's name, not its numeric value, is matched as a substring of
                    // DestString.
                    var regularityFilter = new RegularityFilter { regularity = regularity.ToString() };
                    menuItemStackRecords = menuItemStackRecords.Where(regularityFilter.Matches);
                }

                if (arguments.GetInt32ValueForArgument("regular", out var regular))
                {
                    // With regular 3 the prefix is "3 " (length 2). It is compared with the two
                    // characters that follow the first space of DestString.
                    var regularFilter = new RegularFilter {
                        prefix = $"{regular} "
                    };

                    regularFilter.prefixLength  = regularFilter.prefix.Length;
                    // prefixLength and extractPrefix must be set before the query runs, since
                    // Matches calls the delegate and ExtractPrefix reads the length.
                    regularFilter.extractPrefix = regularFilter.ExtractPrefix;             menuItemStackRecords = menuItemStackRecords.Where(regularFilter.Matches);
                }
// ReSharper restore PossibleMultipleEnumeration

                var records = menuItemStackRecords.ToArray();
                if (records.Length == 0)
                {
                    Console.WriteLine("Found no records.");
                }
                else
                {
                    Console.WriteLine("Found {0} record(s):\n", records.Length);

                    var printMapping = new Action<IMapsToParameter>(PrintMapping);
                    // A slave index limits output to that slave and always prints its mappings, so
                    // -v has no effect in this branch.
                    if (arguments.GetInt32ValueForArgument("slaveIndex", out var slaveIndex))
                    {
                        foreach (var record in records)
                        {
                            Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);

                            var parameterControllersOrMonitors = record.ParameterControlProvider.GetControllersAndMonitors(slaveIndex);
                            // A null result means the provider has no such slave, so the record is
                            // reported and skipped.
                            if (parameterControllersOrMonitors == null)
                            {
                                Console.WriteLine(" No slave {0} for {1}", slaveIndex, record.DestString);
                                continue;
                            }

                            Console.WriteLine(" Slave {0}:", slaveIndex);
                            foreach (var mtp in parameterControllersOrMonitors)
                            {
                                printMapping(mtp);
                            }
                        }
                    }
                    else
                    {
                        // Without -v, only the slave headers are printed.
                        var verbose = arguments.ArgumentIsPresent("verbose");
                        foreach (var record in records)
                        {
                            Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);
                            foreach (var kvp in record.ParameterControlProvider.AllControllersAndMonitors)
                            {
                                Console.WriteLine(" Slave {0}:", kvp.Key);
                                if (verbose)
                                {
                                    foreach (var mtp in kvp.Value)
                                    {
                                        printMapping(mtp);
                                    }
                                }
                            }
                        }
                    }
                }

                // This line is inside the try, so the trailing blank line appears only when the
                // query completes.
                Console.WriteLine();
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the lazy filters surface at ToArray and are caught here as
                // well.
                Console.WriteLine("Encountered an error querying parameter control: " + ex.Message);
            }
        }

        static void PrintMapping(IMapsToParameter mapping)
        {
            var parameter = mapping.Parameter;
            Console.WriteLine("\t{0} [{1}]", mapping.MappingKey, parameter == null ? "no parameter" : parameter.ToString());
        }

        sealed class RoutePointFilter
        {
            public string routePoint;

            public RoutePointFilter() { }

            internal bool Matches(MenuItemStack<string, IProvidesParameterControl> record)
            {
                return record.DestString.Contains(routePoint);
            }
        }

        sealed class RegularityFilter
        {
            public string regularity;

            public RegularityFilter() { }

            internal bool Matches(MenuItemStack<string, IProvidesParameterControl> record)
            {
                return record.DestString.Contains(regularity);
            }
        }

        sealed class RegularFilter
        {
            public int    prefixLength;
            public Func<string, string> extractPrefix;
            public string prefix;

            public RegularFilter() { }

            internal string ExtractPrefix(string destString)
            {
                var startSkip = destString.IndexOf(' ');
                if (startSkip == -1)
                {
                    return string.Empty;
                }

                // Example: "Input 3 L" has its first space at 5, and its length 9 exceeds 5 + 2,
                // so Substring(6, 2) gives "3 " and matches regular 3. "Input 3" has length 7,
                // which is not greater than 7, so it gives empty and does not match.
                return destString.Length <= startSkip + prefixLength ? string.Empty : destString.Substring(startSkip + 1, prefixLength);
            }

            internal bool Matches(MenuItemStack<string, IProvidesParameterControl> record)
            {
                // The extracted text is either empty or as long as prefix, so Contains acts as an
                // exact comparison.
                return extractPrefix(record.DestString).Contains(prefix);
            }
        }
    }
}
