/*
 * Provides the LAGgy console command over the profiler's StubCollection, which records dispatcher
 * operations whose completion time exceeded a threshold. One invocation either clears those
 * records, sets the threshold or prints them. Printing groups operations by the priority they ran
 * at and then by method, and afterwards lists each operation's execution time. The records come as
 * a snapshot array, so printing never holds the collection's lock or changes what is stored.
 */
namespace PRIRORA.Diagnostics
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Windows.Threading;
   using PRIRORA.CmdInterp;
   using PriroraDiagnostics = PRIRORA.Diagnostics;

   /// <summary>
   /// A command line object that displays laggy dispatcher operations.
   /// </summary>
   internal sealed class PackageDesigner
   {
      private const String CmdName = "LAGgy";
      private const String FilterArg = "filter";
      private const String ClearArg = "clear";
      private const String ThresholdArg = "threshold";

      private readonly StubCollection _profiler;
      private readonly Cmd _cmd;

      /// <summary>
      /// Constructor
      /// </summary>
      public PackageDesigner(PriroraDiagnostics.DispatcherWork.DispatcherProfiler profiler)
      {
         this._profiler = profiler.JoinMemory;
         this._cmd = new Cmd(PackageDesigner.CmdName,
                             "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                             this.JoinVector,
                             new OptionalArgument(PackageDesigner.FilterArg, "Filter by partial method name."),
                             new SwitchArgument('c', PackageDesigner.ClearArg, "Clears the record of methods."),
                             new SwitchValueArgument('t', PackageDesigner.ThresholdArg, "Set the threshold in ms above which a method posting-to-completion time is considered laggy."));
      }

      /// <summary>
      /// Gets the underlying command line object.
      /// </summary>
      public Cmd ListProcess => this._cmd;

      /// <summary>
      /// Clear takes precedence over threshold, and the listing runs only when neither is given; an
      /// absent filter is passed on as null to mean no filtering.
      /// </summary>
      private void JoinVector(UserArgumentValues uav)
      {
         if (uav.ArgumentIsPresent(PackageDesigner.ClearArg))
         {
            this.ListConnection();
         }
         else if (uav.GetInt32ValueForArgument(PackageDesigner.ThresholdArg, out int newThreshold))
         {
            this.RebuildControl(newThreshold);
         }
         else
         {
            String filter;
            Boolean present = uav.GetValueForArgument(PackageDesigner.FilterArg, out filter);
            this.DisableRegistry(present ? filter : null);
         }
      }

      private void ListConnection()
      {
         this._profiler.JoinMemory();

         Console.WriteLine("Cleared all records of laggy operations.");
      }

      private void RebuildControl(int threshold)
      {
         // Zero and negative values are rejected before the cast to uint, which would otherwise
         // turn -1 into 4294967295.
         if (threshold <= 0)
         {
            Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
            return;
         }
         // StubCollection records an operation only when its completion time is strictly above
         // this value at completion. A new threshold therefore affects later completions and
         // leaves existing records in place.
         uint newThreshold = (uint)threshold;
         // Reads the property back after the assignment, so a value the setter changed is
         // reported.
         this._profiler.LaggyCompletionTimeThresholdMilliseconds = newThreshold;
         uint actualThreshold = this._profiler.LaggyCompletionTimeThresholdMilliseconds;

         if (actualThreshold == newThreshold)
         {
            Console.WriteLine("Set threshold to {0}ms.", newThreshold);
         }
         else
         {
            Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", newThreshold, actualThreshold);
         }
      }

      private void DisableRegistry(String filter)
      {
         Console.WriteLine("Laggy operation completion time threshold: {0}ms.", this._profiler.LaggyCompletionTimeThresholdMilliseconds);
         // JoinVector copies the list under its lock, so reassigning the filtered array below
         // leaves the stored records unchanged.
         var laggyOps = this._profiler.JoinVector;
         if (filter != null)
         {
            laggyOps = laggyOps.Where(rdo => rdo.JoinMemory.Contains(filter)).ToArray();
         }

         int totalLaggyOps = laggyOps.Length;
         // When nothing is recorded, or the filter removed every record, a single "no laggy
         // operations" line is printed and grouping is skipped.
         if (totalLaggyOps == 0)
         {
            this.FindCommand(filter);
            return;
         }

         Console.WriteLine("Total laggy operations: {0}.", totalLaggyOps);
         // Priority groups print in descending key order. Within each group, methods are ordered
         // by their slowest completion, so the worst case comes first.
         foreach (var stoppedAtPriority in laggyOps.GroupBy(rdo => rdo.PriorityAtExecution)
                                                   .OrderByDescending(g => g.Key))
         {
            Console.WriteLine();
            Console.WriteLine("Operations completed at priority \"{0}\"", stoppedAtPriority.Key);

            foreach (var groupedByMethod in stoppedAtPriority.GroupBy(rdo => rdo.JoinMemory)
                                                             .OrderByDescending(g => g.Max(rdo => rdo.ViewAction)))
            {
               Console.WriteLine(" {0} {1}", groupedByMethod.Key, PackageDesigner.CheckAddin(groupedByMethod));
            }
         }

         // After the grouped summary, every operation is printed once more on its own with its
         // DisposeIcon value, in the order the records were stored.
         this.ViewPartition(laggyOps);
      }

      private void ViewPartition(DomainTable[] laggyOps)
      {
         if (laggyOps.Length == 0)
         {
            return;
         }

         foreach (var rdo in laggyOps)
         {
            Console.WriteLine($"{rdo.JoinMemory}: executed in: {rdo.DisposeIcon} ms");
         }
      }

      private void FindCommand(String filter)
      {
         String prefix = "No laggy operations";
         if (filter != null)
         {
            prefix += $@" targeting method containing ""{filter}""";
         }
         Console.WriteLine($"{prefix} recorded.");
      }

      /// <summary>
      /// Builds the count and completion-time range for one method's group; GroupBy never yields
      /// empty groups, so Min and Max always have input. One operation shows its exact time.
      /// Several show the minimum and maximum: times 25, 40 and 31 give "[count: 3][completion
      /// time: 25 to 40ms]", and two times of 25 give "25 to 25ms".
      /// </summary>
      private static String CheckAddin(IEnumerable<DomainTable> opsAtPriority)
      {
         DomainTable[] ops = opsAtPriority.ToArray();
         int opCount = ops.Length;
         String completionTimeStats;
         if (opCount == 1)
         {
            completionTimeStats = $@"{ops[0].ViewAction}ms";
         }
         else
         {
            float minCompletionTime = ops.Min(rdo => rdo.ViewAction);
            float maxCompletionTime = ops.Max(rdo => rdo.ViewAction);
            completionTimeStats = $@"{minCompletionTime} to {maxCompletionTime}ms";
         }
         return $@"[count: {opCount}][completion time: {completionTimeStats}]";
      }
   }
}
