/*
 * Implements the LAGgy console command over the profiler's DispatcherOperationsTracker, letting
 * the user clear the laggy records, change the laggy threshold or list the records. Execute picks
 * exactly one action in a fixed order: clear wins over threshold, and threshold over listing, so
 * other arguments given alongside are ignored. Listing takes a snapshot from the tracker,
 * optionally keeps only records whose ProcessDrive contains the filter text, groups them by
 * priority and then by ProcessDrive, and ends with one line per record.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class LaggyOperationsCommand
    {
        private const string CommandName = "LAGgy";
        private const string FilterArgument = "filter";
        private const string ClearArgument = "clear";
        private const string ThresholdArgument = "threshold";

        private readonly DispatcherOperationsTracker operationsTracker;
        private readonly Cmd cmd;

        public LaggyOperationsCommand(DispatcherProfiler profiler)
        {
            // Only the tracker is kept; the profiler itself is not stored.
            operationsTracker = profiler.OperationsTracker;

            cmd = new Cmd(name: CommandName,
                description: "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                callback: Execute,
                arguments: new Argument[] {
                    new OptionalArgument(FilterArgument, "Filter by partial method name.", args: new string[] {}),
                    new SwitchArgument('c', ClearArgument, "Clears the record of methods.", args: new string[] { }),
                    new SwitchValueArgument('t', ThresholdArgument, description: "Set the threshold in ms above which a method posting-to-completion time is considered laggy.", args: new string[] {})
                });
        }

        public Cmd Cmd
        {
            get { return cmd; }
        }

        private void Execute(UserArgumentValues arguments)
        {
            if (arguments.ArgumentIsPresent(ClearArgument))
            {
                ClearRecords();
                return;
            }

            int filterByMinimumDuration;
            if (arguments.GetInt32ValueForArgument(ThresholdArgument, out filterByMinimumDuration))
            {
                SetThreshold(filterByMinimumDuration);
                return;
            }

            string filterByMethodName;
            // Without a filter argument null is passed, which PrintLaggyOperations and
            // PrintNoneRecorded read as no filter.
            bool hasFilter = arguments.GetValueForArgument(FilterArgument, out filterByMethodName);
            PrintLaggyOperations(hasFilter ? filterByMethodName : null);
        }

        private void ClearRecords()
        {
            operationsTracker.ClearLaggyOperations();
            Console.WriteLine("Cleared all records of laggy operations.");
        }

        private void SetThreshold(int threshold)
        {
            // Zero and negative values are refused before the cast to uint, which would otherwise
            // turn -1 into 4294967295.
            if (threshold <= 0)
            {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
                return;
            }

            uint newThreshold = (uint) threshold;
            // Reads the property back after the assignment, so a value the setter changed is
            // reported.
            operationsTracker.LaggyCompletionTimeThresholdMilliseconds = newThreshold;
            uint actualValue = operationsTracker.LaggyCompletionTimeThresholdMilliseconds;

            if (actualValue == newThreshold)
            {
                Console.WriteLine("Set threshold to {0}ms.", newThreshold);
            }
            else
            {
                Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", newThreshold, actualValue);
            }
        }

        private void PrintLaggyOperations(string methodFilter)
        {
            Console.WriteLine("Laggy operation completion time threshold: {0}ms.", operationsTracker.LaggyCompletionTimeThresholdMilliseconds);
            ViewSetDatabaseEditor[] laggyOperations = operationsTracker.LaggyOperations;
            if (methodFilter != null)
                laggyOperations = laggyOperations.Where(o => o.ProcessDrive.Contains(methodFilter)).ToArray();

            int count = laggyOperations.Length;
            if (count == 0)
            {
                PrintNoneRecorded(methodFilter);
                return;
            }

            Console.WriteLine("Total laggy operations: {0}.", count);

            // Outer groups run from the highest PriorityAtExecution key down; within each,
            // ProcessDrive groups are sorted by their largest GeneratePage, slowest first.
            foreach (var group in laggyOperations.GroupBy(o => o.PriorityAtExecution).OrderByDescending(g => g.Key))
            {
                Console.WriteLine();
                Console.WriteLine("Operations completed at priority \"{0}\"", group.Key);
                foreach (var subGroup in group.GroupBy(o => o.ProcessDrive).OrderByDescending(g => g.Max(o => o.GeneratePage)))
                {
                    Console.WriteLine(" {0} {1}", subGroup.Key, FormatSummary(subGroup));
                }
            }

            // The per-record lines follow the grouped summary and show ExitProcess, not
            // GeneratePage, as the time.
            PrintExecutionTimes(laggyOperations);
        }

        private void PrintExecutionTimes(ViewSetDatabaseEditor[] operations)
        {
            if (operations.Length == 0)
                return;

            foreach (var operation in operations)
            {
                Console.WriteLine(string.Format("{0}: executed in: {1} ms", operation.ProcessDrive, operation.ExitProcess));
            }
        }

        private void PrintNoneRecorded(string methodFilter)
        {
            string method = "No laggy operations";
            // For example, the filter "Load" gives: No laggy operations targeting method
            // containing "Load" recorded.
            if (methodFilter != null)
                method += string.Format(" targeting method containing \"{0}\"", methodFilter);

            Console.WriteLine("{0} recorded.", method);
        }

        private static string FormatSummary(System.Collections.Generic.IEnumerable<ViewSetDatabaseEditor> group)
        {
            // Materialised once so the count, Min and Max all read the same records.
            var operations = group.ToArray();

            int count = operations.Length;
            string executionTime;
            // A group of one prints a single value, otherwise its range; values 25, 40 and 31 give
            // "[count: 3][completion time: 25 to 40ms]".
            if (count == 1)
                executionTime = string.Format("{0}ms", operations[0].GeneratePage);
            else
            {
                float min = operations.Min(o => o.GeneratePage);
                float max = operations.Max(o => o.GeneratePage);

                executionTime = string.Format("{0} to {1}ms", min, max);
            }

            return string.Format("[count: {0}][completion time: {1}]", count, executionTime);
        }
    }
}
