/*
 * Registers a console command, PARAMControl, that lists the parameter controllers and monitors
 * whose destination names match a given route point. The constructor declares the command's
 * arguments and binds ShowParameterControl as its handler. The handler wraps each registry entry
 * as a PluginContext of key string and provider, and narrows these with substring filters taken
 * from the optional arguments. It then prints either one slave's mappings or every slave of each
 * match, with mappings shown only in verbose mode. Any exception is reported as one console line
 * rather than propagated.
 */
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Control.DspAudioParameterControllersLookup;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConsoleIO
{
    internal sealed class MemorySite
    {
        private CmdBase cmd;

        internal MemorySite()
        {
            // The argument names declared here are the exact strings ShowParameterControl reads
            // back, so renaming one on either side breaks that lookup.
            Cmd = new Cmd("PARAMControl", "Display parameter controllers/monitors associated with routing points.", new CmdArgsDelegate(ShowParameterControl), new Argument[] { new MandatoryArgument("routePoint", "Routing source or destination name (e.g. 'Input A').", new object[0]), new OptionalArgument("regularity", "Regularity of the parent of the route point.", new object[0]), new OptionalArgument("regular", "Regular of the parent of the route point (must be supplied if regularity was).", new object[0]), new SwitchArgument('v', "verbose", "Display verbose output (ignored if -s is specified).", new object[0]), new SwitchValueArgument('s', "slaveIndex", "Index of a formatted slave.", new object[0]) });
        }

        public CmdBase Cmd
        {
            get { return cmd; }
            private set { cmd = value; }
        }

        private void ShowParameterControl(UserArgumentValues userArgs)
        {
            try
            {
                string routePoint;
                userArgs.GetValueForArgument("routePoint", out routePoint);
                // Matching is an ordinal, case-sensitive substring test on the registry key's
                // ToString. The query is lazy, so the filters added below all chain onto it and
                // run only when ToArray is called.
                IEnumerable<PluginContext<string, IProvidesParameterControl>> records =
                    DspDestParameterControlRegistry.Records
                        .Select(registryEntry =>
                            new PluginContext<string, IProvidesParameterControl>(registryEntry.Key.ToString(),
                                registryEntry.Value))
                        .Where(item => item.DestString.Contains(routePoint));
                AssignerRegularity mode;
                // The parsed enum value's name must also occur somewhere in the destination
                // string.
                if (userArgs.GetEnumValueForArgument("regularity", out mode))
                {
                    var regularity = mode.ToString();
                    records = records.Where(item => item.DestString.Contains(regularity));
                }
                int num;
                if (userArgs.GetInt32ValueForArgument("regular", out num))
                {
                    // A trailing space is appended so that 1 does not match 12. For regular 3 the
                    // target is "3 ", of length 2.
                    var regular = string.Format("{0} ", num);
                    var regularLength = regular.Length;
                    // Takes the regularLength characters right after the first space. For "Input 3
                    // A" and regular 3, the index is 5 and the length 9 is greater than 7, so
                    // Substring(6, 2) gives "3 " and the name matches. "Input 3" has length 7,
                    // which is not greater than 7, so it yields empty. A name with no space also
                    // yields empty, so such names never match.
                    Func<string, string> getParentRegular = name =>
                    {
                        var index = name.IndexOf(' ');
                        if (index == -1)
                            return string.Empty;
                        return name.Length <= index + regularLength ? string.Empty : name.Substring(index + 1, regularLength);
                    };
                    records = records.Where(item => getParentRegular(item.DestString).Contains(regular));
                }
                // Materialised once so the count and the printing loops do not re-run the query.
                var array = records.ToArray();
                if (array.Length == 0)
                {
                    Console.WriteLine("Found no records.");
                }
                else
                {
                    Console.WriteLine("Found {0} record(s):\n", array.Length);
                    Action<IMapsToParameter> printMapping = mapping =>
                    {
                        var parameter = mapping.Parameter;
                        // The cast to object forces a reference null check, bypassing any
                        // overloaded == on the parameter type.
                        string str = (object) parameter == null ? "no parameter" : parameter.ToString();
                        Console.WriteLine("\t{0} [{1}]", mapping.MappingKey, str);
                    };
                    int slaveIndex;
                    // A given slave index takes precedence, and verbose is then ignored. A null
                    // result from GetControllersAndMonitors is reported as no such slave.
                    if (userArgs.GetInt32ValueForArgument("slaveIndex", out slaveIndex))
                    {
                        foreach (var record in array)
                        {
                            Console.WriteLine("{0}: {1}", record.DestString,
                                record.ParameterControlProvider);
                            var mappings = record.ParameterControlProvider.GetControllersAndMonitors(slaveIndex);
                            if (mappings == null)
                            {
                                Console.WriteLine(" No slave {0} for {1}", slaveIndex,
                                    record.DestString);
                            }
                            else
                            {
                                Console.WriteLine(" Slave {0}:", slaveIndex);
                                foreach (var mapsToParameter in mappings)
                                    printMapping(mapsToParameter);
                            }
                        }
                    }
                    else
                    {
                        var isVerbose = userArgs.ArgumentIsPresent("verbose");
                        foreach (var record in array)
                        {
                            Console.WriteLine("{0}: {1}", record.DestString,
                                record.ParameterControlProvider);
                            foreach (var keyValuePair in record.ParameterControlProvider.AllControllersAndMonitors)
                            {
                                Console.WriteLine(" Slave {0}:", keyValuePair.Key);
                                // Without verbose only the slave keys are listed.
                                if (isVerbose)
                                {
                                    foreach (var mapsToParameter in keyValuePair.Value)
                                    {
                                        printMapping(mapsToParameter);
                                    }
                                }
                            }
                        }
                    }
                }
                Console.WriteLine();
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and the trailing blank line is skipped on
                // this path.
                Console.WriteLine("Encountered an error querying parameter control: " + ex.Message);
            }
        }
    }
}
