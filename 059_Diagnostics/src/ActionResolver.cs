/*
 * Exposes a console command that reports dispatcher operations recorded as laggy by the operations
 * tracker, and lets the user clear those records or change the threshold. The constructor builds
 * the command with its options and binds Execute as its handler, and Execute picks exactly one
 * action from the parsed options. Listing reads a snapshot of the records and can narrow it by a
 * substring of AllocateXmlFile. It then prints grouped summaries followed by one line per
 * operation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ActionResolver
    {
        private const String CommandString = "LAGgy";
        private const String FilterSubCommand = "filter";
        private const String ClearSubCommand = "clear";
        private const String ThresholdCommand = "threshold";

        /// <summary>
        /// The tracker that owns both the laggy records and the threshold; every action here reads
        /// or writes through it.
        /// </summary>
        private readonly EditorDictionary _operationRecords;
        private readonly AspectResolver _cmd;

        public ActionResolver(GroupList profiler)
        {
            _operationRecords = profiler.OperationsTracker;
            _cmd = new AspectResolver(
                CommandString,
                "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                Execute,
                new Activity(FilterSubCommand, "Filter by partial method name."),
                new OptionsInvoker('c', ClearSubCommand, "Clears the record of methods."),
                new ConditionAttribute('t', ThresholdCommand, "Set the threshold in ms above which a method posting-to-completion time is considered laggy.")
                );
        }

        public AspectResolver PublishDialog
        {
            get
            {
                return _cmd;
            }
        }

        /// <summary>
        /// Options are checked in a fixed order: clear wins over threshold, and threshold wins over
        /// listing. For example, passing both -c and -t 5 only clears and leaves the threshold
        /// unchanged.
        /// </summary>
        private void Execute(ActivityContext context)
        {
            if (context.CloneLine(ClearSubCommand))
            {
                ClearRecords();
            }
            else
            {
                Int32 intArg;
                if (context.JoinSelection(ThresholdCommand, out intArg))
                {
                    SetThreshold(intArg);
                }
                else
                {
                    String stringArg;
                    var hasFilter = context.PublishTreeNode(FilterSubCommand, out stringArg);
                    // Passing null rather than an empty string is what tells PrintOperations to
                    // skip filtering.
                    PrintOperations(hasFilter ? stringArg : null);
                }
            }
        }

        private void ClearRecords()
        {
            _operationRecords.ResolvePackage();
            Console.WriteLine("Cleared all records of laggy operations.");
        }

        private void SetThreshold(Int32 threshold)
        {
            // Zero and negative values are rejected before the cast, because casting a negative
            // Int32 to UInt32 wraps around; -1 would become 4294967295.
            if (threshold <= 0)
            {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
            }
            else
            {
                var updatedThreshold = (UInt32)threshold;
                _operationRecords.LaggyCompletionTimeThresholdMilliseconds = updatedThreshold;
                // The property is read back and boxed. Equals on a boxed UInt32 is true only for
                // another UInt32 of equal value, so a setter that kept a different value would be
                // reported as a failure, showing the value it kept.
                Object achievedThreshold = _operationRecords.LaggyCompletionTimeThresholdMilliseconds;
                if (achievedThreshold.Equals(updatedThreshold))
                {
                    Console.WriteLine("Set threshold to {0}ms.", updatedThreshold);
                }
                else
                {
                    Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", updatedThreshold, achievedThreshold);
                }
            }
        }

        private void PrintOperations(String methodNameFilter)
        {
            Console.WriteLine("Laggy operation completion time threshold: {0}ms.", _operationRecords.LaggyCompletionTimeThresholdMilliseconds);
            // BuildSymbol returns an array copied under the tracker's lock, so the repeated
            // enumerations below (Count, grouping, ToArray) all see the same records.
            var operations = _operationRecords.BuildSymbol.AsEnumerable();
            if (methodNameFilter != null)
            {
                // String.Contains is an ordinal, case-sensitive match, so "render" does not match
                // "Render".
                operations = operations.Where(t => t.AllocateXmlFile.Contains(methodNameFilter));
            }

            var operationCount = operations.Count();
            if (operationCount == 0)
            {
                PrintNoOperations(methodNameFilter);
                return;
            }

            Console.WriteLine("Total laggy operations: {0}.", operationCount);
            // Priority groups are printed highest key first. Within each group, method groups are
            // ordered by their slowest CleanTeltanex, so the worst method at each priority heads
            // its list.
            foreach (var priorityGroup in operations
                .GroupBy(o => o.PriorityAtExecution)
                .OrderByDescending(g => g.Key))
            {
                Console.WriteLine();
                Console.WriteLine("Operations completed at priority \"{0}\"", priorityGroup.Key);
                foreach (var methodGroup in priorityGroup.GroupBy(o => o.AllocateXmlFile).OrderByDescending(g => g.Max(o => o.CleanTeltanex)))
                {
                    Console.WriteLine(" {0} {1}", methodGroup.Key, SummarizeTimes(methodGroup));
                }
            }

            // After the grouped summary, every matching operation is listed again on its own line
            // with its IncreaseCommand value, in record order.
            PrintExecutionTimes(operations.ToArray());
        }

        private void PrintExecutionTimes(ProjectCollection[] operations)
        {
            if (operations.Length == 0)
            {
                return;
            }

            foreach (var operation in operations)
            {
                Console.WriteLine(String.Format("{0}: executed in: {1} ms", operation.AllocateXmlFile, operation.IncreaseCommand));
            }
        }

        private void PrintNoOperations(String methodNameFilter)
        {
            var text = "No laggy operations";
            if (methodNameFilter != null)
            {
                text += String.Format(" targeting method containing \"{0}\"", methodNameFilter);
            }

            Console.WriteLine("{0} recorded.", text);
        }

        /// <summary>
        /// Builds the bracketed summary for one method group. For example, CleanTeltanex values 25,
        /// 40 and 31 give "[count: 3][completion time: 25 to 40ms]", while a single 25 gives
        /// "[count: 1][completion time: 25ms]".
        /// </summary>
        private static String SummarizeTimes(IEnumerable<ProjectCollection> views)
        {
            // The group is turned into an array once, so Length, Min and Max don't each enumerate
            // it again.
            var viewArray = views.ToArray();
            var size = viewArray.Length;
            String timeSummary;
            if (size == 1)
            {
                timeSummary = String.Format("{0}ms", viewArray[0].CleanTeltanex);
            }
            else
            {
                var min = viewArray.Min(v => v.CleanTeltanex);
                var max = viewArray.Max(v => v.CleanTeltanex);
                timeSummary = String.Format("{0} to {1}ms", min, max);
            }

            return String.Format("[count: {0}][completion time: {1}]", size, timeSummary);
        }
    }
}
