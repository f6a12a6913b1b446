using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
	/// <summary>
	/// "LAGgy" command sub-class.
	/// </summary>
	internal sealed class QueueHelper
    {
        #region Fields and constants

        private const string CommandName = "LAGgy";

        private const string FilterArgument = "filter";

        private const string ClearArgument = "clear";

        private const string ThresholdArgument = "threshold";

        private readonly AssistantQueue tracker;

        private readonly Cmd cmd;
        #endregion Fields and constants

        #region Methods and properties

        /// <summary>
        /// Create a new COMMAND PROCESSOR command.
        /// </summary>
        /// <param name="profiler">Dispatcher profiler.</param>
        public QueueHelper(DispatcherProfiler profiler)
        {
            // The command works on the profiler's tracker, so clearing or threshold changes affect
            // the shared profiler state.
            this.tracker = profiler.FreeMenu;

            this.cmd = new Cmd(
                QueueHelper.CommandName,
                "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                this.Execute,
                new OptionalArgument(QueueHelper.FilterArgument, "Filter by partial method name."),
                new SwitchArgument('c', QueueHelper.ClearArgument, "Clears the record of methods."),
                new SwitchValueArgument(
                    't',
                    QueueHelper.ThresholdArgument,
                    "Set the threshold in ms above which a method posting-to-completion time is considered laggy."));
        }

        public Cmd QuoteOptions
        {
            get { return this.cmd; }
        }
               /// <summary>
        /// Implements the LAGgy command.
        /// </summary>
        /// <param name="arguments">The args.</param>
        /// <remarks>
        /// If the clear switch is present, the record of laggy operations is cleared. Otherwise, if a threshold 
        /// is provided, the laggy threshold is set. Otherwise the laggy operations are printed, optionally 
        /// filtered by partial method name.
        /// </remarks>
        private void Execute(UserArgumentValues arguments)
        {
            // Clear takes priority: any threshold or filter on the same line is ignored.
            if (arguments.ArgumentIsPresent(ClearArgument))
            {
                this.ClearLaggyOperations();
                return;
            }

            int threshold;
            // A threshold also ends the command without listing operations.
            if (arguments.GetInt32ValueForArgument(ThresholdArgument, out threshold))
            {
                this.SetThreshold(threshold);
                return;
            }

            string filter;
            var filtering = arguments.GetValueForArgument
            (
                QueueHelper.FilterArgument,
                out filter
            );

            // Null means no filtering, as opposed to an empty filter string.
            this.WriteLaggyOperations(filtering ? filter : null);
        }

		  /// <summary>
        /// Clears the list of previously executed operations that qualify as laggy. 
        /// </summary>
         private void ClearLaggyOperations()
        {
            this.tracker.FreeMenu();
            Console.WriteLine("Cleared all records of laggy operations.");
        }
       /// <summary>
        /// Allows dynamically setting the laggy value threshold.
        /// </summary>
        /// <param name="threshold">The new laggy value threshold, in milliseconds.</param>	
        private void SetThreshold(int threshold)
        {
            // Zero and negatives are refused before the cast, since casting a negative int to uint
            // would wrap to a huge threshold.
            if (threshold <= 0)
            {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
                return;
            }

            var requested = (uint)threshold;

            // Reads the property back after the assignment, so a value the setter changed is
            // reported.
            this.tracker.LaggyCompletionTimeThresholdMilliseconds = requested;
            var actual = this.tracker.LaggyCompletionTimeThresholdMilliseconds;
            if (actual == requested)
            {
                Console.WriteLine("Set threshold to {0}ms.", requested);
            }
            else
            {
                Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", requested, actual);
            }
        }

            /// <summary>
        /// Writes the list of all laggy operations to the console. 
        /// </summary>
        /// <remarks>
        /// Optionally, this method can write only operations that posted to the dispatcher with an instanced 
        /// method whose name contains the provided filter.
        /// </remarks>
        /// <param name="filter">Filter string to use when printing laggy status.</param>
        private void WriteLaggyOperations(string filter)
        {
            Console.WriteLine("Laggy operation completion time threshold: {0}ms.", this.tracker.LaggyCompletionTimeThresholdMilliseconds);

            var managers = this.tracker.DeployDockingPane;

            if (filter != null)
            {
                // Filtering is a case-sensitive substring match on the operation's method name.
                managers = managers.Where(manager => manager.FreeMenu.Contains(filter)).ToArray();
            }

            var count = managers.Length;
            if (count == 0)
            {
                this.WriteNoLaggyOperations(filter);
                return;
            }

            Console.WriteLine("Total laggy operations: {0}.", count);

            // Groups are printed from the highest priority key down.
            var grouped1 = managers.GroupBy(manager => manager.PriorityAtExecution).OrderByDescending(x => x.Key);

            foreach (var group1 in grouped1)
            {
                Console.WriteLine();
                Console.WriteLine("Operations completed at priority \"{0}\"", group1.Key);

                // Within a priority, methods with the slowest single operation are listed first.
                var grouped2 = group1.GroupBy(manager => manager.FreeMenu).OrderByDescending(x => x.Max(y => y.ConnectCondition));

                foreach (var group2 in grouped2)
                {
                    Console.WriteLine(" {0} {1}", group2.Key, DescribeCompletionTimes(group2));
                }
            }

            // Now write the durations of all laggy operations.
            this.WriteDurations(managers);
        }

        /// <summary>
        /// Writes the durations of all provided operations.
        /// </summary>
        /// <param name="managers">The operations whose durations are to be printed.</param>
        private void WriteDurations(ViewManager[] managers)
        {
            if (managers.Length == 0)
            {
                return;
            }

            foreach (var manager in managers)
            {
                // This prints UnregisterPartition, not the ConnectCondition value used for the
                // laggy threshold.
                Console.WriteLine(string.Format("{0}: executed in: {1} ms", manager.FreeMenu, manager.UnregisterPartition));
            }
        }

		  /// <summary>
        /// Prints that no laggy operations were recorded to the console.
        /// </summary>
        /// <param name="filter">Filter string to use when printing laggy status.</param>
        private void WriteNoLaggyOperations(string filter)
        {
            var line = "No laggy operations";

            if (filter != null)
            {
                line += string.Format(" targeting method containing \"{0}\"", filter);
            }

            Console.WriteLine("{0} recorded.", line);
        }

          /// <summary>
        /// Builds a string describing the min and max posting-to-completion first-line-response-time 
        /// values in the provided operations.
        /// </summary>
        /// <param name="operations">The operations whose min and max posting-to-completion first-line-response-time 
        /// are to be written.</param>
        /// <returns>A string containing the min and max posting-to-completion first-line-response-time of the provided 
        /// operations.</returns>
        private static string DescribeCompletionTimes(IEnumerable<ViewManager> operations)
        {
            var managers = operations.ToArray();

            var count = managers.Length;
            string completionTime;

            // A single operation prints one time, e.g. "25ms"; several print a range such as "21
            // to 48ms".
            if (count == 1)
            {
                completionTime = string.Format("{0}ms", managers[0].ConnectCondition);
            }
            else
            {
                var minCompletionTime = managers.Min(manager => manager.ConnectCondition);
                var maxCompletionTime = managers.Max(manager => manager.ConnectCondition);

                completionTime = string.Format("{0} to {1}ms", minCompletionTime, maxCompletionTime);
            }

            return string.Format("[count: {0}][completion time: {1}]", count, completionTime);
        }

        #endregion Methods and properties
    }
}
