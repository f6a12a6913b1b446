/*
 * Keeps the router's shadow routes in step with the Dante subscriptions of registered audio
 * destinations. DanteSubscriptionTracker listens to the registry's destination registrations, maps
 * each receive channel to its destination and re-raises the registrations as its own events.
 * SubscriptionTracker hooks each registered channel's SubscriptionChanged event, syncs it once at
 * registration, and later pushes changed destinations through a queue. SubscriptionRouteMatcher
 * turns a destination's current subscription into either dropped shadow routes or a new shadow
 * route, using the NetworkTracking helpers. DanteDestInDomain pairs a domain component with a
 * destination so the pair can be shown as a table row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

using Component = PRIRORA.SolraLor.Domains.Component;
using FacadeRxChannel = SolteRen.Routing.RxChannel;
using RxChannel = PRIRORA.DanteDotNet.Routing.RxChannel;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;

namespace PRIRORA.DanteRouting
{
  /// <summary>
  /// Exported as one shared MEF part, so every importer shares the same router and activity
  /// handler; it holds no per-call state.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class SubscriptionRouteMatcher
  {
    private readonly DanteIoRegistry registry_ = DanteIoRegistry.Instance;
    private readonly Router router_;
    /// <summary>
    /// May be null because the import allows a default, which is why every use goes through a null
    /// check.
    /// </summary>
    private readonly IHandlesDanteNetworkRoutingActivity activityHandler_;

    [ImportingConstructor]
    private SubscriptionRouteMatcher(
      Router router,
      [Import(AllowDefault = true)] IHandlesDanteNetworkRoutingActivity activityHandler)
    {
      router_ = router;
      activityHandler_ = activityHandler;
    }

    private static TraceSource Trace => DanteRoutingTraceSource.Trace;

    /// <summary>
    /// Runs UpdateRouterUsingCurrentSubscription for each destination the registry reports as
    /// subscribed to the given sources. It then logs how many updates ended with each Result value.
    /// </summary>
    public void RefreshAllRoutesFromSources(IDanteAudioSource[] audioSources)
    {
      PriroraAssert.Assert(audioSources != null, "audioSources != null");

      Trace.TraceEvent(TraceEventType.Information,
                       0,
                       "SubscriptionRouteMatcher.RefreshAllRoutesFromSources.");

      // ToArray runs every update right here, even when tracing is off, and makes the results safe
      // to read twice below.
      Result[] results =
        audioSources.GetSubscribedDests(registry_)
                    .Select(UpdateRouterUsingCurrentSubscription)
                    .ToArray();

      if (results.Length == 0)
        return;

      // The grouping string is built only when Information tracing is enabled, so it costs nothing
      // otherwise; three successes give a group such as "3 result: Success".
      if (Trace.Switch.ShouldTrace(TraceEventType.Information))
      {
        string groups =
          results.GroupBy(result => result)
                 .Select(group => string.Format("{0} result: {1}",
                                                group.Count(),
                                                group.Key))
                 .AsString(false, true, " ");

        Trace.TraceEvent(TraceEventType.Information,
                         0,
                         "SubscriptionRouteMatcher.RefreshAllRoutesFromSources {0}.",
                         groups);
      }
    }

    /// <summary>
    /// Reads the destination's subscription as a source and destination address pair. When it is
    /// unsubscribed, it drops the client's shadow routes in that domain; when it is validly
    /// subscribed, it records a shadow route matching the subscription. Any other result from the
    /// address lookup is returned unchanged.
    /// </summary>
    public Result UpdateRouterUsingCurrentSubscription(IDanteAudioDest danteAudioDest)
    {
      PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

      // The handler hears about a missing subscription before any routing work, even when no
      // routes end up being dropped.
      if (!danteAudioDest.IsSubscribed())
      {
        activityHandler_?.HandleNoSubscription(danteAudioDest);
      }

      Result result = danteAudioDest.GetAddressesEquivalentToSubscription(Trace, out Address source, out Address dest);

      switch (result)
      {
        case Result.SubscribedToNothing:
        {
          // A fully masked dest or a subscription that came back in the meantime leaves the routes
          // in place and returns SubscribedToNothing.
          if (!dest.IsFullyMasked && !danteAudioDest.IsSubscribed())
          {
            // the Dest says it has gone unsubscribed.
            if (!NetworkTracking.IsReadyForRouting(dest))
              return Result.Success;

            // Same client id as MakeSubscriptionShadowRoute uses, so the drop reaches the shadow
            // routes that method recorded for this dest.
            HostID clientId = NetworkTracking.GetClientId(dest);

            Dictionary<Route, Result> routeResult =
              router_.RoutingServer.DropAllShadowRoutesWithinDomain(
                dest,
                clientId,
                nameof(UpdateRouterUsingCurrentSubscription));

            // Nothing to drop counts as success and the handler is not told.
            if (routeResult.Count == 0)
              return Result.Success;

            activityHandler_?.HandleRoutesUnmade(routeResult, clientId);

            // Several routes may be dropped, but only the first entry's Result is returned to the
            // caller.
            return routeResult.First().Value;
          }
          return result;
        }
        case Result.Success:
        {
          // Returns Success without routing when either address's domain is not ready or the two
          // are already routed to each other.
          if (!router_.ShouldMakeRoute(source, dest))
          {
            Trace.TraceEvent(TraceEventType.Verbose,
                             0,
                             "{0} not making a new route ({1} to {2}) to match subscription.",
                             $"{nameof(SubscriptionRouteMatcher)}.{nameof(UpdateRouterUsingCurrentSubscription)}:",
                             source,
                             dest);
            return Result.Success;
          }
          Trace.TraceEvent(TraceEventType.Verbose,
                           0,
                           "{0} making Route ({1} to {2}) to match valid subscription.",
                           $"{nameof(SubscriptionRouteMatcher)}.{nameof(UpdateRouterUsingCurrentSubscription)}:",
                           source,
                           dest);

          Result recordResult = router_.MakeSubscriptionShadowRoute(source, dest, out Route route);
          // The handler is told about any route that came back, whatever recordResult says,
          // including the non-success outcomes that still return a route.
          if (route != null && activityHandler_ != null)
          {
            HostID clientId = NetworkTracking.GetClientId(dest);
            activityHandler_.HandleRouteReplaced(route, clientId);
          }
          return recordResult;
        }
        default:
          return result;
      }
    }
  }

  /// <summary>
  /// Extension helpers on Router that decide whether a subscription may be routed and that record
  /// the matching shadow route.
  /// </summary>
  internal static class NetworkTracking
  {
    private const ReplaceMode _replaceMode = ReplaceMode.ReplaceIdenticalOrSimilarRoutes;

    /// <summary>
    /// One behaviour shared by every recorded route: failures do not assert, identical or similar
    /// routes are replaced, and local routes are not displaced.
    /// </summary>
    private static readonly RoutingBehaviour _behaviour =
      new RoutingBehaviour(failurePolicy: FailurePolicy.DontAssertOnFailure,
                           replaceMode: _replaceMode,
                           displaceLocalRoutes: false);

    /// <summary>
    /// Both ends must be ready for routing and not yet routed to each other; the router argument
    /// only selects the extension syntax.
    /// </summary>
    public static bool ShouldMakeRoute(
      this Router router,
      Address source,
      Address dest)
    {
      if (!IsReadyForRouting(source))
        return false;

      if (!IsReadyForRouting(dest))
        return false;

      if (RouteDatabase.Instance.AreRoutedToEachOther(source, dest))
        return false;

      return true;
    }

    /// <summary>
    /// An address is ready only when its domain is known and that domain's layers include PHYSICAL.
    /// A missing domain returns false rather than throwing.
    /// </summary>
    public static bool IsReadyForRouting(Address address)
    {
      Domain domain = NetManager.Instance.Domains.GetDomain(address);
      if (domain == null)
        return false;

      if (!domain.Layers.HasBitFlag(Layers.PHYSICAL))
        return false;

      return true;
    }

    /// <summary>
    /// The client id is the host id of the address. The methods here always pass the dest address,
    /// so routes are recorded and dropped under the dest host.
    /// </summary>
    public static HostID GetClientId(Address address)
    {
      return address.HostID;
    }

    /// <summary>
    /// Records an audio shadow route from source to dest under the dest host's client id and logs
    /// the outcome by severity. The result and the parent route from RecordShadowRoute are passed
    /// back unchanged.
    /// </summary>
    public static Result MakeSubscriptionShadowRoute(
      this Router router,
      Address source,
      Address dest,
      out Route parentPath)
    {
      SeverityTraceSource severityTraceSource = DanteRoutingTraceSource.Trace;

      HostID clientId = GetClientId(dest);

      var specifier = new AddressedRoutesSpecifier(source, dest)
      {
        ClientId = clientId,
        Behaviour = _behaviour
      };

      Result result = router.RoutingServer.RecordShadowRoute(specifier, Signals.AUDIO, out parentPath);
      switch (result)
      {
        // An existing identical route is logged as information, not as an error.
        case Result.IdenticalRouteExists:
        {
          severityTraceSource.TraceEvent(TraceEventType.Information,
                                         0,
                                         "{0} Router already has route from {1} to {2}.",
                                         $"{nameof(DanteRouting)}.{nameof(NetworkTracking)}.{nameof(MakeSubscriptionShadowRoute)}:",
                                         source,
                                         dest);
          break;
        }
        // The route was made even though the client was not notified, so this is logged as
        // information, not as an error.
        case Result.NotifyFailedWhileUpdatingRoute:
        {
          severityTraceSource.TraceEvent(TraceEventType.Information,
                                         0,
                                         "{0} made equivalent Route {1} to {2} but Client could not be notified.",
                                         $"{nameof(DanteRouting)}.{nameof(NetworkTracking)}.{nameof(MakeSubscriptionShadowRoute)}:",
                                         source,
                                         dest);
          break;
        }
        // Success is logged at Verbose; every other result is logged at Error together with its
        // value.
        default:
        {
          if (result == Result.Success)
          {
            severityTraceSource.TraceEvent(TraceEventType.Verbose,
                                           0,
                                           "{0} routed {1} to {2} OK.",
                                           $"{nameof(DanteRouting)}.{nameof(NetworkTracking)}.{nameof(MakeSubscriptionShadowRoute)}:",
                                           source,
                                           dest);
          }
          else
          {
            severityTraceSource.TraceEvent(TraceEventType.Error,
                                           0,
                                           "{0} failed routing {1} to {2}: {3}.",
                                           $"{nameof(DanteRouting)}.{nameof(NetworkTracking)}.{nameof(MakeSubscriptionShadowRoute)}:",
                                           source,
                                           dest,
                                           result);
          }
          break;
        }
      }

      return result;
    }
  }

  /// <summary>
  /// Init component that ties destination registrations to subscription monitoring. It hands each
  /// subscription change to the queue so that routing updates are not run by the code that raised
  /// the event.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IDanteRoutingInitComponent))]
  internal sealed class SubscriptionTracker : IDanteRoutingInitComponent
  {
    private readonly PcDataQueue<IDanteAudioDest> queue_;
    private readonly DanteSubscriptionTracker danteTracker_;
    private readonly SubscriptionRouteMatcher tracker_;

    [ImportingConstructor]
    private SubscriptionTracker(
      SubscriptionRouteMatcher tracker)
    {
      // Reading Instance creates the tracker on first use, and only registrations raised after
      // that point reach it.
      danteTracker_ = DanteSubscriptionTracker.Instance;
      tracker_ = tracker;

      // Each queued destination is handed to HandleSubscriptionChangedWatch; the name built here
      // is used to identify the queue.
      queue_ =
        new PcDataQueue<IDanteAudioDest>($"{nameof(DanteRouting)}.{nameof(NetworkTracking)}.{nameof(SubscriptionTracker)}",
                                         Trace,
                                         HandleSubscriptionChangedWatch,
                                         ThreadPriority.Normal);

      // Both handlers are attached for the whole life of this shared part and are never detached.
      danteTracker_.WatchDeregistered += HandleSourceDeregistered;
      danteTracker_.WatchRegistered += HandleSourceRegistered;
    }

    private static TraceSource Trace => DanteRoutingTraceSource.Trace;

    private void StartMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
    {
      PriroraAssert.Assert(audioDest != null, "audioDest != null");

      Trace.TraceEvent(TraceEventType.Information,
                       0,
                       $"{nameof(SubscriptionTracker)}.{nameof(StartMonitoringSubscriptionChanges)}({{0}})",
                       audioDest);

      RxChannel rxChannel = audioDest.RxChannel;
      PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

      // Each call adds another handler, so Start and Stop must stay paired per destination to
      // avoid duplicate queue entries.
      rxChannel.SubscriptionChanged += HandleSubscriptionChanged;
    }

    private void StopMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
    {
      PriroraAssert.Assert(audioDest != null, "audioDest != null");

      Trace.TraceEvent(TraceEventType.Information,
                       0,
                       $"{nameof(SubscriptionTracker)}.{nameof(StopMonitoringSubscriptionChanges)}({{0}})",
                       audioDest);

      RxChannel rxChannel = audioDest.RxChannel;
      PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

      rxChannel.SubscriptionChanged -= HandleSubscriptionChanged;
    }

    private void HandleSourceRegistered(object _, RegistrationEventArgs<IDanteAudioDest> e)
    {
      IDanteAudioDest dest = e.Item;

      StartMonitoringSubscriptionChanges(dest);

      // This first sync runs on the registering thread, not through the queue, and its errors are
      // logged and swallowed like those of the queued updates.
      try
      {
        tracker_.UpdateRouterUsingCurrentSubscription(dest);
      }
      catch (Exception ex)
      {
        Trace.TraceEvent(TraceEventType.Error,
                         0,
                         "Encountered error handling registration of {0}: {1}",
                         dest,
                         ex.Message);
      }
    }

    /// <summary>
    /// Only detaches the change handler; routes already made for the destination are left as they
    /// are.
    /// </summary>
    private void HandleSourceDeregistered(object _, RegistrationEventArgs<IDanteAudioDest> e)
    {
      IDanteAudioDest dest = e.Item;

      StopMonitoringSubscriptionChanges(dest);
    }

    /// <summary>
    /// The sender is cast to the facade channel type and mapped back to its destination. A channel
    /// that is no longer tracked is ignored after GetDanteAudioDest logs it.
    /// </summary>
    private void HandleSubscriptionChanged(object source, EventArgs __)
    {
      IDanteAudioDest dest = danteTracker_.GetDanteAudioDest(((FacadeRxChannel) source));
      if (dest == null)
        return;

      // Enqueuing lets the event return at once; the routing update runs later in
      // HandleSubscriptionChangedWatch.
      queue_.Enqueue(dest);
    }

    /// <summary>
    /// Errors are logged by message only and swallowed, so one failing destination does not stop
    /// later queued updates.
    /// </summary>
    private void HandleSubscriptionChangedWatch(IDanteAudioDest audioDest)
    {
      try
      {
        tracker_.UpdateRouterUsingCurrentSubscription(audioDest);
      }
      catch (Exception ex)
      {
        Trace.TraceEvent(TraceEventType.Error,
                         0,
                         "Encountered error handling change of subscription at {0}: {1}",
                         audioDest,
                         ex.Message);
      }
    }
  }

  /// <summary>
  /// Lazily created singleton that mirrors the registry's destination registrations into a
  /// channel-to-destination map and re-raises them as WatchRegistered and WatchDeregistered.
  /// </summary>
  internal class DanteSubscriptionTracker
  {
    /// <summary>
    /// Lazy's default mode creates the instance once, even with concurrent first reads.
    /// </summary>
    private static readonly Lazy<DanteSubscriptionTracker> instance_ =
      new Lazy<DanteSubscriptionTracker>(() => new DanteSubscriptionTracker());

    /// <summary>
    /// Guarded by locking on itself, because lookups from subscription events and updates from
    /// registrations can happen together.
    /// </summary>
    private readonly Dictionary<FacadeRxChannel, IDanteAudioDest> destsByChannel_ =
      new Dictionary<FacadeRxChannel, IDanteAudioDest>();

    private DanteSubscriptionTracker()
    {
      DanteIoRegistry registry = DanteIoRegistry.Instance;

      registry.Dests.ItemsRegistered += HandleRegistered;
      registry.Dests.ItemDeregistered += HandleDeregistered;
    }

    private static TraceSource Trace => DanteRoutingTraceSource.Trace;

    /// <summary>
    /// The lock is held only for the lookup; the trace for an unknown channel is written after it
    /// is released.
    /// </summary>
    public IDanteAudioDest GetDanteAudioDest(FacadeRxChannel rxChannel)
    {
      lock (destsByChannel_)
      {
        if (destsByChannel_.TryGetValue(rxChannel, out IDanteAudioDest audioDest))
        {
          return audioDest;
        }
      }

      // The doubled braces leave a literal {0} in the interpolated string, which TraceEvent then
      // fills with the channel.
      Trace.TraceEvent(TraceEventType.Information,
                       0,
                       $"{nameof(DanteSubscriptionTracker)}.{nameof(GetDanteAudioDest)}: no domain known for dest {{0}}",
                       rxChannel);

      return null;
    }

    public static DanteSubscriptionTracker Instance => instance_.Value;

    private void StartMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
    {
      PriroraAssert.Assert(audioDest != null, "audioDest != null");

      RxChannel rxChannel = audioDest.RxChannel;
      PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

      Trace.TraceEvent(TraceEventType.Information,
                       0,
                       $"{nameof(DanteSubscriptionTracker)}.{nameof(StartMonitoringDanteDestSubscriptions)}({{0}})",
                       audioDest);

      // A second registration on the same channel overwrites the earlier destination.
      lock (destsByChannel_)
      {
        destsByChannel_[rxChannel] = audioDest;
      }

      // The event is raised after the map update and outside the lock, so SubscriptionTracker's
      // handlers can already find the destination.
      RaiseWatchRegistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
    }

    private void StopMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
    {
      RxChannel rxChannel = audioDest.RxChannel;
      PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

      lock (destsByChannel_)
      {
        // Removal happens only when the map still holds this same destination. This keeps a stale
        // deregistration from erasing a newer registration on the channel.
        if (destsByChannel_.TryGetValue(rxChannel, out IDanteAudioDest current) && Equals(current, audioDest))
        {
          destsByChannel_.Remove(rxChannel);
        }
      }

      // Raised even when nothing was removed, so watchers always detach their handler.
      RaiseWatchDeregistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
    }

    public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> WatchRegistered;

    private void RaiseWatchRegistered(RegistrationEventArgs<IDanteAudioDest> e)
    {
      WatchRegistered?.Invoke(this, e);
    }

    public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> WatchDeregistered;

    private void RaiseWatchDeregistered(RegistrationEventArgs<IDanteAudioDest> e)
    {
      WatchDeregistered?.Invoke(this, e);
    }

    /// <summary>
    /// One registration event can carry several addressed destinations, and each one is monitored
    /// in turn.
    /// </summary>
    private void HandleRegistered(object _, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
    {
      foreach (AddressedRoutable<IDanteAudioDest> addressedAudioDest in e.Item.All)
      {
        StartMonitoringDanteDestSubscriptions(addressedAudioDest.Routable);
      }
    }

    private void HandleDeregistered(object _, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
    {
      StopMonitoringDanteDestSubscriptions(e.Item.Routable);
    }
  }

  /// <summary>
  /// Read-only pairing of a domain component and a Dante destination, used as a row for the
  /// tabulator below.
  /// </summary>
  internal class DanteDestInDomain
  {
    private readonly Component domainComponent_;
    private readonly IDanteAudioDest danteAudioDest_;

    public DanteDestInDomain(Component domainComponent, IDanteAudioDest danteAudioDest)
    {
      domainComponent_ = domainComponent;
      danteAudioDest_ = danteAudioDest;
    }

    /// <summary>
    /// Builds the columns domain name, address, device, rx idx, chan name and sub. The last four
    /// are read from the destination's receive channel.
    /// </summary>
    public static Tabulator<DanteDestInDomain> CreateTabulator(DomainsManager domainsManager)
    {
      return new Tabulator<DanteDestInDomain>(
        new ColumnDefinition<DanteDestInDomain>("domain name",
                                                _ =>
                                                {
                                                  // The domain name is looked up from the component's
                                                  // address on each evaluation, using the given
                                                  // domains manager.
                                                  return
                                                    domainsManager.Lookup(
                                                      _.DomainComponent.Address);
                                                }),
        new ColumnDefinition<DanteDestInDomain>("address",
                                                _ => _.DomainComponent.Address),
        ColumnDefinition<DanteDestInDomain>.Build
          <RxChannel>("device",
                      _ => _.DanteAudioDest.RxChannel, _ => _.HostDevice),
        ColumnDefinition<DanteDestInDomain>.Build
          <RxChannel>("rx idx",
                      _ => _.DanteAudioDest.RxChannel, _ => _.Index),
        ColumnDefinition<DanteDestInDomain>.Build
          <RxChannel>("chan name",
                      _ => _.DanteAudioDest.RxChannel, _ => _.Name),
        ColumnDefinition<DanteDestInDomain>.Build
          <RxChannel>("sub",
                      _ => _.DanteAudioDest.RxChannel, _ => _.SubscriptionName));
    }

    public Component DomainComponent => domainComponent_;

    public IDanteAudioDest DanteAudioDest => danteAudioDest_;
  }
}
