using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Input-to-output routing assigner.
  /// </summary>
  class ContextDictionaryPaneSite
  {
    private readonly SeverityTraceSource _trace;
    private readonly RoutingDomain[] _routingDomains;
    private readonly IoStyle _ioStyle;
    private readonly Address[] _routedOutpointAddresses;

    /// <summary>
    /// Initializes a new instance of the ContextDictionaryPaneSite class.
    /// </summary>
    /// <param name="routingDomains">Routing domains used</param>
    /// <param name="trace">Trace source for logging</param>
    public ContextDictionaryPaneSite(IEnumerable<RoutingDomain> routingDomains,
        SeverityTraceSource trace)
    {
      _trace = trace;

      // Materialized once so the domains are enumerated a single time and can be walked again by
      // each unmaking call.
      _routingDomains = routingDomains.ToArray();
      if (_routingDomains.Length == 0)
        throw new ArgumentException(
          "At least one routing domain is required",
          "routingDomains");

      // The addresses come from the domains' generic domains, so their I/O style, not the routing
      // domains themselves, decides the routing direction.
      _routedOutpointAddresses =
        _routingDomains.SearchServer().ToArray();

      var ioStyles = _routedOutpointAddresses
        .Select(a => a.IOStyle)
        .Distinct()
        .ToArray();
      // Zero styles or several styles both fail here, so every later call can rely on one common
      // direction.
      if (ioStyles.Length != 1)
        throw new ArgumentException(
          "Provided routing domains are of mixed I/O style",
          "routingDomains");

      _ioStyle = ioStyles.First();
    }

    /// <summary>
    /// Gets the route manager.
    /// </summary>
    /// <value>The route manager.</value>
    public static AddinTokenPaneSite RebuildStore
    {
      get { return Router.ShowMenuItem.SelectComponent; }
    }

    /// <summary>
    /// Gets the network manager.
    /// </summary>
    /// <value>The network manager.</value>
    public static NetManager AttachAssistant
    {
      get { return Router.ShowMenuItem.SelectAction; }
    }


    /// <summary>
    /// Makes routes between the routed domains and the given addresses,
    /// in the direction given by the I/O style of the routed domains.
    /// </summary>
    /// <param name="addresses">Addresses to route to or from.</param>
    /// <returns>Results of making the routes.</returns>
    /// <exception cref="ArgumentException">
    /// Thrown when the routed domains are neither inputs nor outputs.
    /// </exception>
    public IEnumerable<SymbolFactoryPaneSite[]> DisconnectServer(IEnumerable<Address> addresses)
    {
      // The switch runs only when the result is enumerated, so an invalid style throws on first
      // iteration, not at the call.
      switch (_ioStyle)
      {
        case IoStyle.Input:
          // Input domains are the sources here and the given addresses the destinations; the
          // output case swaps the two.
          yield return RebuildStore.ChangeMethod(
            _routedOutpointAddresses, addresses, default(HostID), Layers.Logical);
          break;
        case IoStyle.Output:
          yield return RebuildStore.ChangeMethod(
            addresses, _routedOutpointAddresses, default(HostID), Layers.Logical);
          break;
        default:
          throw new ArgumentException(
            "Provided routing domains are of invalid I/O style");
      }
    }

    /// <summary>
    /// Unmakes all routes within each of the routed domains.
    /// </summary>
    /// <returns>Results of unmaking the routes.</returns>
    public IEnumerable<SymbolFactoryPaneSite[]> AttachContext()
    {
      foreach (RoutingDomain domain in _routingDomains)
      {
        _trace.TraceEvent(TraceEventType.Information,
          0,
          "UnmakeRoutes: processing routed domain \"{0}\"",
          domain);

        // Routes are unmade on the domain the redirector maps to, not on the routed domain's own
        // address.
        Domain redirectedDomain = AttachAssistant.Domains.Redirector
          .GetRedirectedDomain(Address.Parse(domain.AddressString));
        _trace.TraceEvent(TraceEventType.Verbose,
          0,
          "UnmakeRoutes: found \"{0}\" redirected to \"{1}\"",
          domain, redirectedDomain.ToDecoratedString(AttachAssistant));
        _trace.TraceEvent(TraceEventType.Verbose,
          0,
          "UnmakeRoutes: unmaking routes within \"{0}\"",
          redirectedDomain.ToDecoratedString(AttachAssistant));
        // One result array per domain, yielded lazily; domains not yet reached are left untouched
        // if enumeration stops early.
        yield return
          RebuildStore.Exit(
            AttachAssistant.LocalID,
            redirectedDomain.Address);
      }
    }

    /// <summary>
    /// Unmakes the routes between each routed domain and those
    /// addresses that equal or nest within the given addresses.
    /// </summary>
    /// <param name="addresses">Address patterns to unroute.</param>
    /// <returns>Results of unmaking the routes.</returns>
    public IEnumerable<SymbolFactoryPaneSite[]> CloseConfig(IEnumerable<Address> addresses)
    {
      foreach (RoutingDomain domain in _routingDomains)
      {
        _trace.TraceEvent(TraceEventType.Information,
          0,
          "UnmakeRoutes: processing routed domain \"{0}\"",
          domain);
        Domain redirectedDomain = AttachAssistant.Domains.Redirector
          .GetRedirectedDomain(Address.Parse(domain.AddressString));
        _trace.TraceEvent(TraceEventType.Verbose,
          0,
          "UnmakeRoutes: mapped \"{0}\" to \"{1}\"",
          domain, redirectedDomain.ToDecoratedString(AttachAssistant));

        // Holds the point's current routes and linked addresses so the nested-address search can
        // run against them.
        var pointRoutes = new PointRoutes();
        pointRoutes.point = redirectedDomain.Address;
        // The linked addresses are copied from this array into a list, so removals below do not
        // change it.
        pointRoutes.routes = Router.ShowMenuItem.SortDockingPane
          .OrderTemplate(pointRoutes.point, default(IoStyle))
          .ToArray();
        _trace.TraceEvent(TraceEventType.Verbose,
          0,
          "UnmakeRoutes: got routes: {0}",
          pointRoutes.routes.Any() ?
            pointRoutes.routes.DetachMenu(false) : "NONE");

        Func<IEnumerable<Address>> getLinkedAddresses;
        Func<Address, SymbolFactoryPaneSite[]> unmakeRoute;
        // A point that is neither source nor destination has no direction to unmake in, so the
        // domain is skipped.
        if (pointRoutes.point.IsSource)
        {
          getLinkedAddresses = pointRoutes.GetDestinations;
          unmakeRoute = pointRoutes.UnmakeFromPoint;
        }
        else if (pointRoutes.point.IsDestination)
        {
          getLinkedAddresses = pointRoutes.GetSources;
          unmakeRoute = pointRoutes.UnmakeToPoint;
        }
        else
          continue;

        pointRoutes.addresses = getLinkedAddresses().ToList();

        // Each pattern's matches are copied to an array when that pattern is reached, because the
        // loop removes entries from the list that FindNested reads.
        foreach (Address address in addresses
          .SelectMany(pattern => pointRoutes.FindNested(pattern).ToArray()))
        {
          _trace.TraceEvent(TraceEventType.Information,
            0,
            "UnmakeRoutes: unmaking between {0} and {1}",
            address, pointRoutes.point);
          yield return unmakeRoute(address);
          // Removes only the first equal entry, so a later pattern no longer finds an address
          // already unmade by one earlier match.
          pointRoutes.addresses.Remove(address);
        }
      }
    }

    /// <summary>
    /// Routes of one point, used for unmaking routes
    /// </summary>
    private sealed class PointRoutes
    {
      /// <summary>
      /// The endpoint.
      /// </summary>
      public Address point;

      /// <summary>
      /// The routes.
      /// </summary>
      public Route[] routes;

      /// <summary>
      /// The addresses.
      /// </summary>
      public List<Address> addresses;

      /// <summary>
      /// Gets destination addresses.
      /// </summary>
      /// <returns>Destination addresses.</returns>
      public IEnumerable<Address> GetDestinations()
      {
        Route[] pointRoutes = routes;
        // Lazy, so the caller must copy the result before the routes array changes.
        return pointRoutes.Select(GetDestination);
      }

      /// <summary>
      /// Unmakes route from the point to the destination.
      /// </summary>
      /// <param name="destination">Destination address.</param>
      /// <returns>Result of unmaking the route.</returns>
      public SymbolFactoryPaneSite[] UnmakeFromPoint
        (Address destination)
      {
        return RebuildStore.Exit(point, destination);
      }

      /// <summary>
      /// Gets source addresses.
      /// </summary>
      /// <returns>Source addresses.</returns>
      public IEnumerable<Address> GetSources()
      {
        Route[] pointRoutes = routes;
        return pointRoutes.Select(GetSource);
      }

      /// <summary>
      /// Unmakes route from the source to the point.
      /// </summary>
      /// <param name="source">Source address.</param>
      /// <returns>Result of unmaking the route.</returns>
      public SymbolFactoryPaneSite[] UnmakeToPoint
        (Address source)
      {
        return RebuildStore.Exit(source, point);
      }

      /// <summary>
      /// Finds the addresses linked to the point which equal or nest
      /// within the given pattern.
      /// </summary>
      /// <param name="pattern">Address pattern</param>
      /// <returns>Matching addresses.</returns>
      public IEnumerable<Address> FindNested(Address pattern)
      {
        // Lazy over the live list; enumerating it after removals sees the shorter list.
        return addresses.Where(pattern.EqualsOrNests);
      }

      private static Address GetDestination(Route route)
      {
        return route.Destination.Address;
      }

      private static Address GetSource(Route route)
      {
        return route.Source.Address;
      }
    }
  }
}
