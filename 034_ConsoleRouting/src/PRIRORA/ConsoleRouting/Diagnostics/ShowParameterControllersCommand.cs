/*
 * Provides the PARAMControl console command, which lists records from the shared
 * DspDestParameterControlRegistry whose key text contains the route point. The list can be
 * narrowed further by regularity and by regular number. For each matching record it prints
 * controllers and monitors, either for one slave index or for every slave. All filtering is
 * substring matching on each key's string form, built lazily with LINQ and evaluated once.
 * Exceptions are caught and printed as a single line.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleRouting.Diagnostics
{
    /// <summary>
    /// Command to display controller parameters linked to route points.
    /// </summary>
    public sealed class ShowParameterControllersCommand
    {
        public TreeNodeSerializer Cmd { get; private set; }

        public ShowParameterControllersCommand()
        {
            string desc = "Display parameter controllers/monitors associated with routing points.";

            Cmd = new TreeNodeSerializer("PARAMControl", desc, PrintStub, new TextFileManager("routePoint", "Routing source or destination name (e.g. 'Input A')."),
                new XmlFileStream("regularity", "Regularity of the parent of the route point."),
                new XmlFileStream("regular", "Regular of the parent of the route point (must be supplied if regularity was)."),
                new ProjectTable('v', "verbose", "Display verbose output (ignored if -s is specified)."),
                new PartitionScope('s', "slaveIndex", "Index of a formatted slave."));
        }

        private void PrintStub(DriveInfo args)
        {
            try
            {
                string routePoint;
                args.UncheckMethod("routePoint", out routePoint);

                // Matching is by substring, so "Input A" also matches keys containing "Input AB".
                // Instance is null until the composition container constructs the registry, and
                // the resulting exception is reported by the catch below.
                var ioAssignments = DspDestParameterControlRegistry.Instance.Records.Select(
                    kvp => new {DestString = kvp.Key.ToString(), ParameterControlProvider = kvp.Value}).Where(a => a.DestString.Contains(routePoint));

                AssignerRegularity regularity;
                if (args.GenerateDockingPane<AssignerRegularity>("regularity", out regularity))
                {
                    var regDesc = regularity.ToString();
                    ioAssignments = ioAssignments.Where(x => x.DestString.Contains(regDesc));
                }

                int regNum;
                if (args.ExitActivator("regular", out regNum))
                {
                    // The number gets a trailing space so that 2 does not match 12. Example:
                    // regNum 2 gives "2 " (length 2). For the key "X 2 foo", the first space is at
                    // index 1, so Substring(2, 2) is "2 " and the key matches.
                    var regAssignment = string.Format("{0} ", regNum);
                    var regLength = regAssignment.Length;
                    var extractRegNum = (Func<string, string>)(x =>
                        {
                            var next = x.IndexOf(' ');
                            if (next == -1) return string.Empty;
                            // This guard ensures Substring has regLength characters after the
                            // first space. Keys that have no space, or are too short, give an
                            // empty string and are dropped.
                            if (x.Length <= next + regLength) return string.Empty;
                            return x.Substring(next + 1, regLength);
                        });
                    ioAssignments = ioAssignments.Where(x => extractRegNum(x.DestString).Contains(regAssignment));
                }

                // Materializing once means the count and the printed records come from the same
                // evaluation.
                var results = ioAssignments.ToArray();

                if (results.Length == 0)
                {
                    Console.WriteLine("Found no records.");
                }
                else
                {
                    Console.WriteLine("Found {0} record(s):\n", results.Length);

                    Action<IMapsToParameter> wrtParam = p =>
                        {
                            // A null Parameter prints as "no parameter" instead of throwing.
                            var desc = p.Parameter == null ? "no parameter" : p.Parameter.ToString();
                            Console.WriteLine("\t{0} [{1}]", p.Name, desc);
                        };

                    int index;
                    // With a slave index, only that slave is printed, always with its parameters.
                    // A null map is reported as a missing slave.
                    if (args.ExitActivator("slaveIndex", out index))
                        foreach (var record in results)
                        {
                            Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);
                            var maps = record.ParameterControlProvider.GetControllersAndMonitors(index);
                            if (maps == null) Console.WriteLine(" No slave {0} for {1}", index, record.DestString);
                            else
                            {
                                Console.WriteLine(" Slave {0}:", index);
                                foreach (var p in maps)
                                    wrtParam(p);
                            }
                        }
                    else
                    {
                        // Without a slave index, every slave key is listed, and its parameters are
                        // printed only with -v.
                        var showverbose = args.QuoteReference("verbose");
                        foreach (var record in results)
                        {
                            Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);
                            foreach (var kvp in record.ParameterControlProvider.AllControllersAndMonitors)
                            {
                                Console.WriteLine(" Slave {0}:", kvp.Key);
                                if (showverbose) foreach (var p in kvp.Value) wrtParam(p);
                            }
                        }
                    }
                }
                Console.WriteLine();
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error querying parameter control: " + e.Message);
            }

        }
    }
}
