/*
 * Defines the console command that searches the DSP destination parameter-control registry by
 * route point name, and optionally by regularity and regular, then prints each matching provider
 * with its controllers and monitors. The constructor builds the command and binds
 * DisplayParameterControl as its handler. The handler narrows a deferred LINQ query one filter at
 * a time and runs it once. It then prints either one slave's maps or every slave's index. Any
 * exception raised along the way is caught and printed as a one-line message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using static PRIRORA.ConsoleIO.Control.DspAudioParameterControllersLookup;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;

namespace ConsoleIO
{
    internal sealed class ParamControlCommand
    {
        internal ParamControlCommand()
        {
            // The route point is required, while the two optional filters, the verbose switch and
            // the slave index switch can be combined freely.
            this.Cmd = new Cmd("PARAMControl",
                "Display parameter controllers/monitors associated with routing points.",
                this.DisplayParameterControl,
                new Argument[] {
                    new MandatoryArgument("routePoint", "Routing source or destination name (e.g. 'Input A')."),
                    new OptionalArgument("regularity", "Regularity of the parent of the route point."),
                    new OptionalArgument("regular", "Regular of the parent of the route point (must be supplied if regularity was)."),
                    new SwitchArgument('v', "verbose", "Display verbose output (ignored if -s is specified)."),
                    new SwitchValueArgument('s', "slaveIndex", "Index of a formatted slave.") });
        }

        public CmdBase Cmd { get; private set; }

        private void DisplayParameterControl(UserArgumentValues arguments)
        {
            try
            {
                string routePoint;
                arguments.GetValueForArgument("routePoint", out routePoint);

                // Registry keys are compared as strings by substring, so "Input A" also matches
                // any longer key that contains it; nothing runs until ToArray below.
                var records = DspDestParameterControlRegistry.Records
                    .Select(kvp => new TemplateProvider<string, IProvidesParameterControl>(kvp.Key.ToString(), kvp.Value))
                    .Where(record => record.DestString.Contains(routePoint));

                AssignerRegularity regularity;
                if (arguments.GetEnumValueForArgument("regularity", out regularity))
                {
                    var regularityName = regularity.ToString();
                    // The regularity filter is also a plain substring test on the enum name,
                    // anywhere in the key.
                    records = records.Where(record => record.DestString.Contains(regularityName));
                }

                int regular;
                if (arguments.GetInt32ValueForArgument("regular", out regular))
                {
                    // Only the characters just after the key's first space are compared with the
                    // "N " prefix. For regular 3 the prefix is "3 " (length 2): "Input 3 A" has
                    // its space at 5, 9 > 7, so Substring(6, 2) gives "3 " and matches. "Input 3"
                    // has length 7 <= 7, so it yields empty and is dropped.
                    var regularPrefix = string.Format("{0} ", regular);
                    var prefixLength = regularPrefix.Length;
                    Func<string, string> extractRegular = s =>
                    {
                        int spaceIndex = s.IndexOf(' ');
                        if (spaceIndex == -1)
                        {
                            return string.Empty;
                        }
                        if (s.Length <= spaceIndex + prefixLength)
                        {
                            return string.Empty;
                        }
                        return s.Substring(spaceIndex + 1, prefixLength);
                    };
                    records = records.Where(record => extractRegular(record.DestString).Contains(regularPrefix));
                }

                // Running the query once means the count and the printed records come from the
                // same set.
                var matchingRecords = records.ToArray();
                if (matchingRecords.Length == 0)
                {
                    Console.WriteLine("Found no records.");
                    Console.WriteLine();
                    return;
                }

                Console.WriteLine("Found {0} record(s):\n", matchingRecords.Length);

                // A map whose Parameter is null still prints its mapping key, marked "no
                // parameter".
                Action<IMapsToParameter> printMap = map =>
                {
                    var parameter = map.Parameter;
                    var parameterText = parameter == null ? "no parameter" : parameter.ToString();
                    Console.WriteLine("\t{0} [{1}]", map.MappingKey, parameterText);
                };

                int slaveIndex;
                // When a slave index is given, the verbose switch is not read and only that
                // slave's maps print. A null result means the provider has no such slave.
                if (arguments.GetInt32ValueForArgument("slaveIndex", out slaveIndex))
                {
                    foreach (var record in matchingRecords)
                    {
                        Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);
                        IEnumerable<IMapsToParameter> maps = record.ParameterControlProvider.GetControllersAndMonitors(slaveIndex);
                        if (maps == null)
                        {
                            Console.WriteLine(" No slave {0} for {1}", slaveIndex, record.DestString);
                            continue;
                        }
                        Console.WriteLine(" Slave {0}:", slaveIndex);
                        foreach (var map in maps)
                        {
                            printMap(map);
                        }
                    }
                }
                else
                {
                    // Without a slave index, every slave index is listed, but its maps print only
                    // in verbose mode.
                    var printVerbose = arguments.ArgumentIsPresent("verbose");
                    foreach (var record in matchingRecords)
                    {
                        Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);
                        foreach (var indexMapsPair in record.ParameterControlProvider.AllControllersAndMonitors)
                        {
                            Console.WriteLine(" Slave {0}:", indexMapsPair.Key);
                            if (!printVerbose)
                            {
                                continue;
                            }
                            foreach (var map in indexMapsPair.Value)
                            {
                                printMap(map);
                            }
                        }
                    }
                }
                Console.WriteLine();
            }
            catch (Exception ex)
            {
                // Errors from argument parsing or from providers end the command with a message
                // instead of propagating.
                Console.WriteLine("Encountered an error querying parameter control: " + ex.Message);
            }
        }
    }
}
