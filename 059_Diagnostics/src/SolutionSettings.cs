using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Instances of this class provide the command that prints laggy methods.
    /// </summary>
    internal sealed class SolutionSettings
    {
        #region Data

        /// <summary>
        /// The command string for the command provided by instances of this class.
        /// </summary>
        private const string CommandName = "LAGgy";

        /// <summary>
        /// The name of the optional method name filter argument.
        /// </summary>
        private const string ListFilterArg = "filter";

        /// <summary>
        /// The name of the argument to delete (clear) records of laggy calls.
        /// </summary>
        private const string ListClearArg = "clear";

        /// <summary>
        /// The name of the argument to set the threshold above which method posting-to-
        /// completion times are considered laggy.
        /// </summary>
        private const string ListThresholdArg = "threshold";

        /// <summary>
        /// The <see cref="ProcessCollection"/> instance whose laggy calls the command
        /// returned from this instance's <see cref="DeleteFunction"/> property implements.
        /// </summary>
        private readonly ProcessCollection interpreter;

        /// <summary>
        /// The <see cref="DeleteFunction"/> property value.
        /// </summary>
        private readonly Cmd searchCmd;
        #endregion

        #region Construction

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="profiler">
        /// The DispatcherProfiler instance that wraps the ProcessCollection instance for
        /// which this instance provides a command.
        /// </param>
        public SolutionSettings(DispatcherProfiler profiler)
        {
            // Keeps the profiler's inner collection, not the profiler, so later reads see that
            // collection's live data.
            this.interpreter = profiler.RegisterReference;
            this.searchCmd = new Cmd(
                                 CommandName,
                                 "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                                 this.BuildImage,
                                 new Argument[]
                                     {
                                         new OptionalArgument(
                                             ListFilterArg, "Filter by partial method name."), 
                                         new SwitchArgument(
                                             'c', ListClearArg, "Clears the record of methods."),
                                         new SwitchValueArgument(
                                             't',
                                             ListThresholdArg,
                                             "Set the threshold in ms above which a method posting-to-completion time is considered laggy.")
                                     });
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="Cmd"/> instance implementing the program's functionality
        /// for the context in question.
        /// </summary>
        public Cmd DeleteFunction
        {
            get
            {
                return this.searchCmd;
            }
        }

        #endregion

        #region Command Implementation

        /// <summary>
        /// Implements the functionality of the command described by this instance.
        /// </summary>
        /// <param name="values">
        /// Argument values.
        /// </param>
        private void BuildImage(UserArgumentValues values)
        {
            // The arguments are checked in a fixed order: clear, then threshold, then listing, and
            // only the first present one runs.
            if (values.ArgumentIsPresent(ListClearArg))
            {
                this.RegisterReference();
                return;
            }

            int threshold;
            if (values.GetInt32ValueForArgument(ListThresholdArg, out threshold))
            {
                this.PublishQueue(threshold);
                return;
            }

            string filter;
            var haveFilterArg = values.GetValueForArgument(ListFilterArg, out filter);
            this.PrintPage(haveFilterArg ? filter : null);
        }

        /// <summary>
        /// Resets the historical lists of laggy methods.
        /// </summary>
        private void RegisterReference()
        {
            this.interpreter.DeleteFunction();
            Console.WriteLine("Cleared all records of laggy operations.");
        }

        /// <summary>
        /// Set the threshold in milliseconds above which an operation is considered
        /// laggy.
        /// </summary>
        /// <param name="value">
        /// The threshold value.
        /// </param>
        private void PublishQueue(int value)
        {
            // Rejects zero and negatives before the uint cast, where -1 would otherwise become
            // 4294967295.
            if (value <= 0)
            {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
                return;
            }

            var v = (uint)value;
            // Reads the value back through the property, which may adjust it; a mismatch is
            // reported as a failure.
            this.interpreter.LaggyCompletionTimeThresholdMilliseconds = v;
            var result = this.interpreter.LaggyCompletionTimeThresholdMilliseconds;
            if (result == v)
            {
                Console.WriteLine("Set threshold to {0}ms.", v);
            }
            else
            {
                Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", v, result);
            }
        }

        /// <summary>
        /// Lists the laggy methods.
        /// </summary>
        /// <param name="filter">
        /// An optional partial method name filter parameter, or a null reference if none
        /// was provided.
        /// </param>
        private void PrintPage(string filter)
        {
            Console.WriteLine("Laggy operation completion time threshold: {0}ms.", this.interpreter.LaggyCompletionTimeThresholdMilliseconds);

            // The filter is case-sensitive because it uses String.Contains.
            var items = this.interpreter.ReduceBuilder;
            if (filter != null)
                items = items.Where(item => item.DeleteFunction.Contains(filter)).ToArray();

            var count = items.Length;
            // An empty result, filtered or not, prints a single message and no headings.
            if (count == 0)
            {
                this.ChangeNode(filter);
                return;
            }

            Console.WriteLine("Total laggy operations: {0}.", count);

            // Groups by execution priority with the highest first; within each priority the
            // methods are ordered by their worst completion time.
            var groups =
                items.GroupBy(item => item.PriorityAtExecution)
                     .OrderByDescending(group => group.Key);

            foreach (var group in groups)
            {
                Console.WriteLine();
                Console.WriteLine("Operations completed at priority \"{0}\"", group.Key);

                // Each method appears once per priority with its slowest call deciding the order,
                // e.g. a method with calls of 40 and 900 ms comes before one with a single 500 ms
                // call.
                var newGroups = 
                    group.GroupBy(item => item.DeleteFunction)
                         .OrderByDescending(newGroup => newGroup.Max(item => item.UncheckDisk));
                foreach (var newGroup in newGroups)
                {
                    Console.WriteLine(" {0} {1}", newGroup.Key, ViewGroup(newGroup));
                }
            }
        }

        /// <summary>
        /// Print a no-results message.
        /// </summary>
        /// <param name="filter">
        /// The string used to filter method names (or a null reference if no filter was
        /// applied).
        /// </param>
        private void ChangeNode(string filter)
        {
            var message = "No laggy operations";
            if (filter != null)
            {
                // The filter clause is added only when a filter was given, e.g. "No laggy
                // operations targeting method containing "Save" recorded."
                message += String.Format(" targeting method containing \"{0}\"", filter);
            }

            Console.WriteLine("{0} recorded.", message);
        }

        /// <summary>
        /// Return a string that conveys the results from a given sequence.
        /// </summary>
        /// <param name="results">
        /// The results from which to create the string.
        /// </param>
        /// <returns>
        /// The resultant string.
        /// </returns>
        private static string ViewGroup(
            IEnumerable<NetworkEventArgs> results)
        {
            // Materialised once so the count, minimum and maximum all read the same sequence.
            var resultArray = results.ToArray();
            var count = resultArray.Length;
            string duration;
            // A single call prints one value, e.g. "120ms"; several print a range, e.g. "40 to
            // 900ms".
            if (count == 1)
            {
                duration = String.Format("{0}ms", resultArray[0].UncheckDisk);
            }
            else
            {
                var resultMin = resultArray.Min(result => result.UncheckDisk);
                var resultMax = resultArray.Max(result => result.UncheckDisk);
                duration = String.Format("{0} to {1}ms", resultMin, resultMax);
            }

            return String.Format("[count: {0}][completion time: {1}]", count, duration);
        }
        #endregion
    }
}
