/*
 * Defines the PARAMControl console command, which lists the parameter controllers and monitors
 * registered for routing points. The constructor builds a Cmd with its arguments and binds it to
 * Execute. Execute turns every record in the DSP destination parameter-control registry into a key
 * string and its provider. It filters them by route point text, then by regularity name and
 * regular number if given. It then prints either one slave's mappers or every slave, with the
 * mappers shown only in verbose mode.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;

namespace ConsoleIO
{
    internal sealed class ParameterControlCmd
    {
        #region Constructors

        internal ParameterControlCmd()
        {
            // Arguments are declared in order: the mandatory route point, two optional positional
            // filters, a verbose switch and a switch that takes the slave index as its value.
            Cmd = new Cmd("PARAMControl",
                "Display parameter controllers/monitors associated with routing points.",
                Execute,

                new MandatoryArgument
                    (
                        "routePoint",
                        "Routing source or destination name (e.g. 'Input A')."
                    ),

                new OptionalArgument
                    (
                        "regularity",
                        "Regularity of the parent of the route point."
                    ),

                new OptionalArgument
                    (
                        "regular",
                        "Regular of the parent of the route point (must be supplied if regularity was)."
                    ),

                new SwitchArgument
                    (
                        'v',
                        "verbose",
                        "Display verbose output (ignored if -s is specified)."
                    ),

                new SwitchValueArgument
                    (
                        's',
                        "slaveIndex",
                        "Index of a formatted slave."
                    )
            );
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The CmdBase of this class.
        /// </summary>
        public CmdBase Cmd { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// All failures are caught and written to the console, so a bad argument or registry error
        /// ends only this command.
        /// </summary>
        private void Execute(UserArgumentValues arguments)
        {
            try
            {
                string routePoint;
                arguments.GetValueForArgument("routePoint", out routePoint);

                // Each record's key is reduced to its ToString text, and every filter below
                // matches against that text.
                var destInfoStrings =
                    from r in DspAudioParameterControllersLookup.DspDestParameterControlRegistry.Records
                    select new { DestString = r.Key.ToString(), ParameterControlProvider = r.Value };

                // The match is a case-sensitive substring test, so "Input A" also matches any
                // longer key that contains it.
                var query =
                    destInfoStrings
                        .Where(d => d.DestString.Contains(routePoint));

                AssignerRegularity regularity;
                if (arguments.GetEnumValueForArgument("regularity", out regularity))
                {
                    var resolvedRegularity = regularity.ToString();

                    // The regularity filter uses the enum member's name, so it too is a substring
                    // test on the key.
                    query = query.Where(d => d.DestString.Contains(resolvedRegularity));
                }

                int regular;
                if (arguments.GetInt32ValueForArgument("regular", out regular))
                {
                    // With a trailing space the prefix stops a regular of 1 from matching 12,
                    // because "1 " differs from "12".
                    var regularPrefix = $"{regular} ";
                    var length = regularPrefix.Length;

                    // Takes the text after the first space, exactly as long as the prefix; for "X
                    // 3 Foo" and regular 3 it returns "3 ", so the test below is effectively
                    // equality.
                    Func<string, string> getDestStringWithoutSlot =
                        destString =>
                        {
                            var spaceIndex = destString.IndexOf(' ');

                            if (spaceIndex == -1)
                            {
                                return string.Empty;
                            }

                            // Returns empty when too few characters follow the space, which keeps
                            // Substring in range and fails the match.
                            if (destString.Length <= spaceIndex + length)
                            {
                                return string.Empty;
                            }

                            return destString.Substring(spaceIndex + 1, length);
                        };

                    query =
                        query
                            .Where(d => getDestStringWithoutSlot(d.DestString).Contains(regularPrefix));
                }

                // The query is deferred, so ToArray runs every filter once and the count and both
                // output loops reuse the same results.
                var results = query.ToArray();

                if (results.Length == 0)
                {
                    Console.WriteLine("Found no records.");
                    Console.WriteLine();
                    return;
                }

                Console.WriteLine($"Found {results.Length} record(s):\n");

                var writeMapper =
                    new Action<IMapsToParameter>
                        (
                            m =>
                            {
                                var parameter = m.Parameter;
                                // A mapper with no parameter is still listed, marked "no
                                // parameter".
                                var parameterString = (parameter == null) ? "no parameter" : parameter.ToString();

                                Console.WriteLine($"\t{m.MappingKey} [{parameterString}]");
                            }
                        );

                int slaveIndex;
                // When a slave index is given, only that slave is queried for each record and the
                // verbose switch plays no part.
                if (arguments.GetInt32ValueForArgument("slaveIndex", out slaveIndex))
                {
                    foreach (var record in results)
                    {
                        Console.WriteLine($"{record.DestString}: {record.ParameterControlProvider}");

                        // A null result means the provider has no slave at that index; it is
                        // reported and the next record is processed.
                        var mappers = record.ParameterControlProvider.GetControllersAndMonitors(slaveIndex);

                        if (mappers == null)
                        {
                            Console.WriteLine($" No slave {slaveIndex} for {record.DestString}");
                        }
                        else
                        {
                            Console.WriteLine($" Slave {slaveIndex}:");

                            foreach (var mapper in mappers)
                            {
                                writeMapper(mapper);
                            }
                        }
                    }
                }
                else
                {
                    bool verbose = arguments.ArgumentIsPresent("verbose");

                    foreach (var record in results)
                    {
                        Console.WriteLine($"{record.DestString}: {record.ParameterControlProvider}");

                        // Each entry pairs a slave key with its mappers; without verbose only the
                        // slave headings are printed.
                        foreach (var mapperCollection in record.ParameterControlProvider.AllControllersAndMonitors)
                        {
                            Console.WriteLine($" Slave {mapperCollection.Key}:");

                            if (verbose)
                            {
                                foreach (var mapper in mapperCollection.Value)
                                {
                                    writeMapper(mapper);
                                }
                            }
                        }
                    }
                }

                Console.WriteLine();
            }
            catch (Exception e)
            {
                Console.WriteLine($"Encountered an error querying parameter control: {e.Message}");
            }
        }

        #endregion Methods
    }
}
