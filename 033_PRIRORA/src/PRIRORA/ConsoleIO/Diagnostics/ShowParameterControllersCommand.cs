/*
 * Defines the PARAMControl console command, which lists entries of the DSP dest parameter-control
 * registry and prints their controllers and monitors. The constructor builds the command
 * definition once and binds Execute as its handler. Execute narrows the records to those whose
 * dest text contains the route point, then optionally the regularity name, then optionally the
 * regular index found right after the first space. It prints either one chosen slave per record or
 * every slave, showing parameter detail only in verbose mode. Any exception is reported as a
 * single console line instead of propagating.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleIO.Diagnostics
{
    [Export(typeof(IConsoleIOCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ShowParameterControllersCommand : IConsoleIOCommand
    {
        readonly DspDestParameterControlRegistry registry;
        CmdBase cmd;

        [ImportingConstructor]
        ShowParameterControllersCommand(DspDestParameterControlRegistry registry)
        {
            this.registry = registry;

            // Execute reads these arguments back by name, so renaming one here needs the matching
            // change there.
            this.Cmd = new Cmd("PARAMControl",
                "Display parameter controllers/monitors associated with routing points.",
                Execute,
                new MandatoryArgument("routePoint", "Routing source or destination name (e.g. 'Input A').")
                , new OptionalArgument("regularity", "Regularity of the parent of the route point.")
                , new OptionalArgument("regular", "Regular of the parent of the route point (must be supplied if regularity was).")
                , new SwitchArgument('v', "verbose", "Display verbose output (ignored if -s is specified).")
                , new SwitchValueArgument('s', "slaveIndex", "Index of a formatted slave.")
            );
        }

        public CmdBase Cmd
        {
            get { return this.cmd; }
            private set { this.cmd = value; }
        }

        void Execute(UserArgumentValues args)
        {
            try
            {
                string routePointFilter;
                args.GetValueForArgument("routePoint", out routePointFilter);
                // Each record's dest is turned into a string once and matched by a case-sensitive
                // substring test, so 'Input A' also matches longer names that contain it. The
                // query stays lazy until it is materialized below.
                var allMatchingRecords = this.registry.Records.Select(record => new { DestString = record.Key.ToString(), ParameterControlProvider = record.Value }).Where(format => format.DestString.Contains(routePointFilter));

                AssignerRegularity regularity;
                // This filter only checks that the enum name appears anywhere in the dest text,
                // not at a particular position.
                if (args.GetEnumValueForArgument("regularity", out regularity))
                {
                    var regularityString = regularity.ToString();
                    allMatchingRecords = allMatchingRecords.Where(format => format.DestString.Contains(regularityString));
                }

                int slaveIndexOfRegular;
                if (args.GetInt32ValueForArgument("regular", out slaveIndexOfRegular))
                {
                    // The trailing space makes the index match as a whole number. Regular 1 gives
                    // '1 ', which does not match the '12' taken from a dest whose field starts
                    // with 12.
                    var regularString = string.Format("{0} ", slaveIndexOfRegular);
                    var regularStringLength = regularString.Length;
                    // Returns the characters directly after the first space, as many as the
                    // regular string holds. It returns empty when there is no space or too few
                    // characters follow, and the length check keeps Substring in range. Example:
                    // for 'Input 3 A' with regular 3, the space is at 5, 9 > 5+2, and
                    // Substring(6,2) gives '3 ', which matches.
                    Func<string, string> keyChainParts = s =>
                    {
                        var routePointIndex = s.IndexOf(' ');
                        if (routePointIndex == -1)
                        {
                            return string.Empty;
                        }

                        if (s.Length <= (routePointIndex + regularStringLength))
                        {
                            return string.Empty;
                        }

                        return s.Substring(routePointIndex + 1, regularStringLength);
                    };

                    allMatchingRecords = allMatchingRecords.Where(bookmark => keyChainParts(bookmark.DestString).Contains(regularString));
                }

                // Materializing runs the filter chain once, so the count and the printing loops
                // all work from the same snapshot.
                var arrayOfMatchingRecords = allMatchingRecords.ToArray();
                if (arrayOfMatchingRecords.Length == 0)
                {
                    Console.WriteLine("Found no records.");
                    Console.WriteLine();
                    return;
                }

                Console.WriteLine("Found {0} record(s):\n", arrayOfMatchingRecords.Length);

                // Prints one tab-indented line per controller or monitor: its mapping key, then
                // its parameter, or 'no parameter' when it has none.
                Action<IMapsToParameter> concatToGroupedResult = 
                    parameterControl => Console.WriteLine("\t{0} [{1}]", parameterControl.MappingKey, parameterControl.Parameter == null ? "no parameter" : parameterControl.Parameter.ToString());

                int slaveIndex;
                // A given slave index takes precedence over verbose. Only that slave is printed
                // for each record, and its controllers are always listed.
                if (args.GetInt32ValueForArgument("slaveIndex", out slaveIndex))
                {
                    foreach (var record in arrayOfMatchingRecords)
                    {
                        Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);

                        var parameters = record.ParameterControlProvider.GetControllersAndMonitors(slaveIndex);
                        // A null result is reported as a missing slave, and the record is skipped.
                        if (null == parameters)
                        {
                            Console.WriteLine(" No slave {0} for {1}", slaveIndex, record.DestString);
                            continue;
                        }

                        Console.WriteLine(" Slave {0}:", slaveIndex);
                        foreach (var parameterControl in parameters)
                        {
                            concatToGroupedResult(parameterControl);
                        }
                    }
                    Console.WriteLine();
                    return;
                }

                var verbose = args.ArgumentIsPresent("verbose");
                foreach (var record in arrayOfMatchingRecords)
                {
                    Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);

                    // Without -s, every slave of the provider is listed by key, and its
                    // controllers appear only when verbose is set.
                    foreach (var slavePair in record.ParameterControlProvider.AllControllersAndMonitors)
                    {
                        Console.WriteLine(" Slave {0}:", slavePair.Key);

                        if (verbose)
                        {
                            foreach (var parameterControl in slavePair.Value)
                            {
                                concatToGroupedResult(parameterControl);
                            }
                        }
                    }
                }

                Console.WriteLine();
            }
            catch (Exception format)
            {
                // Errors from argument parsing or from providers end up here, so a failed query
                // prints only this message.
                Console.WriteLine("Encountered an error querying parameter control: " + format.Message);
            }
        }
    }
}
