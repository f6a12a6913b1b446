/*
 * Passes network browsing events to the environments through one background worker. For each node
 * added, modified or removed event from the Browser, the node and the matching
 * NetworkActivityHandler call are wrapped as an activity and put on a FIFO queue. The worker
 * thread subscribes to these events, starts the browser and drains the queue; when it stops, it
 * stops the browser and unsubscribes. ResolveDockingPane starts the worker and replaces the thread
 * and cancellation source if it ran before. CheckMenuItem cancels the worker, and Dispose closes
 * the queue before it cancels.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace PRIRORA.TempestDante
{
  internal sealed class VectorTypeStubLoader : IDisposable
  {
    static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.BrowserActivityProcessor", true);

    readonly Browser browser;
    readonly TempestDanteEnvironment[] environments;
    /// <summary>
    /// Interface indices passed to Browser.Start; null when no explicit interface configuration
    /// exists.
    /// </summary>
    readonly int[] interfaceIndices;
    /// <summary>
    /// The event handlers add to this queue and the worker takes from it. The queue is never
    /// recreated, so activities left when a run is cancelled stay for the next run.
    /// </summary>
    readonly BlockingCollection<TreeNodeSerializerStubLoader> activityQueue = new BlockingCollection<TreeNodeSerializerStubLoader>(new ConcurrentQueue<TreeNodeSerializerStubLoader>());
    /// <summary>
    /// Replaced on restart, because a source that has been cancelled cannot be reset.
    /// </summary>
    CancellationTokenSource cancellation = new CancellationTokenSource();
    Thread networkActivityThread;
    /// <summary>
    /// Volatile because callers of start and stop write it and the worker loop reads it on another
    /// thread.
    /// </summary>
    volatile bool running;

    VectorTypeStubLoader(Browser browser, TempestDanteEnvironment[] environments, int[] interfaceIndices)
    {
      this.browser = browser;
      this.environments = environments;
      this.interfaceIndices = interfaceIndices;
      var thread = new Thread(NetworkActivityThreadCallback)
      {
        IsBackground = true,
        Name = "TempestDante.BrowserActivityProcessor.NetworkActivityThread"
      };
      networkActivityThread = thread;
    }

    /// <summary>
    /// Returns null only when the host set a blank NIC configuration. For example, with two
    /// configured interfaces, their names are traced joined by spaces and their two Index values
    /// become the browser's indices. With no configuration at all, the indices stay null.
    /// </summary>
    public static VectorTypeStubLoader RebuildImage(Browser browser, ViewDesignerStubLoader interfaceConfiguration, TempestDanteEnvironment[] environments)
    {
      int[] node;
      var options = interfaceConfiguration.ConfiguredInterfaces;
      if (options != null)
      {
        var managerInterfaces = options;
        var nicTokens = managerInterfaces.Select(keyValuePair => keyValuePair.Value).ToArray();
        Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Verbose, 0,
          "TempestDante.Browsing: browsing will use {0}.",
          ProcessEventArgsStubLoader.DetachBookmark(nicTokens.Select(manager => manager.Name), false, true, " "));
        node = nicTokens.Select(manager => manager.Index).ToArray();
      }
      else
      {
        if (interfaceConfiguration.HostEnvironmentSpecifiedConfiguration)
        {
          Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Information, 0,
            "TempestDante.Browsing: host environment specified a blank NIC configuration; browsing will not be undertaken.");
          return null;
        }
        Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Information, 0,
          "TempestDante.Browsing: explicit network interface configuration has not been carried out; browsing will use defaults.");
        node = null;
      }
      // The environments array is copied, so later changes to the caller's array do not reach the
      // worker.
      var broadcastServiceOffset = new VectorTypeStubLoader(browser, environments.ToArray(), node);
      return broadcastServiceOffset;
    }

    public bool ResolveDockingPane()
    {
      // A start while already running is refused with false.
      if (running) return false;

      // A thread that has ever started cannot start again. The old thread is joined first, unless
      // it is the current thread, since a thread cannot join itself. The join ensures its
      // StopBrowsing has unsubscribed the handlers before the new thread subscribes them again.
      if ((networkActivityThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
      {
        if (networkActivityThread != Thread.CurrentThread) networkActivityThread.Join();
        networkActivityThread = new Thread(NetworkActivityThreadCallback)
        {
          IsBackground = true,
          Name = "TempestDante.BrowserActivityProcessor.NetworkActivityThread"
        };
        cancellation = new CancellationTokenSource();
      }

      StoreEventArgsStubLoader.QuoteOptions(networkActivityThread);
      // Set before Start, so the worker loop does not read false and end at once.
      running = true;
      networkActivityThread.Start();
      return true;
    }

    public bool CheckMenuItem()
    {
      // This only requests cancellation and does not wait for the worker; the next
      // ResolveDockingPane does the join.
      if (!running) return false;

      cancellation.Cancel();
      running = false;
      return true;
    }

    void StartBrowsing()
    {
      browser.NodeAdded += OnNodeAdded;
      browser.NodeModified += OnNodeModified;
      browser.NodeRemoved += OnNodeRemoved;
      browser.Start(interfaceIndices);
    }

    void StopBrowsing()
    {
      browser.Stop();
      browser.NodeRemoved -= OnNodeRemoved;
      browser.NodeModified -= OnNodeModified;
      browser.NodeAdded -= OnNodeAdded;
    }

    void NetworkActivityThreadCallback()
    {
      StoreEventArgsStubLoader.QuoteOptions();

      try
      {
        StartBrowsing();

        try
        {
          // The outer loop re-enters the consuming enumeration if it ends without cancellation;
          // cancellation instead throws OperationCanceledException, which is caught below as a
          // normal stop.
          while (running && !NodeDictionaryStubLoader.ApplicationIsShuttingDown)
          {
            // Blocks until an activity arrives. Cancelling the token ends the wait with an
            // OperationCanceledException.
            foreach (var nodeActivity in activityQueue.GetConsumingEnumerable(cancellation.Token))
            {
              foreach (var itemSource in FunctionInfoStubLoader.DetachBookmark(environments, nodeActivity.DetachBookmark))
              {
                nodeActivity.UnregisterEditor(itemSource);
              }
            }
          }
        }
        finally
        {
          StopBrowsing();
        }
      }
      catch (Exception ex)
      {
        // A requested cancellation is the normal stop and is not traced. Any other exception ends
        // the worker after a critical trace.
        if (ex is OperationCanceledException && cancellation.IsCancellationRequested) return;
        traceSource.TraceEvent(TraceEventType.Critical, 0,
          "NetworkActivityThreadCallback encountered exception: {0}", ex);
      }
    }

    void EnqueueNodeActivity(NodeSpecification node, Action<TempestDanteEnvironment, NodeSpecification> notify)
    {
      // Activities that arrive after Dispose are dropped silently.
      if (activityQueue.IsAddingCompleted) return;

      try
      {
        activityQueue.Add(new TreeNodeSerializerStubLoader(node, notify));
      }
      catch (InvalidOperationException ex)
      {
        // Reached when adding completes between the IsAddingCompleted check and Add. The exception
        // is rethrown only if unhandled exceptions terminate the process.
        traceSource.TraceEvent(TraceEventType.Error, 0,
          "Failed to enqueue network activity for processing: " + ex.Message);
        if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
      }
    }

    void OnNodeAdded(object sender, NodeEventArgs e)
    {
      var specification = e.Node;
      EnqueueNodeActivity(specification,
        (environment, node) => environment.NetworkActivityHandler.ProcessNodeDetected(node));
    }

    void OnNodeModified(object sender, NodeEventArgs e)
    {
      var specification = e.Node;
      EnqueueNodeActivity(specification,
        (environment, node) => environment.NetworkActivityHandler.ProcessNodeModified(node));
    }

    void OnNodeRemoved(object sender, NodeEventArgs e)
    {
      var specification = e.Node;
      EnqueueNodeActivity(specification,
        (environment, node) =>
        {
          traceSource.TraceEvent(TraceEventType.Verbose, 0,
            "Notifying {0} of removal of {1}",
            environment, node);
          environment.NetworkActivityHandler.ProcessNodeRemoved(node);
        });
    }

    public void Dispose()
    {
      Dispose(true);
    }

    void Dispose(bool disposing)
    {
      if (!disposing) return;

      // The queue is closed first, so it stops accepting new activities before the worker is
      // cancelled.
      activityQueue.CompleteAdding();
      CheckMenuItem();
    }
  }
}
