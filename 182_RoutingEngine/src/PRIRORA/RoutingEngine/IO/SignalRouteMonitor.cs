using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.RoutingEngine.IO
{
  /// <summary>
  /// Monitors the registration of sources and destinations for routers.
  /// </summary>
  /// <remarks>
  /// <para>
  /// You can look up monitors for a specific source or destination. When a route
  /// is made or unmade, the monitors of its source and destination broadcast their routes.
  /// </para>
  /// </remarks>
  public class SignalRouteMonitor<TSource, TDest> where TSource : class, IRoutable where TDest : class, IRoutable
  {
    private readonly SeverityTraceSource trace;
    private readonly RoutableIORegistry<TSource, TDest> registries;
    private readonly Dictionary<TDest, DomainRoutesMonitor<TDest>> destMonitors =
      new Dictionary<TDest, DomainRoutesMonitor<TDest>>();
    private readonly Dictionary<TSource, DomainRoutesMonitor<TSource>> sourceMonitors = new Dictionary<TSource, DomainRoutesMonitor<TSource>>();
    /// <summary>
    /// NoRecursion: a subclass Handle* hook runs while the write lock is held, so it must not call
    /// GetInputRouteMonitor or GetOutputRouteMonitor or it will throw.
    /// </summary>
    private readonly ReaderWriterLockSlim monitorLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

    public SignalRouteMonitor(RoutableIORegistry<TSource, TDest> registries, SeverityTraceSource trace)
    {
      this.registries = registries;
      this.trace = trace;

      // Subscribing in the constructor means only registrations raised after construction get a
      // monitor; routables registered earlier have none until they are registered again.
      Registries.Sources.ItemsRegistered += OnSourcesRegistered;
      Registries.Sources.ItemDeregistered += OnSourceDeregistered;

      Registries.Dests.ItemsRegistered += OnDestsRegistered;
      Registries.Dests.ItemDeregistered += OnDestDeregistered;

      // Handlers stay attached to the router singleton, which keeps this instance reachable for as
      // long as that server lives.
      Router.Instance.RoutingServer.RouteMade += RoutingServer_RouteMade;
      Router.Instance.RoutingServer.RouteUnmade += RoutingServer_RouteUnmade;
    }

    protected SeverityTraceSource Trace => trace;

    public RoutableIORegistry<TSource, TDest> Registries => registries;

    protected ReaderWriterLockSlim Lock => monitorLock;

    /// <summary>
    /// Retrieves a <see cref="DomainRoutesMonitor{TRoutable}"/> which monitors
    /// routes and routables for a specific input.
    /// </summary>
    /// <param name="dest">The input to retrieve a monitor for.</param>
    public DomainRoutesMonitor<TDest> GetInputRouteMonitor(TDest dest)
    {
      PriroraAssert.Assert(dest != null, "dest is null");
      using(Lock.Read())
      {
        DomainRoutesMonitor<TDest> result;
        // A miss is logged and null is returned; callers must cope with null.
        if(!destMonitors.TryGetValue(dest, out result))
          Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to find monitoring object for routes into {0}.",
            dest);
        return result;
      }
    }

    /// <summary>
    /// Retrieves a <see cref="DomainRoutesMonitor{TRoutable}"/> which monitors
    /// routes and routables for a specific source
    /// </summary>
    /// <param name="source">The source to retrieve a monitor for.</param>
    public DomainRoutesMonitor<TSource> GetOutputRouteMonitor(TSource source)
    {
      PriroraAssert.Assert(source != null, "source is null");
      using(Lock.Read())
      {
        DomainRoutesMonitor<TSource> result;
        if(!sourceMonitors.TryGetValue(source, out result))
          Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to find monitoring object for routes from {0}.",
            source);
        return result;
      }
    }

    /// <summary>
    /// Called when a source is registered with the router.
    /// </summary>
    /// <param name="source">The source that has been registered.</param>
    protected virtual void HandleSourceRegistered(TSource source)
    {
    }

    /// <summary>
    /// Called when a source has been removed from the router.
    /// </summary>
    /// <param name="source">The source that is no longer registered.</param>
    protected virtual void HandleSourceDeregistered(TSource source)
    {
    }

    /// <summary>
    /// Called when a destination has been added to the router.
    /// </summary>
    /// <param name="dest">The destination that has been registered.</param>
    protected virtual void HandleDestRegistered(TDest dest)
    {
    }

    /// <summary>
    /// Called when a destination has been removed from the Router.
    /// </summary>
    /// <param name="dest">The destination that is no longer registered.</param>
    protected virtual void HandleDestDeregistered(TDest dest)
    {
    }

    /// <summary>
    /// Each end is looked up by address; an end with no registered routable, or with no monitor, is
    /// skipped, so one missing end never stops the other from broadcasting.
    /// </summary>
    private void BroadcastRoutesFor(Route route)
    {
      // The second out value of GetByAddress is not needed here; both lookups share it.
      int x;
      var dest = Registries.Dests.GetByAddress(route.Destination.Address, out x);
      if(dest != null)
        GetInputRouteMonitor(dest)?.BroadcastRoutes();
      var source = Registries.Sources.GetByAddress(route.Source.Address, out x);
      if(source != null)
        GetOutputRouteMonitor(source)?.BroadcastRoutes();
    }

    private void OnSourcesRegistered(object sender, RegistrationEventArgs<AddressedRoutables<TSource>> e)
    {
      foreach(var registration in e.Item.All)
      {
        var source = registration.Routable;
        // The write lock is taken per registration, so readers may run between items of one batch
        // and see it partly applied.
        using(Lock.Write())
        {
          // Indexer assignment, not Add: registering the same routable twice replaces its monitor
          // instead of throwing.
          sourceMonitors[source] = new DomainRoutesMonitor<TSource>(registration);
          // Runs inside the write lock so a reader never sees the map entry without the subclass
          // having handled it.
          HandleSourceRegistered(source);
        }
      }
    }

    private void OnSourceDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<TSource>> e)
    {
      var source = e.Item.Routable;
      using(Lock.Write())
      {
        // Remove returns false for an unknown source; the hook is still called.
        sourceMonitors.Remove(source);
        HandleSourceDeregistered(source);
      }
    }

    private void OnDestsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<TDest>> e)
    {
      foreach(var registration in e.Item.All)
      {
        var dest = registration.Routable;
        using(Lock.Write())
        {
          destMonitors[dest] = new DomainRoutesMonitor<TDest>(registration);
          HandleDestRegistered(dest);
        }
      }
    }

    private void OnDestDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<TDest>> e)
    {
      var dest = e.Item.Routable;
      using(Lock.Write())
      {
        destMonitors.Remove(dest);
        HandleDestDeregistered(dest);
      }
    }

    /// <summary>
    /// Made and unmade routes get the same handling: both ends rebroadcast their full current
    /// routes.
    /// </summary>
    private void OnRouteMade(Route route)
    {
      BroadcastRoutesFor(route);
    }

    private void OnRouteUnmade(Route route)
    {
      BroadcastRoutesFor(route);
    }

    private void RoutingServer_RouteMade(object sender, RouteEventArgs e)
    {
      OnRouteMade(e.Route);
    }

    private void RoutingServer_RouteUnmade(object sender, RouteEventArgs e)
    {
      OnRouteUnmade(e.Route);
    }
  }
}
