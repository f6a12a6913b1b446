/*
 * Defines the console command "PARAMControl", whose handler filters the DSP destination
 * parameter-control registry and prints the matches. Each registry entry becomes an
 * AssistantCollection pairing the key text with its provider. The entries are then narrowed by
 * substring tests for the route point, the optional regularity name and the optional regular
 * number, and each test lives on a small helper object that holds its filter value. Output lists
 * either one slave per match or every slave group, with members shown only in verbose mode.
 */
using System;
using System.Linq;

using ConsoleIO;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleIO
{
    sealed class ActivitySerializer
    {
        CmdBase cmd;
        /// <summary>
        /// The argument names given here are the exact keys the handler reads back, so renaming one
        /// means changing both places.
        /// </summary>
        internal ActivitySerializer()
        {
            this.Cmd = new Cmd(
                    "PARAMControl", // name
                    "Display parameter controllers/monitors associated with routing points.", // description
                    this.ClearServer,
                    new MandatoryArgument("routePoint", "Routing source or destination name (e.g. 'Input A')."), 
                    new OptionalArgument("regularity", "Regularity of the parent of the route point."), 
                    new OptionalArgument("regular", "Regular of the parent of the route point (must be supplied if regularity was)."), 
                    new SwitchArgument('v', "verbose", "Display verbose output (ignored if -s is specified)."), 
                    new SwitchValueArgument('s', "slaveIndex", "Index of a formatted slave.")
                    );
        }

        public CmdBase Cmd 
        { 
            get 
            { 
                return this.cmd; 
            } 
            private set 
            { 
                this.cmd = value; 
            } 
        }

        /// <summary>
        /// Any exception raised while building, filtering or printing is caught and reported as a
        /// single line, so a failed query does not escape the command.
        /// </summary>
        void ClearServer(UserArgumentValues args)
        {
            try
            {
                ComponentToken componentToken = new ComponentToken();
                args.GetValueForArgument("routePoint", out componentToken.curView);
                // Each entry is kept only if its key text contains the route point, using
                // string.Contains, which is ordinal and case-sensitive.
                var records = from record in DspAudioParameterControllersLookup.DspDestParameterControlRegistry.Records
                                .Select(pair => new AssistantCollection<string, IProvidesParameterControl>(pair.Key.ToString(), pair.Value))
                                .Where(componentToken.ClearServer)
								select record;

                AssignerRegularity regularity;
                // A filter is added only for an argument that was supplied, and the regularity
                // enum's name must appear somewhere in the key text.
                if (args.GetEnumValueForArgument("regularity", out regularity))
                {
                    SymbolSet symbolSet = new SymbolSet();
                    symbolSet.query = regularity.ToString();
                    records = records.Where(symbolSet.ClearServer);
                }

                int regular;
                if (args.GetInt32ValueForArgument("regular", out regular))
                {
                    StoreProvider storeProvider = new StoreProvider();
                    // The trailing space makes the number match as a whole token; for example
                    // regular 3 gives "3 " with header 2, and the key "Input 3 A" passes because
                    // the two characters after its first space are "3 ".
                    storeProvider.propStoreLength = string.Format("{0} ", regular);
                    storeProvider.header = storeProvider.propStoreLength.Length;
                    storeProvider.curX = storeProvider.PublishGroup;
                    records = records.Where(storeProvider.AddSelection);
                }

                // The query is deferred, so all filters run here once, and the array then serves
                // both the count and the printing.
                var matches = records.ToArray();
                if (matches.Length == 0)
                {
                    Console.WriteLine("Found no records.");
                }
                else
                {
                    Console.WriteLine("Found {0} record(s):\n", matches.Length);

                    // Prints one controller or monitor as its mapping key followed by its
                    // parameter in brackets, or "no parameter" when none is mapped.
                    var displayMonitor = new Action<IMapsToParameter>(m =>
                        {
                            Parameter param = m.Parameter;
                            string paramString = param == null ? "no parameter" : param.ToString();
                            Console.WriteLine("\t{0} [{1}]", m.MappingKey, paramString);
                        });

                    int slaveIndex;
                    // When a slave index is given, only that slave is shown for each match and the
                    // verbose switch is not read.
                    if (args.GetInt32ValueForArgument("slaveIndex", out slaveIndex))
                    {
                        foreach (var match in matches)
                        {
                            Console.WriteLine("{0}: {1}", match.DestString, match.ParameterControlProvider);
                            var controllersAndMonitors = match.ParameterControlProvider.GetControllersAndMonitors(slaveIndex);
                            // A null result is reported as a missing slave for that match, and the
                            // loop continues with the next match.
                            if (controllersAndMonitors == null)
                            {
                                Console.WriteLine(" No slave {0} for {1}", slaveIndex, match.DestString);
                            }
                            else
                            {
                                Console.WriteLine(" Slave {0}:", slaveIndex);
                                foreach (var controllerOrMeter in controllersAndMonitors)
                                {
                                    displayMonitor(controllerOrMeter);
                                }
                            }
                        }
                    }
                    else
                    {
                        bool verboseOutput = args.ArgumentIsPresent("verbose");
                        foreach (var match in matches)
                        {
                            Console.WriteLine("{0}: {1}", match.DestString, match.ParameterControlProvider);
                            // Without a slave index, every slave group is listed by its key, and
                            // the group's members are printed only in verbose mode.
                            foreach (var controllerGroup in match.ParameterControlProvider.AllControllersAndMonitors)
                            {
                                Console.WriteLine(" Slave {0}:", controllerGroup.Key);
                                if (verboseOutput == true)
                                {
                                    foreach (var controllerOrMeter in controllerGroup.Value)
                                    {
                                        displayMonitor(controllerOrMeter);
                                    }
                                }
                            }
                        }
                    }
                }

                Console.WriteLine();
            }
            catch (Exception e)
            {
                // Only the exception message is shown, and the trailing blank line is not written
                // in this case.
                Console.WriteLine("Encountered an error querying parameter control: " + e.Message);
            }
        }

        sealed class ComponentToken
        {
            public string curView;
            public ComponentToken()
            {
            }
            internal bool ClearServer(AssistantCollection<string, IProvidesParameterControl> record)
            {
                return record.DestString.Contains(this.curView);
            }
        }

        sealed class SymbolSet
        {
            public string query;
            public SymbolSet()
            {
            }
            internal bool ClearServer(AssistantCollection<string, IProvidesParameterControl> record)
            {
                return record.DestString.Contains(this.query);
            }
        }

        /// <summary>
        /// Holds the state for the regular-number filter: the token text, its length, and the
        /// extractor delegate, which the handler points at PublishGroup.
        /// </summary>
        sealed class StoreProvider
        {
            public int header;
            public Func<string, string> curX;
            public string propStoreLength;
            public StoreProvider()
            {
            }
            /// <summary>
            /// Returns the header characters that follow the first space, or empty when there is no
            /// space or too few characters remain; for example "Input 3" with header 2 has length
            /// 7, which is not above 5+2, so it gives empty.
            /// </summary>
            internal string PublishGroup(string str)
            {
                int index = str.IndexOf(' ');
                if (index == -1)
                {
                    return string.Empty;
                }

                if (str.Length <= (index + this.header))
                {
                    return string.Empty;
                }

                return str.Substring(index + 1, this.header);
            }
            /// <summary>
            /// An empty extraction never contains the non-empty token, so such records are dropped.
            /// </summary>
            internal bool AddSelection(AssistantCollection<string, IProvidesParameterControl> record)
            {
                return this.curX(record.DestString).Contains(propStoreLength);
            }
        }
    }
}
