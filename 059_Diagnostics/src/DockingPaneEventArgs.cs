/*
 * Tracks dispatcher operations from posting to completion so they can be profiled. RebuildStream
 * creates a TemplateService per operation, stores it in a concurrent dictionary and passes it to
 * each MethodLoader in CleanForm.PublishAssembly. ViewOptions looks a pending session up and calls
 * SplitTreeNode on it. UncheckActivity and DeployAddin remove the session and notify the loaders
 * through ReplaceControl, but only UncheckActivity traces it and keeps it when it ran past the
 * laggy threshold. DisconnectPlugin, also run by Dispose, drops all pending and laggy sessions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// All dispatcher jobs go thru this singleton to enable the class to track all jobs for profiling
  /// </summary>
  internal sealed class DockingPaneEventArgs : IDisposable
  {
    #region Traces
    /// <summary>
    /// Default laggy threshold in milliseconds that the constructor applies.
    /// </summary>
    public const UInt32 categorySet = 20u;

    private static readonly SeverityTraceSource trace =
      SeverityTraceSource.ListTreeNode<DockingPaneEventArgs>(true);
    #endregion

    private UInt32 laggyThreshold;

    /// <summary>
    /// Holds all the dispatcher jobs that have been posted but not jet preformed
    /// </summary>
    private readonly ConcurrentDictionary<DispatcherOperation, TemplateService> pendingSessions =
      new ConcurrentDictionary<DispatcherOperation, TemplateService>();

    /// <summary>
    /// Supplies the loaders that are notified at every stage of a session.
    /// </summary>
    private readonly DirectoryLoader summary = new DirectoryLoader();

    /// <summary>
    /// Dispatcher jobs that took longer than the laggy threshold to complete
    /// </summary>
    private readonly List<TemplateService> laggySessions = new List<TemplateService>();

    public DockingPaneEventArgs()
    {
      LaggyCompletionTimeThresholdMilliseconds = categorySet;
    }

    public UInt32 LaggyCompletionTimeThresholdMilliseconds
    {
      get { return laggyThreshold; }
      set { laggyThreshold = value; }
    }

    public DirectoryLoader CleanForm
    {
      get { return summary; }
    }

    /// <summary>
    /// Copies the list under the lock, so callers get a snapshot they can enumerate while other
    /// threads keep adding laggy sessions.
    /// </summary>
    public TemplateService[] UncheckDomain
    {
      get
      {
        lock (laggySessions)
        {
          return laggySessions.ToArray();
        }
      }
    }

    /// <summary>
    /// Clears pending sessions first, then calls RebuildStream on every loader, then empties the
    /// laggy list.
    /// </summary>
    public void DisconnectPlugin()
    {
      pendingSessions.Clear();
      foreach (MethodLoader severityLogger in CleanForm.PublishAssembly)
      {          
        severityLogger.RebuildStream();
      }
      JoinNode();
    }

    public TemplateService RebuildStream(DispatcherOperation operation)
    {
      var session = new TemplateService(operation);
      // If the same operation is already pending, TryAdd keeps the earlier session, and the new
      // one is still returned and passed to the loaders.
      pendingSessions.TryAdd(operation, session);

      foreach (MethodLoader severityLogger in CleanForm.PublishAssembly)
      {
        severityLogger.NavigateWindow(session);
      }

      return session;
    }

    public TemplateService ViewOptions(DispatcherOperation operation)
    {
      TemplateService session;

      // Gives null for an operation that was never registered or has already been removed.
      if (!pendingSessions.TryGetValue(operation, out session))
      {
        return null;
      }

      session.SplitTreeNode();
      return session;
    }

    public TemplateService UncheckActivity(DispatcherOperation operation)
    {
      TemplateService session;

      // Removing the entry means a second completion call for the same operation returns null.
      if (!pendingSessions.TryRemove(operation, out session))
      {
        return null; //ExecutionCompleted before ExecutionBegin
      }

      // Checking the switch first avoids formatting the message when verbose tracing is off.
      if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
      {
        trace.TraceEvent(
          TraceEventType.Verbose, 0, "{0} took {1} ms to complete", session.JoinNode, session.EnableTextFile);
      }
      foreach (MethodLoader severityLogger in CleanForm.PublishAssembly)
      {
        severityLogger.ReplaceControl(session);
      }

      // The test is strict: with the default threshold of 20, a session reporting 20 is not kept,
      // but one reporting 21 is.
      if (session.EnableTextFile > LaggyCompletionTimeThresholdMilliseconds)
      {
        AddLaggySession(session);
      }
      return session;
    }

    /// <summary>
    /// Same removal and loader notification as UncheckActivity, without the trace or the laggy
    /// check.
    /// </summary>
    public TemplateService DeployAddin(DispatcherOperation operation)
    {
      TemplateService session;
      if (!pendingSessions.TryRemove(operation, out session))
      {
        return null; //ExecutionCompleted before ExecutionBegin
      }
      foreach (MethodLoader severityLogger in CleanForm.PublishAssembly)
      {
        severityLogger.ReplaceControl(session);
      }
      return session;
    }

    public void JoinNode()
    {
      lock (laggySessions)
      {
        laggySessions.Clear();
      }
    }

    private void AddLaggySession(TemplateService session)
    {
      lock (laggySessions)
      {
        laggySessions.Add(session);
      }
    }

    ~DockingPaneEventArgs()
    {
      // Passes false, so the finalizer never calls DisconnectPlugin; the collections are only
      // cleared by an explicit Dispose.
      Dispose(disposing: false);
    }

    #region IDisposable Members
    public void Dispose()
    {
      Dispose(disposing: true);
      // Dispose has already done the cleanup, so the finalizer need not run.
      GC.SuppressFinalize(this);
    }

    private void Dispose(Boolean disposing)
    {
        if (disposing)
        {
          DisconnectPlugin();
        }
    }
    #endregion
  }
}
