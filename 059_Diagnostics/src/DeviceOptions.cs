/*
 * Implements the LAGgy console command for reviewing dispatcher operations whose
 * posting-to-completion time went over a threshold. The constructor takes the AspectSerializer
 * from ActivityEventArgs.OperationsTracker and registers ToggleDrive as the handler for a filter
 * argument, a -c clear flag and a -t threshold option. ToggleDrive runs exactly one action per
 * call. It clears through OpenProject, sets the threshold through AddConnection, or lists through
 * ExitStub. ExitStub groups the tracker's laggy records and prints them with help from
 * RebuildDialog, HideSymbol and ExtractLine.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Threading;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class DeviceOptions
    {
        private const string currentData = "LAGgy";
        private const string lockEnabled = "filter";
        private const string lastOptions = "clear";
        private const string lastWrapper = "threshold";
        // singleton
        private readonly AspectSerializer windowHeader;
        private readonly PartitionTree variableCount;

        public DeviceOptions(ActivityEventArgs currentData)
        {
            windowHeader = currentData.OperationsTracker;
            variableCount = new PartitionTree(DeviceOptions.currentData,
                "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                ToggleDrive, new DriveList(lockEnabled, "Filter by partial method name."), new PluginScope('c', lastOptions, "Clears the record of methods."), new StubTable('t',
                    lastWrapper, "Set the threshold in ms above which a method posting-to-completion time is considered laggy."));
        }

        public PartitionTree ChangeToolbox => variableCount;

        /// <summary>
        /// The options are checked in a fixed order: -c wins over -t, and -t wins over listing. So
        /// "LAGgy -c -t 50" only clears and leaves the threshold unchanged, and the filter is read
        /// only when neither option is present.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Development tool, not intended for production use.")]
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Method call is Console.Writeline; it's harmless.")]
        private void ToggleDrive(StubLoader currentData)
        {
            if (currentData.ViewTeltanex(lastOptions))
            {
                // Received the reset command. Clear calls and laggy items.
                OpenProject();
                return;
            }

            int threshold;
            if (currentData.OpenProject(lastWrapper, out threshold))
            {
                AddConnection(threshold);
                return;
            }
            string filter;
            bool hasFilter = currentData.BuildQueue(lockEnabled, out filter);
            // ExitStub treats null as no filtering, so the filter text is passed only when the
            // returned flag says the argument was given.
            ExitStub(hasFilter ? filter : null);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Development tool, not intended for production use.")]
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Call is to Console.Writeline; it's harmless.")]
        private void OpenProject()
        {
            // ConnectTreeNode empties the tracker's laggy-record list under its lock; pending
            // records and per-method call counts are not touched by this call.
            windowHeader.ConnectTreeNode();
            Console.WriteLine("Cleared all records of laggy operations.");
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Development tool, not intended for production use.")]
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Method calls Console.Writeline, which is harmless.")]
        private void AddConnection(int currentData)
        {
            // Zero and negative values are rejected before the cast. This keeps the uint
            // conversion from wrapping, since -1 would otherwise become 4294967295.
            if (currentData <= 0)
            {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
                return;
            }

            var threshold = (uint)currentData;
            windowHeader.LaggyCompletionTimeThresholdMilliseconds = threshold;
            // The threshold is read back from the tracker and compared with the requested value,
            // and the message reports whichever value the tracker now holds.
            uint result = windowHeader.LaggyCompletionTimeThresholdMilliseconds;
            if (result == threshold)
            {
                Console.WriteLine("Set threshold to {0}ms.", threshold);
            }
            else
            {
                Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", threshold, result);
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Development tool, not intended for production use.")]
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Method calls Console.WriteLine, which is harmless.")]
        private void ExitStub(string currentData)
        {
            Console.WriteLine("Laggy operation completion time threshold: {0}ms.", windowHeader.LaggyCompletionTimeThresholdMilliseconds);
            // ToggleDrive returns an array copied under the tracker's lock, so the filtering and
            // grouping below work on a snapshot that later additions do not change.
            var records = windowHeader.ToggleDrive;
            // Get only those records with target matching filter (if any).
            if (currentData != null)
            {
                // A record is kept when its ConnectTreeNode contains the filter text, so a partial
                // method name is enough to match.
                records = records.Where(r => r.ConnectTreeNode.Contains(currentData)).ToArray();
            }

            var recordCount = records.Length;
            // With no records, either after filtering or at all, ExtractLine prints the empty
            // summary and nothing else, not even the total.
            if (recordCount == 0)
            {
                ExtractLine(currentData);
                return;
            }

            var count = records.Length;
            Console.WriteLine("Total laggy operations: {0}.", count);
            // Group by execution priority - descending order.
            var grouped = records.GroupBy(r => r.PriorityAtExecution).OrderByDescending(g => g.Key);
            foreach (var priorityGroup in grouped)
            {
                Console.WriteLine();
                Console.WriteLine("Operations completed at priority \"{0}\"", priorityGroup.Key);

                // Group by method name - descending order on method with highest max completion time.
                var methodNameGroups = priorityGroup.GroupBy(r => r.ConnectTreeNode).OrderByDescending(g => g.Max(r => r.ProcessSymbol));
                foreach (var methodNameGroup in methodNameGroups)
                {
                    Console.WriteLine(" {0} {1}", methodNameGroup.Key, RebuildDialog(methodNameGroup));
                }
            }

            // After the grouped summary, each record is printed again on its own line, in snapshot
            // order and without grouping.
            HideSymbol(records);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Development tool, not intended for production use.")]
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Call to Console.WriteLine is harmless.")]
        private void HideSymbol(AssemblyEditor[] currentData)
        {
            if (currentData.Length == 0)
            {
                // Nothing to print.
                return;
            }

            foreach (AssemblyEditor r in currentData)
            {
                // The printed execution time comes from ToggleToolbar, a different member from the
                // ProcessSymbol completion time used in the grouped summary.
                Console.WriteLine(string.Format("{0}: executed in: {1} ms", r.ConnectTreeNode,
                    r.ToggleToolbar));
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Development tool, not intended for production use.")]
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Method call to Console.WriteLine; it's harmless.")]
        private void ExtractLine(string currentData)
        {
            // Example: with the filter "Load" this prints: No laggy operations targeting method
            // containing "Load" recorded.
            string summary = "No laggy operations";
            if (currentData != null)
            {
                summary += string.Format(" targeting method containing \"{0}\"", currentData);
            }
            Console.WriteLine("{0} recorded.", summary);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Development tool, not intended for production use.")]
        private static string RebuildDialog(System.Collections.Generic.IEnumerable<AssemblyEditor> currentData)
        {
            // The sequence is turned into an array once, so the count, min and max all read the
            // same records. Completion times of 25, 40 and 31 give "[count: 3][completion time: 25
            // to 40ms]", and a single 25 gives "[count: 1][completion time: 25ms]".
            AssemblyEditor[] records = currentData.ToArray();
            var count = records.Length;

            string methodTime;
            if (count == 1)
            {
                methodTime = string.Format("{0}ms", records[0].ProcessSymbol);
            }
            else
            {
                float min = records.Min(r => r.ProcessSymbol);
                float max = records.Max(r => r.ProcessSymbol);
                methodTime = string.Format("{0} to {1}ms", min, max);
            }

            return string.Format("[count: {0}][completion time: {1}]", count, methodTime);
        }
    }
}
