/*
 * Implements the LAGgy console command over the profiler's PluginHelper, which collects operations
 * whose completion time exceeded a threshold. _process performs one action per call, checked in
 * the order clear, set threshold, then list. The optional filter text is used only when listing.
 * Listing prints the current threshold, then groups a snapshot of laggy operations by execution
 * priority and then by target method, showing count and time range. It ends by printing every
 * operation on its own line. Setting the threshold writes the tracker's property and reads it back
 * to report the value that took effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Identifies performance-critical code sections.
    /// </summary>
    internal sealed class DialogEditor
    {
        #region Private Constants

        private const string _moduleName = "LAGgy";

        private const string _methodKeyword = "filter";
        private const string _clearKeyword = "clear";
        private const string _thresholdKeyword = "threshold";

        #endregion // Private Constants

        #region Private Fields

        private readonly PluginHelper _operationsTracker;
        private readonly StoreEditor _cmd;

        #endregion // Private Fields

        #region Constructors

        public DialogEditor(
            DatabaseInvoker profilerModule)
        {
            _operationsTracker = profilerModule.ReduceXmlFile;
            _cmd = new StoreEditor(_moduleName,
                                  "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                                  _process,
                                  new OutlineCollection(
                                      _methodKeyword,
                                      "Filter by partial method name."),
                                  new EditorStack('c',
                                                 _clearKeyword,
                                                 "Clears the record of methods."),
                                  new ClientDictionary(
                                      't', _thresholdKeyword,
                                      "Set the threshold in ms above which a method posting-to-completion time is considered laggy."));
        }

        #endregion // Constructors

        #region Public Properties

        public StoreEditor Cmd => _cmd;

        #endregion // Public Properties

        #region Private Methods

        private void _process(
            ImageType commands)
        {
            // Clearing takes precedence, so a command with both the clear switch and a threshold
            // only clears.
            if (commands.AddDrive(_clearKeyword))
            {
                _clearOperations();
                return;
            }

            int threshold;
            // When a threshold is given nothing is listed and any filter is ignored.
            if (commands.ExtractNetwork(_thresholdKeyword, out threshold))
            {
                _setThreshold(threshold);
                return;
            }

            string method;
            var methodProvided = commands.FreeClient(_methodKeyword, out method);
            _printOperations(methodProvided
                                 ? method
                                 : null);
        }

        private void _clearOperations()
        {
            _operationsTracker.ClearLaggyOperations();

            Console.WriteLine("Cleared all records of laggy operations.");
        }

        private void _setThreshold(
            int threshold)
        {
            // Zero and negatives are rejected before the cast, since a negative int converted to
            // uint would wrap to a huge value, e.g. -1 becomes 4294967295.
            if (threshold <= 0)
            {
                Console.WriteLine(
                    "Invalid threshold; must be greater than or equal to 1ms.");
                return;
            }

            var thresholdMilliseconds = (uint)threshold;
            // The property is read back after the assignment, so a value the setter changed is
            // reported.
            _operationsTracker.LaggyCompletionTimeThresholdMilliseconds = thresholdMilliseconds;
            var achievedThresholdMilliseconds =
                _operationsTracker.LaggyCompletionTimeThresholdMilliseconds;
            if (achievedThresholdMilliseconds == thresholdMilliseconds)
            {
                Console.WriteLine("Set threshold to {0}ms.",
                                  thresholdMilliseconds);
            }
            else
            {
                Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).",
                                  thresholdMilliseconds,
                                  achievedThresholdMilliseconds);
            }
        }

        private void _printOperations(
            string method)
        {
            Console.WriteLine("Laggy operation completion time threshold: {0}ms.",
                              _operationsTracker.LaggyCompletionTimeThresholdMilliseconds);

            // The getter returns a copy taken under the tracker's lock, so the filtering and
            // grouping below work on a fixed snapshot while new laggy operations keep arriving.
            var ops = _operationsTracker.LaggyCompletedOps;
            if (method != null)
            {
                // String.Contains is an ordinal, case-sensitive match, so "render" does not match
                // "Render".
                ops = ops.Where(op => op.ReduceDialog.Contains(method)).ToArray();
            }

            var opsCount = ops.Length;
            if (opsCount == 0)
            {
                _printNoOpsFound(method);
                return;
            }

            Console.WriteLine("Total laggy operations: {0}.", opsCount);
            // Groups come out with higher DispatcherPriority values first, which WPF uses for more
            // urgent work.
            foreach (var prioGroup in _getOperationsGroupedByPriority(ops))
            {
                Console.WriteLine();
                Console.WriteLine("Operations completed at priority \"{0}\"",
                                  prioGroup.Key);
                foreach (var targetGroup in _getOperationsGroupedByTarget(prioGroup))
                {
                    // Each line shows the target method, the number of its laggy operations at
                    // this priority and their completion time range.
                    Console.WriteLine(" {0} {1}", targetGroup.Key, _formatCompletionTimes(targetGroup));
                }
            }

            // After the grouped summary every operation is printed again individually, in snapshot
            // order.
            _listOperations(ops);
        }

        private void _listOperations(
            ConnectionSet[] ops)
        {
            if (ops.Length == 0)
            {
                return;
            }

            foreach (var op in ops)
            {
                // This line shows AddEditor, not the SplitPlugin value used in the grouped
                // summary.
                Console.WriteLine($"{op.ReduceDialog}: executed in: {op.AddEditor} ms");
            }
        }

        private void _printNoOpsFound(
            string method)
        {
            var noOpsStr = "No laggy operations";
            if (method != null)
            {
                // Adding the filter text makes clear that an empty result may be due to the
                // filter.
                noOpsStr += $" targeting method containing \"{method}\"";
            }

            Console.WriteLine("{0} recorded.", noOpsStr);
        }

        private static IEnumerable<IGrouping<string, ConnectionSet>>
            _getOperationsGroupedByTarget(
                IEnumerable<ConnectionSet> ops)
        {
            // Targets are ordered by their slowest operation, so a method with one 90ms operation
            // is listed before one whose operations took 30 to 60ms.
            return ops.GroupBy(op => op.ReduceDialog)
                      .OrderByDescending(targetGroup =>
                                     targetGroup.Max(op => op.SplitPlugin));
        }

        private static IEnumerable<IGrouping<DispatcherPriority, ConnectionSet>>
            _getOperationsGroupedByPriority(
                IEnumerable<ConnectionSet> ops)
        {
            return ops.GroupBy(op => op.PriorityAtExecution)
                      .OrderByDescending(prioGroup => prioGroup.Key);
        }

        private static string _formatCompletionTimes(
            IEnumerable<ConnectionSet> ops)
        {
            // Materialized once so the count, minimum and maximum do not each re-enumerate the
            // group.
            var opsArray = ops.ToArray();
            var opCount = opsArray.Length;
            string completionTimeString;
            // GroupBy never yields an empty group. For example, one 30ms operation gives "[count:
            // 1][completion time: 30ms]", and operations of 25 and 40ms give "[count:
            // 2][completion time: 25 to 40ms]".
            if (opCount == 1)
            {
                completionTimeString = $"{opsArray[0].SplitPlugin}ms";
            }
            else
            {
                var minCompletionTime = opsArray.Min(op => op.SplitPlugin);
                var maxCompletionTime = opsArray.Max(op => op.SplitPlugin);
                completionTimeString = $"{minCompletionTime} to {maxCompletionTime}ms";
            }

            return $"[count: {opCount}][completion time: {completionTimeString}]";
        }

        #endregion // Private Methods
    } // DialogEditor
} // Diagnostics
