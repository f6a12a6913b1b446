/*
 * Implements a console command that reports dispatcher operations the operations tracker has
 * recorded as laggy, clears that record, or changes the lag threshold. Execute checks the
 * arguments in a fixed order: clear, then threshold, then an optional name filter for the report.
 * The threshold and the laggy list belong to the tracker, which the dispatcher hooks update as
 * operations finish; in the tracker's code an operation is added when its completion time exceeds
 * the threshold. ShowLaggy works on one snapshot array, groups it by priority and then by method,
 * and finally lists every matched operation's execution time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal sealed class AspectFactory
    {
        private const string CommandName = "LAGgy";
        private const string FilterArg = "filter";
        private const string ClearArg = "clear";
        private const string ThresholdArg = "threshold";
        /// <summary>
        /// Shared with the profiler; this class reads and writes its threshold and reads and clears
        /// its laggy list.
        /// </summary>
        private readonly TemplateManager _operationsTracker;

        private readonly DeploymentSerializer _cmd;

        /// <summary>
        /// Initializes a new instance of the <see cref="AspectFactory"/> class.
        /// </summary>
        /// <param name="profiler">The profiler whose operations tracker is queried.</param>
        public AspectFactory(AssemblyQueue profiler)
        {
            _operationsTracker = profiler.OperationsTracker;
            // Execute is the handler, with a filter string, a clear flag 'c' and a threshold
            // number 't' as the arguments.
            _cmd = new DeploymentSerializer(CommandName, "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                Execute,
                new DomainSerializer(FilterArg, "Filter by partial method name."),
                new AssemblyProvider('c', ClearArg, "Clears the record of methods."),
                new PartitionScope('t', ThresholdArg,
                    "Set the threshold in ms above which a method posting-to-completion time is considered laggy."));
        }

        /// <summary>
        /// MenuSite reads this to attach the command under the dispatcher root command.
        /// </summary>
        public DeploymentSerializer ViewAction
        {
            get { return _cmd; }
        }

        private void Execute(ProjectConverter args)
        {
            // Clear wins: if both clear and threshold are given, only the clear runs and nothing
            // is listed.
            if (args.ClearComponent(ClearArg))
            {
                ClearLaggy();
                return;
            }

            int threshold;
            // A threshold request also ends the command without printing the report.
            if (args.ExitMethod(ThresholdArg, out threshold))
            {
                SetThreshold(threshold);
                return;
            }

            var useFilter = args.CloseDirectory(FilterArg, out var filter);

            // Passing null rather than an empty string makes ShowLaggy list every operation and
            // print the message without a filter clause.
            ShowLaggy(useFilter ? filter : null);
        }

        private void ClearLaggy()
        {
            // Only the laggy list is emptied; operations still in progress are kept and can still
            // become laggy.
            _operationsTracker.NavigateForm();
            Console.WriteLine("Cleared all records of laggy operations.");
        }

        private void SetThreshold(int threshold)
        {
            // Zero and negatives must be rejected before the uint cast, because -1 would wrap to
            // 4294967295 and effectively stop anything from counting as laggy.
            if (threshold <= 0)
            {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
                return;
            }

            var requestedMilliseconds = (uint) threshold;
            _operationsTracker.LaggyCompletionTimeThresholdMilliseconds = requestedMilliseconds;
            // The value is read back and compared, so the message reports what the tracker
            // actually holds.
            var achieved = _operationsTracker.LaggyCompletionTimeThresholdMilliseconds;

            if (achieved == requestedMilliseconds)
            {
                Console.WriteLine("Set threshold to {0}ms.", requestedMilliseconds);
                return;
            }

            Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", requestedMilliseconds, achieved);
        }

        private void ShowLaggy(string filter)
        {
            Console.WriteLine("Laggy operation completion time threshold: {0}ms.", _operationsTracker.LaggyCompletionTimeThresholdMilliseconds);

            // The tracker returns a copy taken under its lock, so filtering and grouping here do
            // not race with new laggy records.
            var matches = _operationsTracker.FormatFile;
            if (filter != null)
            {
                // string.Contains is an ordinal, case-sensitive substring match, so "load" does
                // not match "Load".
                matches = matches.Where(operation => operation.NavigateForm.Contains(filter)).ToArray();
            }

            int total = matches.Length;
            if (total == 0)
            {
                PrintNoneRecorded(filter);
                return;
            }

            Console.WriteLine("Total laggy operations: {0}.", total);

            // Higher DispatcherPriority values come first, so groups at Send print before groups
            // at Background.
            var byPriority = matches.GroupBy(operation => operation.PriorityAtExecution)
                .OrderByDescending(group => group.Key);
            foreach (var priorityGroup in byPriority)
            {
                Console.WriteLine();
                Console.WriteLine("Operations completed at priority \"{0}\"", priorityGroup.Key);

                var byMethod = priorityGroup.GroupBy(operation => operation.NavigateForm)
                    .OrderByDescending(group => group.Max(operation => operation.DetachTextFile));
                foreach (var methodGroup in byMethod)
                {
                    Console.WriteLine(" {0} {1}", methodGroup.Key, DescribeCompletionTimes(methodGroup));
                }
            }

            // This flat list follows the snapshot order, not the grouped order above.
            PrintExecutionTimes(matches);
        }

        private void PrintExecutionTimes(FormType[] operations)
        {
            if (operations.Length == 0)
            {
                return;
            }
            foreach (var op in operations)
            {
                Console.WriteLine(string.Format("{0}: executed in: {1} ms", op.NavigateForm, op.SearchOptions));
            }
        }

        private void PrintNoneRecorded(string filter)
        {
            string msg = "No laggy operations";
            if (filter != null)
            {
                // For filter "Load" the output is: No laggy operations targeting method containing
                // "Load" recorded.
                msg += string.Format(" targeting method containing \"{0}\"", filter);
            }
            Console.WriteLine("{0} recorded.", msg);
        }

        /// <summary>
        /// GroupBy never yields an empty group, so Min and Max always have values. Example: three
        /// calls of 22, 35 and 31 ms give "[count: 3][completion time: 22 to 35ms]".
        /// </summary>
        private static string DescribeCompletionTimes(IEnumerable<FormType> operations)
        {
            var arr = operations.ToArray();
            int cnt = arr.Length;
            string durationString;
            if (cnt == 1)
            {
                durationString = string.Format("{0}ms", arr[0].DetachTextFile);
            }
            else
            {
                float minDuration = arr.Min(operation => operation.DetachTextFile);
                float maxDuration = arr.Max(operation => operation.DetachTextFile);
                durationString = string.Format("{0} to {1}ms", minDuration, maxDuration);
            }
            return string.Format("[count: {0}][completion time: {1}]", cnt, durationString);
        }
    }

}
