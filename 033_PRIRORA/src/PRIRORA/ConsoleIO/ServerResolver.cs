/*
 * Defines the PARAMControl console command. Its handler turns each registry record into a name and
 * provider pair and keeps those whose name contains the route point text and, when given, the
 * regularity name and the regular number. It then prints either one chosen slave's mappings per
 * record, or every slave key with mappings only in verbose mode. The nested classes hold each
 * filter's argument and supply its predicate.
 */
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Control.DspAudioParameterControllersLookup;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using System;
using System.Linq;

namespace PRIRORA.ConsoleIO
{
    internal sealed class ServerResolver
    {
        private CmdBase captionID;

        internal ServerResolver()
        {
            Cmd = new Cmd(
            "PARAMControl",
            "Display parameter controllers/monitors associated with routing points.",
            ReplaceDomain,
                new MandatoryArgument(
                    "routePoint",
                    "Routing source or destination name (e.g. 'Input A')."
                ),
                new OptionalArgument(
                    "regularity",
                    "Regularity of the parent of the route point."
                ),
                new OptionalArgument(
                    "regular",
                    "Regular of the parent of the route point (must be supplied if regularity was)."
                ),
                new SwitchArgument(
                    'v',
                    "verbose",
                    "Display verbose output (ignored if -s is specified)."
                ),
                new SwitchValueArgument(
                    's',
                    "slaveIndex",
                    "Index of a formatted slave."
                )
            );
        }

        public CmdBase Cmd { get { return captionID; } private set { captionID = value; } }

        private void ReplaceDomain(UserArgumentValues captionID)
        {
            try
            {
                AspectContext save = new AspectContext();
                // The route point text is kept in a small object whose method serves as the name
                // filter; if the text is null, String.Contains throws and the catch below reports
                // it.
                captionID.GetValueForArgument("routePoint", out save.captionID);

                // The query is lazy: the later filters are appended to it, and nothing runs until
                // ToArray.
                var parts = DspDestParameterControlRegistry.Records
                    .Select(record => new FormDesigner<String, IProvidesParameterControl>(record.Key.ToString(), record.Value))
                    .Where(save.ReplaceDomain);

                AssignerRegularity regularity;
                if (captionID.GetEnumValueForArgument("regularity", out regularity))
                {
                    OptionsSet rule = new OptionsSet();
                    rule.captionID = regularity.ToString();
                    parts = parts.Where(rule.ReplaceDomain);
                }

                Int32 regular;
                if (captionID.GetInt32ValueForArgument("regular", out regular))
                {
                    ActionConverter tester = new ActionConverter();
                    // For regular 3 the token is "3 " with length 2, and SortStore returns the two
                    // characters after the first space. So "Input 3 A" yields "3 " and matches,
                    // while "Input 3" is too short and yields an empty string, which never
                    // contains the token.
                    tester.rootLog = String.Format("{0} ", regular);
                    tester.captionID = tester.rootLog.Length;
                    tester.firstAddress = tester.SortStore;
                    parts = parts.Where(tester.DisconnectEditor);
                }

                // Materialising once lets the count be printed and the records be walked without
                // running the filters again.
                var cache = parts.ToArray();

                if (cache.Length == 0)
                {
                    Console.WriteLine("Found no records.");
                    Console.WriteLine();

                    return;
                }

                Console.WriteLine("Found {0} record(s):\n", cache.Length);

                Action<IMapsToParameter> layout = WriteMapping;

                Int32 editor;
                // With a slave index, only that slave is shown for each record, and the verbose
                // switch has no effect because this branch returns.
                if (captionID.GetInt32ValueForArgument("slaveIndex", out editor))
                {
                    foreach (var pair in cache)
                    {
                        Console.WriteLine("{0}: {1}", pair.DestString, pair.ParameterControlProvider);
                        var verticalEdge = pair.ParameterControlProvider.GetControllersAndMonitors(editor);
                        // A null result means the provider has no slave with that index, so the
                        // record is reported and the loop moves on.
                        if (verticalEdge == null)
                        {
                            Console.WriteLine(" No slave {0} for {1}", editor, pair.DestString);

                            continue;
                        }

                        Console.WriteLine(" Slave {0}:", editor);

                        foreach (var parameterMap in verticalEdge)
                        {
                            layout(parameterMap);
                        }
                    }

                    Console.WriteLine();

                    return;
                }

                // Without a slave index, every slave key is listed for each record, and its
                // mappings are printed only when -v is present.
                Boolean preferences = captionID.ArgumentIsPresent("verbose");
                foreach (var pair in cache)
                {
                    Console.WriteLine("{0}: {1}", pair.DestString, pair.ParameterControlProvider);
                    foreach (var second in pair.ParameterControlProvider.AllControllersAndMonitors)
                    {
                        Console.WriteLine(" Slave {0}:", second.Key);
                        if (!preferences)
                        {
                            continue;
                        }

                        foreach (var map in second.Value)
                        {
                            layout(map);
                        }
                    }
                }

                Console.WriteLine();
            }
            catch (Exception error)
            {
                // Any failure, whether from reading arguments, from the registry or from a
                // provider, is printed instead of leaving the handler.
                Console.WriteLine("Encountered an error querying parameter control: " + error.Message);
            }
        }

        private static void WriteMapping(IMapsToParameter captionID)
        {
            var parameter = captionID.Parameter;
            // ReferenceEquals tests for null without going through any overloaded equality
            // operator on the parameter type.
            String description = ReferenceEquals(parameter, null) ? "no parameter" : parameter.ToString();
            Console.WriteLine("\t{0} [{1}]", captionID.MappingKey, description);
        }

        /// <summary>
        /// Holds the route point text, which the record name must contain; String.Contains is
        /// case-sensitive.
        /// </summary>
        private sealed class AspectContext
        {
            public String captionID;

            internal bool ReplaceDomain(FormDesigner<String, IProvidesParameterControl> captionID)
            {
                return captionID.DestString.Contains(this.captionID);
            }
        }

        private sealed class OptionsSet
        {
            public String captionID;

            internal bool ReplaceDomain(FormDesigner<String, IProvidesParameterControl> captionID)
            {
                return captionID.DestString.Contains(this.captionID);
            }
        }

        /// <summary>
        /// Holds the regular filter: rootLog is the number followed by a space, captionID is its
        /// length, and firstAddress is the function that cuts the compared slice out of a record
        /// name.
        /// </summary>
        private sealed class ActionConverter
        {
            public Int32 captionID;
            public String rootLog;
            public Func<String, String> firstAddress;

            /// <summary>
            /// Returns the captionID characters that follow the first space, or an empty string
            /// when there is no space or too few characters remain.
            /// </summary>
            internal String SortStore(String captionID)
            {
                var part = captionID.IndexOf(' ');
                if (part == -1)
                {
                    return String.Empty;
                }

                // Substring needs Length >= part + 1 + captionID, which is exactly the negation of
                // this test, so it cannot throw here.
                if (captionID.Length <= part + this.captionID)
                {
                    return String.Empty;
                }

                return captionID.Substring(part + 1, this.captionID);
            }

            internal bool DisconnectEditor(FormDesigner<String, IProvidesParameterControl> captionID)
            {
                return firstAddress(captionID.DestString).Contains(this.rootLog);
            }
        }
    }
}
