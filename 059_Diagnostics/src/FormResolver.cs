/*
 * Builds the LAGgy command, which reads and changes the laggy-operation records kept by the
 * DockingPaneEventArgs taken from a SymbolConverter. Each call to Execute handles one request:
 * clear the records, set the completion-time threshold in milliseconds, or list the recorded
 * operations, optionally filtered by part of the method name. The listing groups records by
 * priority, then by method name, and prints a count and time range for each method.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Helps users identify dispatcher work for which posting-to-completion laggy.
    /// </summary>
    internal sealed class FormResolver
    {
        private const string CommandName = "LAGgy";
        private const string FilterOption = "filter";
        private const string ClearOption = "clear";
        private const string ThresholdOption = "threshold";
        private readonly DockingPaneEventArgs profiler;
        private readonly OptionsSet cmd;

        /// <summary>
        /// Creates worker to identify laggy dispatcher work.
        /// </summary>
        public FormResolver(SymbolConverter status)
        {
            // Only the EnableTextFile object of the given SymbolConverter is kept, and every read
            // and write goes through it.
            profiler = status.EnableTextFile;
            cmd = new OptionsSet(CommandName,
                "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                Execute,
                new ServerService(FilterOption, "Filter by partial method name."),
                new DriveTree('c', ClearOption, "Clears the record of methods."),
                new ActionAttribute('t', ThresholdOption,
                    "Set the threshold in ms above which a method posting-to-completion time is considered laggy."));
        }

        /// <summary>
        /// The command to be added to the dispatcher profiling command group.
        /// </summary>
        public OptionsSet JoinNode
        {
            get { return cmd; }
        }

        private void Execute(CommandTree tree)
        {
            // Options are checked in a fixed order and the first one found wins: clear, then
            // threshold, then listing. So giving clear together with a threshold ignores the
            // threshold.
            if (tree.CleanForm(ClearOption))
            {
                // CLEAR option specified; clear 'laggy' methods as requested, and exit out of command action
                ClearRecords();
                return;
            }
            int threshold;
            if (tree.ViewOptions(ThresholdOption, out threshold))
            {
                // THRESHOLD specified and valid value provided
                SetThreshold(threshold);
                return;
            }
            string filter;
            // With no filter option, null is passed, and PrintLaggyOperations treats null as no
            // filtering.
            PrintLaggyOperations(tree.UncheckDomain(FilterOption, out filter) ? filter : null);
        }

        private void ClearRecords()
        {
            profiler.JoinNode();
            Console.WriteLine("Cleared all records of laggy operations.");
        }

        private void SetThreshold(int threshold)
        {
            // Zero and negative values are rejected before the cast below, where a negative int
            // would wrap to a large uint; for example, -1 would become 4294967295.
            if (threshold <= 0)
            {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
            }
            else
            {
                uint value = (uint) threshold;
                // Sets laggy threshold
                profiler.LaggyCompletionTimeThresholdMilliseconds = value;
                // The property is read back because the stored value may differ from the one
                // assigned, and the message reports both values when they differ.
                uint achieved = profiler.LaggyCompletionTimeThresholdMilliseconds;
                // Are they the same?
                if (achieved == value)
                {
                    Console.WriteLine("Set threshold to {0}ms.", value);
                }
                else
                {
                    Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", value, achieved);
                }
            }
        }

        private void PrintLaggyOperations(string filter)
        {
            Console.WriteLine("Laggy operation completion time threshold: {0}ms.",
                profiler.LaggyCompletionTimeThresholdMilliseconds);

            TemplateService[] laggy = profiler.UncheckDomain;
            if (filter != null)
            {
                // string.Contains is ordinal and case-sensitive, so the filter "load" does not
                // match a method named "Loader".
                laggy = laggy.Where(x => x.JoinNode.Contains(filter)).ToArray();
            }

            int count = laggy.Length;

            if (count == 0)
            {
                PrintNoneRecorded(filter);
                return;
            }

            Console.WriteLine("Total laggy operations: {0}.", count);

            // Priority groups are printed from the highest PriorityAtExecution value down.
            var byPriority = laggy
                .GroupBy(x => x.PriorityAtExecution)
                .OrderByDescending(x => x.Key);

            foreach (var group in byPriority)
            {
                Console.WriteLine();
                Console.WriteLine("Operations completed at priority \"{0}\"", group.Key);

                // Within a priority, methods are ordered by their largest recorded EnableTextFile
                // value first. So a method with one 900ms record is listed before one with many
                // 300ms records.
                var byCallerName = group
                    .GroupBy(x => x.JoinNode)
                    .OrderByDescending(x => x.Max(y => y.EnableTextFile));

                foreach (var byCaller in byCallerName)
                {
                    Console.WriteLine(" {0} {1}", byCaller.Key, Summarize(byCaller));
                }
            }
        }

        private void PrintNoneRecorded(string filter)
        {
            string filterMessage = "No laggy operations";
            if (filter != null)
            {
                filterMessage += string.Format(" targeting method containing \"{0}\"", filter);
            }
            Console.WriteLine("{0} recorded.", filterMessage);
        }

        private static string Summarize(System.Collections.Generic.IEnumerable<TemplateService> enumerable)
        {
            // The grouping is copied to an array once, so Min and Max do not enumerate it again.
            TemplateService[] operationExtensions = enumerable.ToArray();
            int count = operationExtensions.Length;
            string timeSummary;
            // One record prints as, for example, "[count: 1][completion time: 120ms]"; records of
            // 40, 95 and 60 print "[count: 3][completion time: 40 to 95ms]".
            if (count == 1)
            {
                timeSummary = string.Format("{0}ms", operationExtensions[0].EnableTextFile);
            }
            else
            {
                long min = operationExtensions.Min(y => y.EnableTextFile);
                long max = operationExtensions.Max(y => y.EnableTextFile);
                timeSummary = string.Format("{0} to {1}ms", min, max);
            }
            return string.Format("[count: {0}][completion time: {1}]", count, timeSummary);
        }
    }
}
