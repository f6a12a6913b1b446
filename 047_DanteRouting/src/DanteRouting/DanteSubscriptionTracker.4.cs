/*
 * Keeps one process-wide map from each receive channel to its registered audio destination, fed by
 * the Dante IO registry's destination events. A registered batch stores each destination under its
 * RxChannel and then raises DestRegistered. A deregistration removes the entry and raises
 * DestDeregistered. SubscriptionTracker listens to these events to watch channels, and calls
 * GetDanteAudioDest to map a channel back to its destination. Every access to the map locks the
 * dictionary itself, and the events are raised outside that lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SolteRen.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
  internal class DanteSubscriptionTracker
  {
    /// <summary>
    /// Lazy in its default thread-safety mode builds the tracker once, on first use of Instance, so
    /// the constructor subscribes to the registry only once.
    /// </summary>
    private static readonly Lazy<DanteSubscriptionTracker> instance = new Lazy<DanteSubscriptionTracker>(
      () => new DanteSubscriptionTracker());

    /// <summary>
    /// Holds one destination per channel, so a later registration for the same channel overwrites
    /// the earlier one.
    /// </summary>
    private readonly Dictionary<RxChannel, IDanteAudioDest> destsByChannel =
      new Dictionary<RxChannel, IDanteAudioDest>();

    private DanteSubscriptionTracker()
    {
      var registry = DanteIoRegistry.Instance;
      registry.Dests.ItemsRegistered += this.OnDestsRegistered;
      registry.Dests.ItemDeregistered += this.OnDestDeregistered;
    }

    private static System.Diagnostics.TraceSource Tracer => DanteRoutingTraceSource.Trace;

    public IDanteAudioDest GetDanteAudioDest(RxChannel rxChannel)
    {
      lock (this.destsByChannel)
      {
        if (this.destsByChannel.TryGetValue(rxChannel, out var audioDest)) {
          return audioDest;
        }
      }

      // A miss is traced and returned as null, and callers must check for it.
      DanteSubscriptionTracker.Tracer.TraceEvent(TraceEventType.Information, 0,
        "DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}", rxChannel);
      return null;
    }

    public static DanteSubscriptionTracker Instance => DanteSubscriptionTracker.instance.Value;

    private void StartMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
    {
      PriroraAssert.Assert(audioDest != null, "audioDest != null");

      var rxChannel = audioDest.RxChannel;
      PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

      DanteSubscriptionTracker.Tracer.TraceEvent(TraceEventType.Information, 0,
        "DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})", audioDest);

      lock (this.destsByChannel) {
        this.destsByChannel[rxChannel] = audioDest;
      }

      // The map is updated before the event fires, so a handler that looks up this channel already
      // finds the new destination.
      this.RaiseDestRegistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
    }

    private void StopMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
    {
      var rxChannel = audioDest.RxChannel;
      PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
      lock (this.destsByChannel) {
        // The entry is removed only when the stored destination is this one, so a stale
        // deregistration cannot drop a newer destination on the same channel. DestDeregistered is
        // raised either way.
        if (this.destsByChannel.TryGetValue(rxChannel, out var current) && Equals(current, audioDest)) {
          this.destsByChannel.Remove(rxChannel);
        }
      }

      this.RaiseDestDeregistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
    }
    public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestRegistered;

    private void RaiseDestRegistered(RegistrationEventArgs<IDanteAudioDest> e)
    {
      // Copying the delegate first means a handler removed on another thread between the null
      // check and the call cannot cause a null invocation.
      var handler = this.DestRegistered;
      handler?.Invoke(this, e);
    }
    public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestDeregistered;

    private void RaiseDestDeregistered(RegistrationEventArgs<IDanteAudioDest> e)
    {
      var handler = this.DestDeregistered;
      handler?.Invoke(this, e);
    }

    private void OnDestsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
    {
      foreach (var addressedDest in e.Item.All)
        this.StartMonitoringDanteDestSubscriptions(addressedDest.Routable);
    }

    private void OnDestDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
    {
      this.StopMonitoringDanteDestSubscriptions(e.Item.Routable);
    }
  }
}
