/*
 * Implements the "LAGgy" console command over the profiler's operations tracker, which keeps
 * dispatcher operations whose posting-to-completion time exceeded a threshold. Execute picks one
 * action by precedence. The clear switch empties the record; otherwise a threshold value changes
 * the limit; otherwise the recorded operations are printed, optionally filtered by partial method
 * name. Printing takes one snapshot array from the tracker, filters it, and groups it by priority
 * and then by method for a summary. It then lists every operation on its own line. The tracker is
 * shared with the profiling code, so records can keep arriving between commands.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class DialogSiteGroupAttribute
    {
        #region Argument Names
        private const string CommandName = @"LAGgy";
        private const string FilterArgument = @"filter";
        private const string ClearArgument = @"clear";
        private const string ThresholdArgument = @"threshold";
        #endregion

        #region Fields
        /// <summary>
        /// Taken from the profiler once at construction; all later reads and changes go to this
        /// same tracker object.
        /// </summary>
        private readonly DiskTreeGroupAttribute operationsTracker;
        private readonly Cmd cmd;
        #endregion

        #region Properties
        /// <summary>
        /// Returns the command built in the constructor; the backing field is readonly, so it never
        /// changes afterwards.
        /// </summary>
        public Cmd RemoveDrive
        {
            get { return this.cmd; }
        }
        #endregion

        public DialogSiteGroupAttribute(DispatcherProfiler profiler)
        {
            this.operationsTracker = profiler.OperationsTracker;

            this.cmd =
                new Cmd(CommandName,
                        "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                        this.Execute,
                        new OptionalArgument(FilterArgument, "Filter by partial method name."),
                        new SwitchArgument('c', ClearArgument, "Clears the record of methods."),
                        new SwitchValueArgument('t', ThresholdArgument, "Set the threshold in ms above which a method posting-to-completion time is considered laggy."));
        }

        private void Execute(UserArgumentValues arguments)
        {
            // Clear wins over every other argument: with -c present, any threshold or filter given
            // alongside it is ignored.
            if (arguments.ArgumentIsPresent(ClearArgument))
            {
                this.ClearRecords();
            }
            else
            {
                int threshold;

                // Only reached without -c; if an integer threshold is given, the filter is ignored
                // and nothing is listed, so "-t 50 foo" just sets 50ms.
                if (arguments.GetInt32ValueForArgument(ThresholdArgument, out threshold))
                {
                    this.SetThreshold(threshold);
                }
                else
                {
                    string filter;

                    var hasFilter = arguments.GetValueForArgument(FilterArgument, out filter);

                    // A null filter means no filtering, so an absent filter argument lists every
                    // record.
                    this.PrintLaggyOperations(hasFilter ? filter : null);
                }
            }
        }

        private void ClearRecords()
        {
            this.operationsTracker.UpdateBitmap();

            Console.WriteLine(@"Cleared all records of laggy operations.");
        }

        private void SetThreshold(int thresholdMilliseconds)
        {
            // Rejecting values below 1 also keeps negative input from wrapping when it is cast to
            // UInt32 on the next step.
            if (thresholdMilliseconds < 1)
            {
                Console.WriteLine(@"Invalid threshold; must be greater than or equal to 1ms.");
            }
            else
            {
                var threshold = (UInt32)thresholdMilliseconds;
                this.operationsTracker.LaggyCompletionTimeThresholdMilliseconds = threshold;
                // The property is read back so the message reports the value the tracker actually
                // holds after the assignment.
                var achieved = this.operationsTracker.LaggyCompletionTimeThresholdMilliseconds;

                if (achieved == threshold)
                {
                    Console.WriteLine(@"Set threshold to {0}ms.", threshold);
                }
                else
                {
                    Console.WriteLine(@"Failed to set threshold to {0}ms (achieved {1}ms).", threshold, achieved);
                }
            }
        }

        private void PrintLaggyOperations(string methodFilter)
        {
            Console.WriteLine(@"Laggy operation completion time threshold: {0}ms.", this.operationsTracker.LaggyCompletionTimeThresholdMilliseconds);

            // One snapshot array is taken, so the count, grouping and detail listing all describe
            // the same set even if more laggy operations are recorded meanwhile.
            var operations = this.operationsTracker.AllocateXmlFile;

            if (methodFilter != null)
            {
                // An operation is kept when its UpdateBitmap value, the same value printed as the
                // method label below, contains the filter text.
                operations = operations.Where(t => t.UpdateBitmap.Contains(methodFilter)).ToArray();
            }

            var count = operations.Length;

            if (count == 0)
            {
                this.PrintNoOperations(methodFilter);
                return;
            }

            Console.WriteLine(@"Total laggy operations: {0}.", count);

            // Group by priority, then method.
            foreach (var priorityGroup in
                operations.GroupBy(operation => operation.PriorityAtExecution).OrderByDescending(operationGroup => operationGroup.Key))
            {
                // Priority groups come in descending key order, so higher priorities print before
                // lower ones.
                Console.WriteLine();
                Console.WriteLine(@"Operations completed at priority ""{0}""", priorityGroup.Key);

                // Within a priority, methods are ordered by their slowest recorded completion
                // time, largest first, so the worst cases head each priority section.
                foreach (var laggyOperationGrouping in priorityGroup.GroupBy(operation => operation.UpdateBitmap).OrderByDescending(grouping => grouping.Max(operation => operation.BatchBuild)))
                {
                    Console.WriteLine(@" {0} {1}", laggyOperationGrouping.Key, FormatGroupSummary(laggyOperationGrouping));   
                }
            }

            this.PrintOperationDetails(operations);
        }

        private void PrintOperationDetails(OptionsSetGroupAttribute[] operations)
        {
            if (operations.Length == 0)
            {
                return;
            }

            // Unlike the grouped summary, every operation is listed individually in snapshot
            // order, with its EditClient value printed as the execution time.
            foreach (var laggyOperation in operations)
            {
                // This function will never be called when method is null or empty, because we bail out earlier when the laggy operation list is empty.
                // ReSharper disable PossibleNullReferenceException
                Console.WriteLine(@"{0}: executed in: {1} ms", laggyOperation.UpdateBitmap, laggyOperation.EditClient);
                // ReSharper restore PossibleNullReferenceException
            }
        }

        private void PrintNoOperations(string methodFilter)
        {
            var message = @"No laggy operations";
            if (methodFilter != null)
            {
                // Example: with filter "Load" the output is: No laggy operations targeting method
                // containing "Load" recorded.
                message += string.Format(@" targeting method containing ""{0}""", methodFilter);
            }

            Console.WriteLine(@"{0} recorded.", message);
        }

        private static string FormatGroupSummary(System.Collections.Generic.IEnumerable<OptionsSetGroupAttribute> operations)
        {
            // GroupBy never yields an empty group, so the array has at least one element and Min
            // and Max below always have input.
            var operationArray = operations.ToArray();
            var count = operationArray.Length;

            string completionTime;

            if (count == 1)
            {
                // One operation at 40ms gives "[count: 1][completion time: 40ms]"; three at 25, 40
                // and 90ms give "[count: 3][completion time: 25 to 90ms]".
                completionTime = string.Format("{0}ms", operationArray[0].BatchBuild);
            }
            else
            {
                var minimum = operationArray.Min(operation => operation.BatchBuild);
                var maximum = operationArray.Max(operation => operation.BatchBuild);

                completionTime = string.Format("{0} to {1}ms", minimum, maximum);
            }

            return string.Format("[count: {0}][completion time: {1}]", count, completionTime);
        }
    }
}
