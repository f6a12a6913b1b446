/*
 * Keeps the status of routes in step with the network status of hosts and domains. UpdateOwnership
 * sets the ownership of a host's routes from whether that host is online. Refresh selects the
 * local host's routes whose activity disagrees with a domain's status and passes each to
 * RefreshRoute. The two internal methods initialise or deinitialise local routes in bulk. Every
 * pass that changes anything increments _traceId inside _syncRoot, so all trace events from one
 * pass share one id.
 */
namespace PRIRORA.RoutingEngine {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Diagnostics;
  using System.Linq;

  using PRIRORA.UtilsLib;
  using PRIRORA.UtilsLib.Composition;

  using ET = System.Diagnostics.TraceEventType;
  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.Severity;
  using PRIRORA.RoutingEngine;

  using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

  /// <summary>
  /// Refreshes the owned status and activity status of Routes on demand.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  internal sealed class RoutesRefresher {
    private readonly IRoutingContext _context;
    /// <summary>
    /// Only changed while _syncRoot is held; it groups the trace events of one refresh pass.
    /// </summary>
    private int _traceId;
    /// <summary>
    /// Read once at construction, so later changes to the local id on NetManager are not seen here.
    /// </summary>
    private readonly HostID _localId;
    private readonly DomainsManager _domains;
    private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RoutingEngine.AutoAdjustment.RoutesRefresher", SourceLevels.Information);
    private readonly Object _syncRoot = new Object();

    [ImportingConstructor]
    private RoutesRefresher(IRoutingContext context) {
      _context = context;
      _localId = _context.NetManager.LocalId;
      _domains = _context.NetManager.Domains;
    }

    [Conditional("DEBUG")]
    private void TraceDebug(Func<string> message, ET eventType = ET.Verbose) {
      if (Tracer.Switch.ShouldTrace(eventType))
        Tracer.TraceEvent(eventType, _traceId, message());
    }

    private Host GetHost(HostID hostId) {
      // The cast yields null when the address resolves to a domain that is not a Host, and callers
      // treat that as "nothing to do".
      return _domains.GetDomain(new Address(hostId)) as Host;
    }

    private Domain GetDomain(Address address) {
      return _domains.GetDomain(address);
    }

    private Route[] GetRoutesOfClient(HostID client) {
      return _context.Routes.GetRoutesOfClient(client);
    }

    private IEnumerable<Route> GetLocalRoutesWithinDomain(Address address) {
      return GetRoutesOfClient(_localId).WithinDomain(address, IoStyle.Any);
    }

    /// <summary>Updates the ownership status of routes owned by a host based on its network status.</summary>
    public void UpdateOwnership(HostID hostId) {
      var host = GetHost(hostId);
      if (host == null)
        return;
      var state = host.NetStatus;
      // Any status other than Online, including unknown states, maps to Remote.
      var ownership = (state == NetworkStatus.Online) ? Route.Ownership.LocalHost : Route.Ownership.Remote;
      // Only routes not already at the target ownership are collected, so a repeated call with an
      // unchanged host status does nothing. The selection is made before taking the lock.
      var routes = GetRoutesOfClient(hostId).Where(r => r.OwnershipStatus != ownership).ToArray();
      var count = routes.Length;
      // Returning here means no trace id is consumed when nothing changes.
      if (count == 0)
        return;
      lock (_syncRoot) {
        _traceId++;
        Tracer.TraceEvent(
            ET.Information,
            _traceId,
            "Updating ownership status of {0} routes to {1} because client \"{2}\" is {3}.",
            count,
            ownership,
            host.Name,
            state);
        foreach (var route in routes)
          route.OwnershipStatus = ownership;
      }
    }

    /// <summary>
    /// Refreshes the statuses of all routes that follow the specified 'address'; attempts to initialise uninitialised routes and routes missing components.
    /// </summary>
    public void Refresh(Address address) {
      var domain = GetDomain(address);
      if (domain == null)
        return;
      // For a host address, uninitialised routes are also retried even if they do not use the
      // address, since a newly reachable host may let them initialise.
      var isHostId = address.IsHostID;
      var state = domain.NetStatus;
      // The second filter picks only routes whose activity disagrees with the domain. For an
      // Offline domain only Active routes are taken; for an Online one only non-Active routes. For
      // example, an Uninitialised route is taken for an Online host but skipped for an Offline
      // one.
      var routes = GetRoutesOfClient(_localId).Where(p => ((isHostId && p.ActivityStatus == Route.Activity.Uninitialised) || p.UsesAddress(address))).Where(p => (state != NetworkStatus.Online) ? p.ActivityStatus == Route.Activity.Active : p.ActivityStatus != Route.Activity.Active).ToArray();
      if (routes.Length == 0)
        return;
      lock (_syncRoot) {
        _traceId++;
        foreach (var route in routes)
          this.RefreshRoute(route);
      }
    }

    private void RefreshRoute(Route route) {
      PriroraAssert.Assert(route != null);
      var status = route.ActivityStatus;
      // Statuses other than the three listed are left untouched.
      switch (status) {
        case Route.Activity.Uninitialised:
          // The status is read again afterwards because CopyResource may or may not move the route
          // out of Uninitialised; only a real change is traced.
          _context.CopyResource(route);
          var activityStatus = route.ActivityStatus;
          if (activityStatus != Route.Activity.Uninitialised) {
            this.TraceStatusChange(route);
          }

          break;
        case Route.Activity.Active:
        case Route.Activity.Inactive:
          // The call's return value is compared with the status captured before it, so a change is
          // traced only when the activity actually flipped.
          if (route.UnregisterEditorAndJoinDirectory(_context) != status) {
            this.TraceStatusChange(route);
          }

          break;
      }
    }

    private void TraceStatusChange(Route route) {
      PriroraAssert.Assert(route != null);
      if (Tracer.Switch.ShouldTrace(ET.Information))
        Tracer.TraceEvent(ET.Information, _traceId, "Route {0} is now {1}.", route.ToDecoratedString(), route.ActivityStatus);
    }

    internal void InitialiseUninitialisedRoutes() {
      lock (this._syncRoot) {
        // Unlike Refresh, this selects inside the lock and takes every uninitialised local route
        // regardless of network status.
        var routes = GetRoutesOfClient(_localId).Where(p => p.ActivityStatus == Route.Activity.Uninitialised).ToArray();
        if (routes.Length == 0)
          return;
        _traceId++;
        foreach (var r in routes)
          if (_context.CopyResource(r) == Result.Ok)
            Tracer.TraceEvent(ET.Information, _traceId, "Initialised route {0}.", r.ToDecoratedString());
      }
    }

    internal void DeinitialiseRoutesWithin(Address address) {
      PriroraAssert.Assert(address != Address.FullyMasked);
      lock (this._syncRoot) {
        var routes = this.GetLocalRoutesWithinDomain(address).Where(p => p.ActivityStatus != Route.Activity.Uninitialised).ToArray();
        if (routes.Length == 0)
          return;
        _traceId++;
        foreach (var r in routes) {
          Tracer.TraceEvent(ET.Information, _traceId, "Attempting to deinitialise route {0}.", r.ToDecoratedString());
          r.AddBuilderAndJoinDirectory(_context);
        }
      }
    }
  }
}
