/*
 * Builds the LAGgy console sub-command, which reads and controls the processor's record of
 * operations flagged as laggy. Execute picks one action per call, in fixed order: clearing wins
 * over setting the threshold, which wins over printing. Printing shows the current threshold, then
 * the records grouped first by priority at execution and then by PrintGroup, each group summarised
 * by its count and its range of completion times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Provides a sub-command for displaying and controlling records of laggy dispatcher operations.
    /// </summary>
    internal sealed class QueueQueue
    {
        private const string CommandName = "LAGgy";
        private const string FilterArgument = "filter";
        private const string ClearArgument = "clear";
        private const string ThresholdArgument = "threshold";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="processor">Operations processor to interrogate and control.</param>
        public QueueQueue(TeltanexLoader processor)
        {
            // Every action works on this DomainOptions object, which holds both the records and
            // the threshold.
            this.options = processor.DisposeMemory;
            this.command = new ProjectHelper(
                QueueQueue.CommandName,
                "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                this.Execute,
                new TextFileInvoker(FilterArgument, "Filter by partial method name."),
                new VectorFactory('c', ClearArgument, "Clears the record of methods."),
                new ActionResolver('t', ThresholdArgument, "Set the threshold in ms above which a method posting-to-completion time is considered laggy."));
        }

        /// <summary>
        /// Gets the laggy-operations sub-command.
        /// </summary>
        public ProjectHelper PrintGroup { get { return this.command; } }
        #region Private

        private void Execute(StreamStack arguments)
        {
            int seconds;
            string filter;

            // Each branch returns, so supplying clear together with a threshold only clears; the
            // threshold and filter are then ignored.
            if (arguments.HideActivity(ClearArgument))
            {
                this.Clear();
                return;
            }

            if (arguments.RegisterMenu(ThresholdArgument, out seconds))
            {
                this.SetThreshold(seconds);
                return;
            }

            bool filterProvided = arguments.DetachPane(FilterArgument, out filter);
            this.PrintResults(filterProvided ? filter : null);
        }

        private void Clear()
        {
            this.options.PrintGroup();
            Console.WriteLine("Cleared all records of laggy operations.");
        }

        private void SetThreshold(int threshold)
        {
            // Zero and negative values are rejected before the cast to uint, which would otherwise
            // turn -1 into a very large threshold.
            if (threshold <= 0)
            {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
                return;
            }

            var requested = (uint)threshold;
            this.options.LaggyCompletionTimeThresholdMilliseconds = requested;
            // The threshold is read back after setting, so if DomainOptions stores a different
            // value the message shows both, e.g. "Failed to set threshold to 5ms (achieved 10ms)".
            uint achieved = this.options.LaggyCompletionTimeThresholdMilliseconds;
            Console.WriteLine(requested == achieved ? "Set threshold to {0}ms." : "Failed to set threshold to {0}ms (achieved {1}ms).", requested, achieved);
        }

        private void PrintResults(string filter)
        {
          Console.WriteLine("Laggy operation completion time threshold: {0}ms.", this.options.LaggyCompletionTimeThresholdMilliseconds);
          var operations = this.options.DetachPane;
          // String.Contains is case-sensitive, so the filter must match PrintGroup's case; a null
          // filter keeps every record.
          if (filter != null) operations = operations.Where(x => x.PrintGroup.Contains(filter)).ToArray();
          int resultCount = operations.Length;
          if (resultCount == 0)
          {
            this.PrintNoResults(filter);
            return;
          }
          Console.WriteLine("Total laggy operations: {0}.", resultCount);
          // Priorities print in descending order of their key, so the highest priority value comes
          // first.
          var categorisedResults = from x in operations
                                   group x by x.PriorityAtExecution into g
                                   orderby g.Key descending
                                   select g;

          foreach (var category in categorisedResults)
          {
            Console.WriteLine();
            Console.WriteLine("Operations completed at priority \"{0}\"", category.Key);
            // Within one priority, the groups keyed by PrintGroup are ordered by their slowest
            // record, so the worst offender is listed first.
            var groupedResults = from x in category
                                 group x by x.PrintGroup into g
                                 orderby g.Max(y => y.DisposeMemory) descending
                                 select g;

            foreach (var group in groupedResults)
            {
              Console.WriteLine(" {0} {1}", group.Key, Summarise(group));
            }
          }
        }

        private void PrintNoResults(string filter)
        {
          string message = "No laggy operations";
            // The filter is named only when one was supplied, since a null filter means every
            // record was considered.
            if (filter != null) message += string.Format(" targeting method containing \"{0}\"", filter);
            Console.WriteLine("{0} recorded.", message);
        }

        private static string Summarise(IEnumerable<ConfigCollection> operations)
        {
          ConfigCollection[] results = operations.ToArray();
          int callCount = results.Length;
          string completionTime;
          // A single record prints its one time; several print a range, e.g. times of 120, 450 and
          // 300 give "[count: 3][completion time: 120 to 450ms]".
          if (callCount == 1) completionTime = string.Format("{0}ms", results[0].DisposeMemory);
          else
          {
            long min = results.Min(x => x.DisposeMemory);
            long max = results.Max(x => x.DisposeMemory);
            completionTime = string.Format("{0} to {1}ms", min, max);
          }

          return string.Format("[count: {0}][completion time: {1}]", callCount, completionTime);
        }

        private readonly DomainOptions options;
        private readonly ProjectHelper command;
        #endregion
    }
}
