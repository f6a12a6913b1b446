/*
 * Tracks dispatcher operations from posting to completion or abort, keeps the ones slower than a
 * threshold, and passes each one to registered monitors. OperationsTracker keys a
 * DispatcherOperationInfo by its operation in a concurrent dictionary. OnPosted adds an entry,
 * OnPriorityChanged and OnStarted update it, and OnCompleted and OnAborted remove it and notify
 * the monitors. Events for operations that are not in the dictionary return null.
 * OperationMonitors keeps a copy-on-write array: writers replace it under a lock, and readers take
 * the current reference without locking.
 */
using System.Collections.Concurrent;
using System.Windows.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics;

namespace PRIRORA.Diagnostics
{
/// <summary>
/// A null array is the only empty state, and an array in use is never modified; each change
/// installs a new array.
/// </summary>
internal sealed class OperationMonitors
{
    private OperationMonitor[] monitors;
    public OperationMonitors()
    {
      lock (syncRoot)
      {
        monitors = null;
      }
    }
    private readonly object syncRoot = new object();
    public IEnumerable<OperationMonitor> All
    {
      get
      {
        // Reading the field once gives a stable snapshot, so a concurrent Add or Remove does not
        // change what a caller enumerates.
        var currentMonitors = monitors;
        return (currentMonitors != null) ? currentMonitors : Enumerable.Empty<OperationMonitor>();
      }
    }
    public OperationMonitor Find(string callOutDescription)
    {
      // Only ToolbarAttribute monitors are searched, matched by substring in FreeFile. The first
      // match is returned, or null if none matches.
      return All.OfType<ToolbarAttribute>().FirstOrDefault(monitor => monitor.FreeFile.Contains(callOutDescription));
    }
    public bool Add(string callOutDescription)
    {
      // Created outside the lock so that construction does not hold other writers.
      var newMonitor = new ToolbarAttribute(callOutDescription);
      lock (syncRoot)
      {
        if (monitors == null)
        {
          monitors = new OperationMonitor[] {newMonitor};
          return true;
        }
        else if (monitors.Any(monitor => monitor.Equals(newMonitor)))
        {
          return false;
        }
        else
        {
          // A new array is built rather than appending in place, so readers still holding the old
          // array are unaffected.
          var tmpList = monitors.ToList();
          tmpList.Add(newMonitor);
          monitors = tmpList.ToArray();
        }
      }
      return true;
    }
    public bool Remove(string callOutDescription)
    {
      lock (syncRoot)
      {
        if (monitors == null)
        {
          return false;
        }
        else
        {
          // Removes every monitor whose description contains the text, possibly several;
          // returns false if none matched.
          var selected = monitors.OfType<ToolbarAttribute>().Where(monitor => monitor.FreeFile.Contains(callOutDescription)).ToArray();
          if (selected.Length == 0)
          {
            return false;
          }
          var remaining = monitors.Except(selected).ToArray();
          // An empty result is stored as null, which keeps null as the only empty state.
          monitors = (remaining.Length > 0) ? remaining : null;
        }
      }
      return true;
    }
    public void Clear()
    {
      lock (syncRoot)
      {
        monitors = null;
      }
    }
}
/// <summary>
/// Each handler is called from the profiler's hook handlers. The dictionary allows concurrent
/// access, and the laggy list uses its own lock.
/// </summary>
internal sealed class OperationsTracker : IDisposable
{
    public const uint DefaultLaggyCompletionTimeThresholdMilliseconds = 20;
    private uint laggyCompletionTimeThresholdMilliseconds;
    private readonly ConcurrentDictionary<DispatcherOperation, DispatcherOperationInfo> trackedOperations =
      new ConcurrentDictionary<DispatcherOperation, DispatcherOperationInfo>();
    private readonly OperationMonitors monitors = new OperationMonitors();
    /// <summary>
    /// Guarded by locking on the list itself, both here and in every member that touches it.
    /// </summary>
    private readonly List<DispatcherOperationInfo> laggyOperations = new List<DispatcherOperationInfo>();
    public OperationsTracker()
    {
      this.LaggyCompletionTimeThresholdMilliseconds = DefaultLaggyCompletionTimeThresholdMilliseconds;
    }
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OperationsTracker");
    public uint LaggyCompletionTimeThresholdMilliseconds
    {
      get
      {
        return laggyCompletionTimeThresholdMilliseconds;
      }
      set
      {
        laggyCompletionTimeThresholdMilliseconds = value;
      }
    }
    public OperationMonitors Monitors => monitors;
    public DispatcherOperationInfo[] LaggyOperations
    {
      get
      {
        lock (laggyOperations)
        {
          // Returns a copy, so callers can enumerate it while hook threads keep adding.
          return laggyOperations.ToArray();
        }
      }
    }
    public void Reset()
    {
      // Operations still in flight are forgotten, so their later completion returns null and they
      // are neither timed nor marked laggy. Monitors stay registered; only their hit counts are
      // cleared.
      trackedOperations.Clear();
      foreach (var monitor in monitors.All)
      {
        monitor.ClearHits();
      }
      ClearLaggyOperations();
    }
    public DispatcherOperationInfo OnPosted(DispatcherOperation operation)
    {
      var result = new DispatcherOperationInfo(operation);
      // If the same operation is posted again, the first entry is kept. The new info is still
      // returned and passed to the monitors.
      trackedOperations.TryAdd(operation, result);
      foreach (var monitor in monitors.All)
      {
        monitor.OnOperationPosted(result);
      }
      return result;
    }
    public DispatcherOperationInfo OnPriorityChanged(DispatcherOperation operation)
    {
      PriroraAssert.Assert(operation != null);
      if (!trackedOperations.TryGetValue(operation, out DispatcherOperationInfo result))
      {
        return null;
      }
      result.Update();
      return result;
    }
    public DispatcherOperationInfo OnStarted(DispatcherOperation operation)
    {
      PriroraAssert.Assert(operation != null);
      if (!trackedOperations.TryGetValue(operation, out DispatcherOperationInfo result))
      {
        return null;
      }
      result.OnProcessingStarted();
      return result;
    }
    public DispatcherOperationInfo OnCompleted(DispatcherOperation operation)
    {
      PriroraAssert.Assert(operation != null);
      // Removing the entry means each operation is reported finished at most once, even if both
      // completion and abort arrive.
      if (!trackedOperations.TryRemove(operation, out DispatcherOperationInfo result))
      {
        return null;
      }
      if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
      {
        traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} took {1} ms to complete", result.Name, result.PendingToCompletedMilliseconds);
      }
      foreach (var monitor in monitors.All)
      {
        monitor.OnOperationFinished(result);
      }
      // The comparison is strictly greater: with the default 20, an operation taking 20 ms is not
      // laggy but one taking 21 ms is.
      if (result.PendingToCompletedMilliseconds > LaggyCompletionTimeThresholdMilliseconds)
      {
        AddLaggyOperation(result);
      }
      return result;
    }
    public DispatcherOperationInfo OnAborted(DispatcherOperation operation)
    {
      PriroraAssert.Assert(operation != null);
      if (!trackedOperations.TryRemove(operation, out DispatcherOperationInfo result))
      {
        return null;
      }
      // Aborted operations reach the monitors but are never counted as laggy.
      foreach (var monitor in monitors.All)
      {
        monitor.OnOperationFinished(result);
      }
      return result;
    }
    public void ClearLaggyOperations()
    {
      lock (laggyOperations)
      {
        laggyOperations.Clear();
      }
    }
    private void AddLaggyOperation(DispatcherOperationInfo operation)
    {
      PriroraAssert.Assert(operation != null);
      lock (laggyOperations)
      {
        laggyOperations.Add(operation);
      }
    }
    public void Dispose()
    {
      Dispose(true);
    }
    /// <summary>
    /// Disposing only resets the data; registered monitors remain in the monitor list.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        Reset();
      }
    }
}
/// <summary>
/// Counts an operation as a hit when its predicate accepts it at posting time. OnOperationFinished
/// does nothing here and is left for subclasses to override.
/// </summary>
internal class OperationMonitor
{
    private readonly Predicate<DispatcherOperationInfo> filter;
    public OperationMonitor(Predicate<DispatcherOperationInfo> filter)
    {
      this.filter = filter;
    }
    private Predicate<DispatcherOperationInfo> Filter => filter;
    private readonly List<StackTrace> hitStackTraces = new List<StackTrace>();
    /// <summary>
    /// Returns a copy taken under the lock, so callers are not affected by later hits.
    /// </summary>
    public IEnumerable<StackTrace> HitStackTraces { get { lock (hitStackTraces) { return hitStackTraces.ToArray(); } } }
    public virtual void OnOperationPosted(DispatcherOperationInfo operation)
    {
      if (Filter(operation))
      {
        RecordHit();
      }
    }
    public virtual void OnOperationFinished(DispatcherOperationInfo operation)
    {
    }
    private void RecordHit()
    {
      lock (hitStackTraces)
      {
        // Captures the current thread's stack during the posted notification, one trace per hit.
        hitStackTraces.Add(new StackTrace());
      }
    }
    public int HitCount { get { lock (hitStackTraces) { return hitStackTraces.Count; } } }
    public void ClearHits()
    {
      lock (hitStackTraces)
      {
        hitStackTraces.Clear();
      }
    }
    public override string ToString()
    {
      return string.Format("Operations monitor [hitcount: {0}]", HitCount);
    }
}
}
