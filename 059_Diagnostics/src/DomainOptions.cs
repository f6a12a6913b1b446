using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
  /// <summary>Reports invocation state transitions as defined in the current context of the dispatcher scope.</summary>
  internal sealed class DomainOptions : IDisposable
  {
    static readonly SeverityTraceSource _trace = new SeverityTraceSource("OperationsTracker", true);

    public const uint DefaultLaggyCompletionTimeThresholdMilliseconds = 20;

    public DomainOptions()
    {
      LaggyCompletionTimeThresholdMilliseconds = DefaultLaggyCompletionTimeThresholdMilliseconds;
    }

    uint _laggyCompletionTimeThresholdMilliseconds;
    /// <summary>If an operation takes longer to complete than this, it is recorded as a laggy completion.</summary>
    public uint LaggyCompletionTimeThresholdMilliseconds
    {
      get { return _laggyCompletionTimeThresholdMilliseconds; }
      set { _laggyCompletionTimeThresholdMilliseconds = value; }
    }

    /// <summary>Operations that are currently being tracked.</summary>
    readonly ConcurrentDictionary<DispatcherOperation, ConfigCollection> _monitoringByOperation = new ConcurrentDictionary<DispatcherOperation, ConfigCollection>();

    readonly VectorProvider _filter = new VectorProvider();
    public VectorProvider Filter { get { return _filter; } }

    readonly List<ConfigCollection> _laggyCompletions = new List<ConfigCollection>();
    public ConfigCollection[] LaggyCompletions { get { lock (_laggyCompletions) return _laggyCompletions.ToArray(); } }

    public void Reset()
    {
      _monitoringByOperation.Clear();
      foreach (IconFactory filter in _filter.JoinEmulator) filter.Reset();
      ClearLaggyCompletionsList();
    }

    public ConfigCollection OnInvocationStart(DispatcherOperation operation)
    {
      var monitoring = new ConfigCollection(operation);

      _monitoringByOperation.TryAdd(operation, monitoring);

      foreach (IconFactory filter in _filter.JoinEmulator)
        filter.OnInvocationStart(monitoring);

      return monitoring;
    }

    public ConfigCollection OnInvocationCompleted(DispatcherOperation operation)
    {
      ConfigCollection monitoring;
      if (!_monitoringByOperation.TryGetValue(operation, out monitoring)) return null;

      monitoring.SaveStream();
      return monitoring;
    }

    public ConfigCollection OnInvocationEnd(DispatcherOperation operation)
    {
      ConfigCollection monitoring;
      if (!_monitoringByOperation.TryRemove(operation, out monitoring)) return null;

#if TRACE
      if (_trace.Switch.ShouldTrace(TraceEventType.Verbose))
      _trace.TraceEvent(TraceEventType.Verbose, 0, "{0} took {1} ms to complete", monitoring.PrintGroup, monitoring.DisposeMemory);
#endif

      foreach (IconFactory filter in _filter.JoinEmulator)
        filter.OnInvocationEnd(monitoring);

      if (monitoring.DisposeMemory > LaggyCompletionTimeThresholdMilliseconds)
        AddLaggyCompletion(monitoring);

      return monitoring;
    }

    public ConfigCollection OnInvocationEndWithoutCompletion(DispatcherOperation operation)
    {
      ConfigCollection monitoring;
      if (!_monitoringByOperation.TryRemove(operation, out monitoring)) return null;

      foreach (IconFactory filter in _filter.JoinEmulator)
        filter.OnInvocationEnd(monitoring);

      //Don't otherwise track these operations

      return monitoring;
    }

    public void ClearLaggyCompletionsList()
    {
      lock (_laggyCompletions) _laggyCompletions.Clear();
    }

    void AddLaggyCompletion(ConfigCollection operation)
    {
      lock (_laggyCompletions) _laggyCompletions.Add(operation);
    }

    ~DomainOptions()
    {
      Dispose(false);
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      if (disposing)
        Reset();
    }
  }
}
