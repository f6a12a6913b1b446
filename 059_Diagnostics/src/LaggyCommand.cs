/*
 * Provides the LAGgy console command for reviewing operations whose posting-to-completion time
 * exceeded the tracker's threshold. Execute handles at most one action per call, checked in order:
 * the clear switch empties the tracker's record, otherwise a -t value changes the threshold,
 * otherwise the recorded operations are printed, optionally narrowed by a partial-name filter. The
 * listing groups operations by priority at execution, then by name with a count and
 * completion-time range per group. It finishes with a flat list of each operation's execution
 * time.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class LaggyCommand
    {
        private const string CommandName = "LAGgy";
        private const string FilterArgumentName = "filter";
        private const string ClearArgumentName = "clear";
        private const string ThresholdArgumentName = "threshold";

        private readonly OperationsTracker operationsTracker;

        private readonly Cmd cmd;

        public LaggyCommand(DispatcherProfiler profiler)
        {
            // The tracker is taken from the profiler once here and used for every later run of the
            // command.
            operationsTracker = profiler.OperationsTracker;

            cmd = new Cmd(
                CommandName,
                "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                Execute,
                new OptionalArgument(
                    FilterArgumentName,
                    "Filter by partial method name."),
                new SwitchArgument(
                    'c',
                    ClearArgumentName,
                    "Clears the record of methods."),
                new SwitchValueArgument(
                    't',
                    ThresholdArgumentName,
                    "Set the threshold in ms above which a method posting-to-completion time is considered laggy."));
        }

        public Cmd Cmd
        {
            get { return cmd; }
        }

        private void Execute(UserArgumentValues arguments)
        {
            // Clear takes precedence over every other argument; a threshold or filter given with
            // it is ignored.
            if (arguments.ArgumentIsPresent(ClearArgumentName))
            {
                ClearLaggyOperations();

                return;
            }

            int threshold;

            // A threshold change also returns early, so a filter passed alongside it produces no
            // listing.
            if (arguments.GetInt32ValueForArgument(ThresholdArgumentName, out threshold))
            {
                SetThreshold(threshold);

                return;
            }

            string filter;

            var hasFilter = arguments.GetValueForArgument(FilterArgumentName, out filter);

            // A null filter stands for no filtering in both PrintLaggyOperations and
            // PrintNoLaggyOperations.
            PrintLaggyOperations(hasFilter ? filter : null);
        }

        private void ClearLaggyOperations()
        {
            operationsTracker.ClearLaggyOperations();

            Console.WriteLine("Cleared all records of laggy operations.");
        }

        private void SetThreshold(int threshold)
        {
            // Rejecting zero and negatives before the uint cast matters, since in the default
            // unchecked context the cast would wrap, e.g. -1 would become 4294967295.
            if (threshold <= 0)
            {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");

                return;
            }

            var requested = (uint)threshold;
            // The value is read back from the tracker, so a stored value that differs from the
            // request is reported.
            operationsTracker.LaggyCompletionTimeThresholdMilliseconds = requested;
            var achieved = operationsTracker.LaggyCompletionTimeThresholdMilliseconds;

            if (achieved == requested)
            {
                Console.WriteLine("Set threshold to {0}ms.", requested);
            }
            else
            {
                Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", requested, achieved);
            }
        }

        private void PrintLaggyOperations(string filter)
        {
            Console.WriteLine(
                "Laggy operation completion time threshold: {0}ms.", operationsTracker.LaggyCompletionTimeThresholdMilliseconds);

            var operations = operationsTracker.LaggyOperations;

            if (filter != null)
            {
                // string.Contains is an ordinal, case-sensitive match, so "load" will not select a
                // name containing "Load".
                operations = operations
                    .Where(
                        details => details.Name
                            .Contains(filter)).ToArray();
            }

            var operationCount = operations.Length;

            if (operationCount == 0)
            {
                PrintNoLaggyOperations(filter);

                return;
            }

            Console.WriteLine("Total laggy operations: {0}.", operationCount);

            // Priority groups print highest key first; inside each, method groups are ordered by
            // their slowest posting-to-completion time, largest first.
            foreach (var priorityGroup in from operation in operations
                group operation by operation.PriorityAtExecution
                into operationsByPriority orderby operationsByPriority.Key descending
                select operationsByPriority)
            {
                Console.WriteLine();

                Console.WriteLine("Operations completed at priority \"{0}\"", priorityGroup.Key);

                foreach (var methodGroup in from operation in priorityGroup
                    group operation by operation.Name
                    into operationsByMethod orderby operationsByMethod.Max(details => details.PendingToCompletedMilliseconds) descending
                    select operationsByMethod)
                {
                    Console.WriteLine(" {0} {1}", methodGroup.Key, FormatStatistics(methodGroup));
                }
            }

            // Unlike the grouped listing, this prints every filtered operation one per line, in
            // the order the tracker returned them.
            PrintExecutionTimes(operations);
        }

        private void PrintExecutionTimes(DispatcherOperationInfo[] operations)
        {
            if (operations.Length == 0)
            {
                return;
            }

            foreach (var details in operations)
            {
                Console.WriteLine(
                    string.Format(
                        "{0}: executed in: {1} ms", details.Name, details.ExecutionMilliseconds));
            }
        }

        private void PrintNoLaggyOperations(string filter)
        {
            var message = "No laggy operations";

            if (filter != null)
            {
                // With filter "Load" the final line reads: No laggy operations targeting method
                // containing "Load" recorded.
                message += string.Format(" targeting method containing \"{0}\"", filter);
            }

            Console.WriteLine("{0} recorded.", message);
        }

        private static string FormatStatistics(System.Collections.Generic.IEnumerable<DispatcherOperationInfo> operations)
        {
            // The group is materialised once so the count, minimum and maximum all read the same
            // array.
            var operationArray = operations.ToArray();
            var operationCount = operationArray.Length;
            string completionTime;

            // One operation shows a single time, e.g. "[count: 1][completion time: 35ms]"; several
            // show a range, e.g. times 25, 40 and 31 give "[count: 3][completion time: 25 to
            // 40ms]".
            if (operationCount == 1)
            {
                completionTime = string.Format("{0}ms", operationArray[0].PendingToCompletedMilliseconds);
            }
            else
            {
                var minimum = operationArray.Min(details => details.PendingToCompletedMilliseconds);
                var maximum = operationArray.Max(details => details.PendingToCompletedMilliseconds);

                completionTime = string.Format("{0} to {1}ms", minimum, maximum);
            }

            return string.Format("[count: {0}][completion time: {1}]", operationCount, completionTime);
        }
    }
}
