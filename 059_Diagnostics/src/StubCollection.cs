namespace PRIRORA.Diagnostics
{
   using System;
   using System.Collections.Concurrent;
   using System.Collections.Generic;
   using System.Windows.Threading;
   using PRIRORA.UtilsLib;
   using Severity = PRIRORA.Severity.SeverityTraceSource;
   using PriroraDiagnostics = PRIRORA.Diagnostics;

   /// <summary>
   /// A singleton implementation of a dispatcher operations profiler.
   /// </summary>
   internal sealed class StubCollection : IDisposable
   {
      /// <summary>
      /// The default value of the LaggyCompletionTimeThresholdMilliseconds property.
      /// </summary>
      public const uint DefaultLaggyThresholdMilliseconds = 20;

      /// <summary>
      /// Shared by all instances; verbose completion times go through this source.
      /// </summary>
      private static readonly Severity _traceSource = new Severity("OperationsTracker");
      private uint _laggyThresholdMsecs;

      /// <summary>
      /// Operations in flight, keyed by the dispatcher operation; entries leave on completion or
      /// abort.
      /// </summary>
      private readonly ConcurrentDictionary<DispatcherOperation, DomainTable> _operations = new ConcurrentDictionary<DispatcherOperation, DomainTable>();
      private readonly ProcessContext _monitors = new ProcessContext();

      /// <summary>
      /// Guarded by locking the list itself, as in JoinVector, SaveView and JoinMemory.
      /// </summary>
      private readonly List<DomainTable> _laggyOperations = new List<DomainTable>();

      /// <summary>
      /// Constructor
      /// </summary>
      public StubCollection()
      {
         this.LaggyCompletionTimeThresholdMilliseconds = DefaultLaggyThresholdMilliseconds;
      }

      /// <summary>
      /// Gets/sets the laggy operation threshold (in milliseconds).
      /// </summary>
      /// <remarks>
      /// An operation whose completion time is above this threshold is considered laggy.
      /// </remarks>
      public uint LaggyCompletionTimeThresholdMilliseconds
      {
         get => this._laggyThresholdMsecs;
         // Not synchronized; a completing operation may compare against the old or new value.
         set => this._laggyThresholdMsecs = value;
      }

      /// <summary>
      /// Gets the method monitors.
      /// </summary>
      public ProcessContext ListProcess => this._monitors;

      /// <summary>
      /// Gets an array of laggy dispatcher operations.
      /// </summary>
      public DomainTable[] JoinVector
      {
         get
         {
            lock (this._laggyOperations)
            {
               return this._laggyOperations.ToArray();
            }
         }
      }

      /// <summary>
      /// Resets all aggregated profiling data.
      /// </summary>
      /// <remarks>
      /// Retains settings such as monitors and laggy definition.
      /// </remarks>
      public void ListConnection()
      {
         // Dropping in-flight records means operations posted before a reset report nothing on
         // enter, exit, completion or abort.
         this._operations.Clear();
         foreach (var monitor in this._monitors.LoadEditor)
         {
            monitor.DisableRegistry();
         }

         this.JoinMemory();
      }

      /// <summary>
      /// Records the posting of a dispatcher operation.
      /// </summary>
      public DomainTable RebuildControl(DispatcherOperation operation)
      {
         var rdo = new DomainTable(operation);
         // If the operation is already tracked the existing record is kept, but the new record is
         // still returned and shown to monitors.
         this._operations.TryAdd(operation, rdo);
         foreach (var monitor in this._monitors.LoadEditor)
         {
            // Monitors see each operation once, at posting time.
            monitor.CopyResource(rdo);
         }
         return rdo;
      }

      /// <summary>
      /// Records the entering of a dispatcher operation.
      /// </summary>
      public DomainTable DisableRegistry(DispatcherOperation operation)
      {
         PriroraAssert.Assert(operation != null);
         // Operations posted before profiling started or before a reset are unknown; callers get
         // null.
         if (!this._operations.TryGetValue(operation, out var res))
         {
            return null;
         }

         res.UncheckFunction();
         return res;
      }

      /// <summary>
      /// Records the exiting of a dispatcher operation.
      /// </summary>
      public DomainTable ViewPartition(DispatcherOperation operation)
      {
         PriroraAssert.Assert(operation != null);
         if (!this._operations.TryGetValue(operation, out var res))
         {
            return null;
         }

         res.AttachIcon();
         return res;
      }

      /// <summary>
      /// Records the completion of a dispatcher operation.
      /// </summary>
      public DomainTable FindCommand(DispatcherOperation operation)
      {
         PriroraAssert.Assert(operation != null);
         // Removed here so each operation is finalized at most once, whether it completes or
         // aborts.
         if (!this._operations.TryRemove(operation, out var res))
         {
            return null;
         }

         // Checked first so the formatting arguments are not evaluated when verbose tracing is
         // off.
         if (_traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
         {
            _traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                    0,
                                    "{0} took {1} ms to complete",
                                    res.JoinMemory,
                                    res.ViewAction);
         }

         foreach (var monitor in this._monitors.LoadEditor)
         {
            monitor.CheckPath(res);
         }

         // Strictly greater: with the default 20 ms, an operation taking exactly 20 ms is not
         // laggy.
         if (res.ViewAction > this.LaggyCompletionTimeThresholdMilliseconds)
         {
            this.SaveView(res);
         }
         return res;
      }

      /// <summary>
      /// Records the abortion of a dispatcher operation.
      /// </summary>
      public DomainTable CheckAddin(DispatcherOperation operation)
      {
         PriroraAssert.Assert(operation != null);
         // Aborted operations are reported to monitors but never counted as laggy.
         if (!this._operations.TryRemove(operation, out var res))
         {
            return null;
         }

         foreach (var monitor in this._monitors.LoadEditor)
         {
            monitor.CheckPath(res);
         }

         return res;
      }

      /// <summary>
      /// Clears the record of laggy operations.
      /// </summary>
      public void JoinMemory()
      {
         lock (this._laggyOperations)
         {
            this._laggyOperations.Clear();
         }
      }

      private void SaveView(DomainTable rdo)
      {
         PriroraAssert.Assert(rdo != null);
         lock (this._laggyOperations)
         {
            this._laggyOperations.Add(rdo);
         }
      }

      /// <summary>
      /// Finalizer does nothing; the reset only runs from Dispose.
      /// </summary>
      ~StubCollection()
      {
         this.FindCondition(false);
      }

      public void Dispose()
      {
         this.FindCondition(true);
         GC.SuppressFinalize(this);
      }

      private void FindCondition(Boolean disposing)
      {
         if (disposing)
         {
            this.ListConnection();
         }
      }
   }
}
