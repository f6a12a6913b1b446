/*
 * Rebuilds server state for a destination after its channel subscription changes, and folds a
 * burst of changes into one rebuild. The constructor of this shared MEF part starts a background
 * worker and subscribes to DanteSubscriptionTracker's events. Those events attach or detach this
 * tracker's handler on each destination's RxChannel. A change maps the channel back to its
 * destination and schedules it. The worker polls every 100 ms and calls BatchBuildServer for each
 * destination whose settle time has passed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
  [Export(typeof(IDanteRoutingInitComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class SubscriptionTracker : IDanteRoutingInitComponent
  {
    /// <summary>
    /// A destination is built only after this long passes with no further change. A change at tick
    /// 10,000 is due at 12,000, but a second change at 11,500 moves it to 13,500.
    /// </summary>
    private const ulong SettleTimeMs = 2000;

    /// <summary>
    /// Due tick per destination, shared by the event handlers and the worker thread and always used
    /// under its own lock.
    /// </summary>
    private readonly Dictionary<IDanteAudioDest, ulong> pendingDests = new Dictionary<IDanteAudioDest, ulong>();
    private readonly DanteSubscriptionTracker danteSubscriptionTracker;
    private readonly TemplateResolverDirectoryManager subscriptionHandler;

    [ImportingConstructor]
    private SubscriptionTracker(TemplateResolverDirectoryManager handler)
    {
      this.danteSubscriptionTracker = DanteSubscriptionTracker.Instance;
      this.subscriptionHandler = handler;

      // The thread is marked background so its endless loop does not keep the process alive.
      var thread = new Thread(this.ProcessPendingChanges)
      {
        Name = "DanteRouting.NetworkTracking.SubscriptionTracker",
        IsBackground = true,
        Priority = ThreadPriority.BelowNormal
      };

      thread.Start();
      ThreadManager.Add(thread);

      this.danteSubscriptionTracker.DestDeregistered += this.OnDestDeregistered;
      this.danteSubscriptionTracker.DestRegistered += this.OnDestRegistered;
    }

    private static System.Diagnostics.TraceSource Tracer => DanteRoutingTraceSource.Trace;

    private void StartMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
    {
      PriroraAssert.Assert(audioDest != null, "audioDest != null");

      SubscriptionTracker.Tracer.TraceEvent(TraceEventType.Information, 0,
        "SubscriptionTracker.StartMonitoringSubscriptionChanges({0})", audioDest);

      var rxChannel = audioDest.RxChannel;
      PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
      rxChannel.SubscriptionChanged += this.OnSubscriptionChanged;
    }

    private void StopMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
    {
      PriroraAssert.Assert(audioDest != null, "audioDest != null");

      SubscriptionTracker.Tracer.TraceEvent(TraceEventType.Information, 0,
        "SubscriptionTracker.StopMonitoringSubscriptionChanges({0})", audioDest);

      var rxChannel = audioDest.RxChannel;
      PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
      rxChannel.SubscriptionChanged -= this.OnSubscriptionChanged;
    }

    private void ScheduleUpdate(IDanteAudioDest audioDest)
    {
      var dueTime = EnvironmentEx.TickCount64 + SubscriptionTracker.SettleTimeMs;

      lock (this.pendingDests) {
        // Overwriting the entry keeps one entry per destination and restarts its settle time.
        this.pendingDests[audioDest] = dueTime;
      }
    }

    private void ProcessPendingChanges()
    {
      ThreadManager.Add((string) null);

      while (true) {
        Thread.Sleep(100);
        IDanteAudioDest[] dueDests;

        lock (this.pendingDests) {
          var now = EnvironmentEx.TickCount64;
          // Due entries are copied and removed while the lock is held, then built after it is
          // released, so slow builds do not block handlers that schedule further changes.
          dueDests = (from entry in this.pendingDests
            where entry.Value <= now
            select entry.Key).ToArray();
          foreach (var dueDest in dueDests)
            this.pendingDests.Remove(dueDest);
        }

        if (dueDests.Length == 0)
          continue;

        foreach (var audioDest in dueDests) {
          // Each build stands alone. An exception is traced with its message and the loop moves
          // on, so the worker keeps running.
          try {
            this.subscriptionHandler.BatchBuildServer(audioDest);
          }
          catch (Exception ex) {
            SubscriptionTracker.Tracer.TraceEvent(TraceEventType.Error, 0,
              "Encountered error handling change of subscription at {0}: {1}", audioDest, ex.Message);
          }
        }
      }
    }

    private void OnDestRegistered(object sender, RegistrationEventArgs<IDanteAudioDest> e)
    {
      var audioDest = e.Item;
      this.StartMonitoringSubscriptionChanges(audioDest);
      // When ReplaceDomain returns true, the destination is built at once on the registering
      // thread, without the settle delay.
      if (ActionOptionsDirectoryManager.ReplaceDomain(audioDest))
        this.subscriptionHandler.BatchBuildServer(audioDest);
    }

    private void OnDestDeregistered(object sender, RegistrationEventArgs<IDanteAudioDest> e)
    {
      var audioDest = e.Item;
      this.StopMonitoringSubscriptionChanges(audioDest);
    }

    private void OnSubscriptionChanged(object sender, EventArgs e)
    {
      // A channel with no registered destination yields null and is ignored.
      var audioDest = this.danteSubscriptionTracker.GetDanteAudioDest((SolteRen.Routing.RxChannel) sender);
      if (audioDest != null)
        this.ScheduleUpdate(audioDest);
    }
  }
}
