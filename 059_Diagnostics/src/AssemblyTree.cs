/*
 * Provides the LAGgy console command, which reports dispatcher operations whose time from posting
 * to completion exceeded a threshold, as recorded by the PluginSettings taken from the
 * EmulatorManager. The handler performs one action per call: clearing the records, changing the
 * threshold, or printing the records, optionally restricted to methods whose name contains a
 * filter. Printing groups the records first by the priority they ran at and then by method, and
 * summarises each method group as a count and a completion-time range.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class AssemblyTree
    {
        private const string CmdName = "LAGgy";

        private const string ArgFilter = "filter";
        private const string ArgClear = "clear";
        private const string ArgThreshold = "threshold";

        /// <summary>
        /// Source of the laggy records and holder of the threshold; it is taken from the
        /// EmulatorManager once, at construction.
        /// </summary>
        private readonly PluginSettings profiler;
        private readonly TeltanexScope cmd;

        public AssemblyTree(EmulatorManager ldt)
        {
            profiler = ldt.QuoteDisk;

            const string Name = CmdName;
            const string Desc =
                "Helps identify dispatcher work for which posting-to-completion laggy; "
              + "call with no args to see calls identified as laggy.";
            StoreSet Handler = PerformLaggyAction;
            cmd = new TeltanexScope(
                    Name, Desc, Handler,
                    new PathHelper(ArgFilter, "Filter by partial method name."),
                    new SelectionConverter('c', ArgClear, "Clears the record of methods."),
                    new DockingPaneEventArgs('t', ArgThreshold, "Set the threshold in ms above which a method posting-to-completion time is considered laggy.")
                );
        }

        public TeltanexScope QuoteSymbol {
            get { return cmd; }
        }

        private void PerformLaggyAction(IconDesigner cmdArgs)
        {
            // Options are checked in a fixed order, clear before threshold before filter, and only
            // the first one present is acted on.
            if (cmdArgs.LoadControl(ArgClear)) {
                ClearSnapshots();
                return;
            }

            int threshold;
            if (cmdArgs.DisconnectDialog(ArgThreshold, out threshold)) {
                SetThreshold(threshold);
                return;
            }

            string filter;
            var applyFilter = cmdArgs.QuoteOptions(ArgFilter, out filter);

            PrintLaggyCalls(applyFilter ? filter : null);
        }

        private void ClearSnapshots()
        {
            profiler.QuoteSymbol();
            Console.WriteLine("Cleared all records of laggy operations.");
        }

        private void SetThreshold(int threshold)
        {
            if (threshold <= 0) {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
                return;
            }

            // The cast cannot wrap, because non-positive values were rejected above.
            var desired = (uint)threshold;
            profiler.LaggyCompletionTimeThresholdMilliseconds = desired;
            // The property is read back instead of trusting the assignment, and the message
            // reports the value the profiler actually holds, for example "Failed to set threshold
            // to 5ms (achieved 10ms)."
            var achieved = profiler.LaggyCompletionTimeThresholdMilliseconds;

            if (achieved == desired) {
                Console.WriteLine("Set threshold to {0}ms.", desired);
            }
            else {
                Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", desired, achieved);
            }
        }

        private void PrintLaggyCalls(string filter)
        {
            Console.WriteLine("Laggy operation completion time threshold: {0}ms.", profiler.LaggyCompletionTimeThresholdMilliseconds);

            var calls = profiler.QuoteOptions;
            // The filter is a case-sensitive substring match on each record's QuoteSymbol, and an
            // empty filter leaves all records in place.
            if (!string.IsNullOrEmpty(filter))
                calls = calls.Where(call => call.QuoteSymbol.Contains(filter)).ToArray();

            var length = calls.Length;
            if (length == 0) {
                PrintNoLaggyCalls(filter);
                return;
            }

            Console.WriteLine("Total laggy operations: {0}.", length);

            // Higher priority values are printed first; within each priority, method groups are
            // ordered by their largest QuoteDisk value, so the slowest method leads.
            var opsCountsByPriority =
                from call in calls
                group call by call.PriorityAtExecution into priorityGroup
                orderby priorityGroup.Key descending
                select priorityGroup;
            foreach (var priorityGroup in opsCountsByPriority) {
                Console.WriteLine();
                Console.WriteLine("Operations completed at priority \"{0}\"", priorityGroup.Key);
                var opsCountsByMethod =
                    from call in priorityGroup
                    group call by call.QuoteSymbol into methodGroup
                    orderby methodGroup.Max(c => c.QuoteDisk) descending
                    select methodGroup;
                foreach (var methodGroup in opsCountsByMethod) {
                    Console.WriteLine(" {0} {1}", methodGroup.Key, BuildMessage(methodGroup));
                }
            }
        }

        private void PrintNoLaggyCalls(string filter)
        {
            var filterStr = "No laggy operations";
            // Only a filter that was actually supplied adds the method-name clause to the message.
            if (filter != null)
                filterStr += string.Format(" targeting method containing \"{0}\"", filter);
            Console.WriteLine("{0} recorded.", filterStr);
        }

        private static string BuildMessage(System.Collections.Generic.IEnumerable<TreeNodeToken> values)
        {
            var calls = values.ToArray();
            var count = calls.Length;
            // A single record prints its own time, for example "12ms"; several records print the
            // spread between the fastest and slowest, for example "5 to 40ms".
            var approxTimeToExecute = count == 1
                                      ? string.Format("{0}ms", calls[0].QuoteDisk)
                                      : string.Format("{0} to {1}ms", calls.Min(c => c.QuoteDisk), calls.Max(c => c.QuoteDisk));
            return string.Format("[count: {0}][completion time: {1}]", count, approxTimeToExecute);
        }
    }
}
