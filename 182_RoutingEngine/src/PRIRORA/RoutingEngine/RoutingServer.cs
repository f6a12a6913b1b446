using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.Templating;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine
  {
  /// <summary>
  /// Makes, unmakes and drops routes in the route database. Routing inhibitors are consulted before routes are made or unmade, and events are raised for every route made or unmade. All route changes are serialised by a single lock.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public sealed partial class RoutingServer
    {
    internal Router Router
      {
      get;
      set;
      }

    private PRIRORA.SolraLor.NetManager Manager => NetManager.Instance;

    /// <summary>
    /// True only while this thread is inside CommonMakeRoutes.
    /// </summary>
    public bool IsOnRouteMakingThread
      {
      get
        {
        lock (_routingThreads)
          return _routingThreads.Contains(Thread.CurrentThread.ManagedThreadId);
        }
      }

    /// <summary>
    /// Event raised when new routes have been successfully added. </summary>
    public event EventHandler<RouteEventArgs> RouteMade;

    private void OnRouteMade(RouteEventArgs e)
      {
      RouteMade?.Invoke(this, e);
      }

    /// <summary>
    /// Event raised when existing routes have been successfully unmade. </summary>
    public event EventHandler<RouteEventArgs> RouteUnmade;

    private void OnRouteUnmade(RouteEventArgs e)
      {
      RouteUnmade?.Invoke(this, e);
      }

    /// <summary>
    /// Validates the specifier and makes the routes it specifies.
    /// </summary>
    /// <param name="routesSpecifier">Routes to make.</param>
    /// <returns>The validation failure, or the result of each route making.</returns>
    public Result[] MakeRoutes(AddressedRoutesSpecifier routesSpecifier)
      {
      PriroraAssert.Assert(routesSpecifier != null);
      Result issue = routesSpecifier.ValidateInContext();

      if (issue != Result.Ok)
        return new Result[] { issue };

      return CommonMakeRoutes(routesSpecifier);
      }

    /// <summary>
    /// Make the routes templated from the original domain for the target domain.
    /// </summary>
    /// <param name="originalDomain">Address of the domain the routes are templated from.</param>
    /// <param name="targetDomain">Address of the domain to make routes for.</param>
    /// <param name="clientId">Client to make the routes for; the local host if not set.</param>
    /// <returns>The result of each route making.</returns>
    /// <exception cref="ArgumentException">The domain addresses are incompatible.</exception>
    public Result[] MakeEquivalentRoutes(Address originalDomain, Address targetDomain, HostID clientId = default)
      {
      PriroraAssert.Assert(!originalDomain.IsFullyMasked);
      PriroraAssert.Assert(!targetDomain.IsFullyMasked);

      // Both domains must be qualified to the same level, or templating from one domain to the
      // other would not line up.
      if (originalDomain.QualifiedTo != targetDomain.QualifiedTo)
        throw new ArgumentException("Original and target domain addresses are incompatible");

      HostID identifier;
      // A client set with no known domain returns one default-valued result without making
      // anything. An unset client falls back to the local host.
      if (clientId.IsSet)
        {
        if (Manager.Domains.GetDomain(new Address(clientId)) == null)
          {
          return new Result[1];
          }
        identifier = clientId;
        }
      else
        {
        identifier = Manager.LocalId;
        }

      IEnumerable<Result> MakeSpecifiedRoutes(AddressedRoutesSpecifier specifier)
        {
        return CommonMakeRoutes(specifier);
        }

      // Each templated specifier is made separately and skips MakeRoutes validation. Its results
      // are joined into one array.
      return RoutingEngineTemplatingExtensions.SpecifyTemplatedRoutes(Router, identifier, originalDomain, targetDomain).SelectMany(MakeSpecifiedRoutes).ToArray();
      }

    /// <summary>
    /// Registers a shadow route, i.e. a route for the client of the specifier. An existing route within the destination domain is dropped when the new route would replace it.
    /// </summary>
    /// <param name="routesSpecifier">The first source and destination of this specifier are routed.</param>
    /// <param name="signalType">Signal of the route.</param>
    /// <param name="replacedRoute">The dropped route, if any.</param>
    /// <returns>The result of registering the route.</returns>
    public Result RecordShadowRoute(AddressedRoutesSpecifier routesSpecifier, Signals signalType, out Route replacedRoute)
      {
      replacedRoute = default(Route);
      Result choice = Result.InvalidRoute;

      Route shadowRoute;
      Address source = routesSpecifier.Sources[0];
      Address destination = routesSpecifier.Destinations[0];

      var destinationDomain = Manager.Domains.GetDomain(destination);
      var hostAddress = new Address(destination.HostID);
      var clientAddress = new Address(routesSpecifier.ClientId);

      var permission = (Manager.Permissions.Permissions.ApplyingTo(clientAddress).TargetingDomainsWithin(hostAddress)).FirstOrDefault()
                         ?? new Permission(clientAddress, hostAddress);

      lock (_routingThreadsLock)
        {
        // The routes already on the destination are counted inside the lock, so the count cannot
        // change before it is used. Both InsufficientDestinationPermission and
        // ReplacesExistingRoute mean the first route within the destination domain is dropped,
        // without asking the unrouting inhibitors. If that domain has no route, nothing is dropped.
        var transferResult = OptionsAttributeDriveConverter.OrderResource(Router, destinationDomain, permission, RouteDatabase.Instance.GetNumRoutes(destination));
        switch (transferResult)
          {
          case Result.InsufficientDestinationPermission:
          case Result.ReplacesExistingRoute:
            {
            var existingRoute = RouteDatabase.Instance.GetRoutesWithinDomain(destination).FirstOrDefault();
            var dropResult = existingRoute == null ? Result.Ok : DropRoutes(new[] { existingRoute }).Values.First();
            if (dropResult is Result.Ok or Result.Undefined)
              {
              replacedRoute = existingRoute;
              }
            else
              {
              // When the drop fails, the new route is still registered.
              var domainName = NetManager.Instance.Domains.Lookup(destination);
              ((TraceSource)Router.Trace).TraceEvent(TraceEventType.Error, 0, $"RecordShadowRoute: failed unmaking routes within domain {domainName}: {dropResult}.");
              }
            }
            break;

          case Result.Ok:
            break;
          }

        shadowRoute = Route.CopyAspectAndAddCommand(routesSpecifier.ClientId, source, destination, signalType, routesSpecifier.Layer, Router);

        if (shadowRoute != null)
          {
          var routeName = shadowRoute.ToDecoratedString(DecoratedStringFlags.Line);
          ((TraceSource)Router.Trace).TraceEvent((ProcessUtil.IsInDevelopmentMode ? TraceEventType.Verbose : TraceEventType.Information), 0, "Registering shadow route: " + routeName);

          choice = RouteDatabase.Instance.OpenMenuItemAndAddCommand(shadowRoute, NetManager.Instance);
          }
        }

      // A null shadow route means nothing was registered, so no event is raised. Otherwise
      // RouteMade is raised outside the lock when choice counts as made.
      if (shadowRoute == null)
        return Result.InvalidRoute;

      NotifyRouteMade(shadowRoute, choice);
      return choice;
      }

    /// <summary>
    /// Shared body of route making. Inhibitors are told to prepare before the lock is taken and to
    /// clean up after it is released. An exception thrown inside the lock skips the cleanup call. A
    /// specifier without a behaviour gets the default one, written back into the specifier itself.
    /// </summary>
    private Result[] CommonMakeRoutes(AddressedRoutesSpecifier routesSpecifier)
      {
      var results = new List<Result>();

      routesSpecifier.Behaviour ??= RoutingBehaviour.DefaultBehaviour;

      _routingEngines.ForEach(static inhibitor => inhibitor.HandlePrepare());

      lock (_routingThreadsLock)
        {
        var threadId = Thread.CurrentThread.ManagedThreadId;
        var addedThreadId = false;
        // The thread id is registered so IsOnRouteMakingThread is true for handlers and nested
        // calls on this thread. The lock is reentrant, so a nested make on the same thread does
        // not deadlock. The finally removes the id even on failure, but only in the call that
        // added it, so an outer call on the same thread stays marked.
        try
          {
          // Lock threadId to this route router, mostly in case of nested routings, so that other routings are not interrupted if performed on this thread
          lock (_routingThreads)
            {
            if (!_routingThreads.Contains(threadId))
              {
              _routingThreads.Add(threadId);
              addedThreadId = true;
              }
            }

          // Generate new Routes from current information
          using (var routesGenerator = new VectorDesignerDriveConverter(Router, routesSpecifier))
            {
            // Routes are collected first and made only after the generator is fully walked, so
            // existing routes are unmade before any new route is made. Each skipped route adds its
            // result at once, so results come in generator order for skipped routes followed by
            // one result per made route, not in specifier order.
            var routesToMake = new List<Route>();
            foreach (var (outcome, route) in routesGenerator.SortComponentAndAddCommand)
              {
              switch (outcome)
                {
                case Result.ReplacesExistingRoute:
                  {
                  // The old routes in the destination domain must go before the replacement can be
                  // made. UnknownClient is accepted as if the unmake worked. An empty unmake
                  // yields the default enum value, which is handled like Ok only if that value is
                  // Ok.
                  var unmakeResult = UnmakeAllRoutesWithinDomain(route.Destination.Address).Values.FirstOrDefault();
                  switch (unmakeResult)
                    {
                    case Result.Ok:
                    case Result.UnknownClient:
                      break;

                    default:
                      results.Add(Result.ReplacesExistingRoute);
                      // This continue applies to the foreach, because continue is not valid in a
                      // switch, so the route is skipped and never made.
                      continue;
                    }

                  break;
                  }

                case Result.DuplicateRoute:
                case Result.InvalidRoute:
                case Result.InvalidSignal:
                case Result.UnknownSource:
                case Result.UnknownDestination:
                case Result.InsufficientSourcePermission:
                case Result.InsufficientDestinationPermission:
                case Result.IncompatibleSignals:
                case Result.InsufficientSourceResources:
                case Result.InsufficientDestinationResources:
                  {
                  results.Add(outcome);
                  continue;
                  }

                case Result.Ok:
                  PriroraAssert.Assert(route != null);
                  break;

                case Result.UnknownRoute:
                case Result.UnknownNode:
                case Result.UnknownStream:
                case Result.UnmatchedComponentCount:
                default:
                  ((TraceSource)Router.Trace).TraceEvent(TraceEventType.Error, 0, $"CommonMakeRoutes: encountered error: {outcome}");
                  // For the remaining errors, Abort skips only this route and records the error.
                  // PersistData still adds the route to be made despite the error. Any other
                  // policy value throws while the lock is held.
                  switch (routesSpecifier.Behaviour.FailurePolicy)
                    {
                    case FailurePolicy.Abort:
                      results.Add(outcome);
                      continue;

                    case FailurePolicy.PersistData:
                      break;

                    default:
                      throw new ArgumentOutOfRangeException();
                    }

                  break;
                }

              routesToMake.Add(route);
              }

            foreach (var routeToMake in routesToMake)
              {
              results.Add(MakeRoute(routeToMake, routesSpecifier.Behaviour.FailurePolicy));
              }
            }
          }
        finally
          {
          if (addedThreadId)
            lock (_routingThreads)
              _routingThreads.Remove(threadId);
          }
        }
      _routingEngines.ForEach(static inhibitor => inhibitor.HandleCleanup());
      return results.ToArray();
      }

    /// <summary>
    /// The first inhibiting engine blocks the route before the router is called and is given the
    /// route to handle. No made event is raised for an inhibited route.
    /// </summary>
    private Result MakeRoute(Route route, FailurePolicy failurePolicy)
      {
      if (_routingEngines.FirstOrDefault(candidate => candidate.IsRouteInhibited(route)) is { } inhibitor)
        {
        ((TraceSource)Router.Trace).TraceEvent(TraceEventType.Warning, 0, $"CommonMakeRoutes: route {route} inhibited by {inhibitor}");
        inhibitor.HandleInhibitedRoute(route);
        return Result.Inhibited;
        }

      // Attempt to set up the route
      var result = Router.MakeRoute(route, failurePolicy);
      NotifyRouteMade(route, result);

      return result;
      }


    /// <summary>
    /// Makes already built routes directly under the routing lock, always with the Abort policy. It
    /// skips the routing inhibitors and the prepare and cleanup calls, and does not mark the thread
    /// as a route-making thread.
    /// </summary>
    internal Result[] MakeExistingRoutes(List<Route> routes)
      {
      PriroraAssert.Assert(routes != null);

      var results = new List<Result>();
      lock (_routingThreadsLock)
        {
        foreach (var route in routes)
          {
          var result = Router.MakeRoute(route, FailurePolicy.Abort);
          NotifyRouteMade(route, result);
          results.Add(result);
          }
        }

      return results.ToArray();
      }

    /// <summary>
    /// Pending, queued, partial and no-path outcomes still count as made, so RouteMade is raised
    /// for them too. Each event carries a deep clone of the route.
    /// </summary>
    private void NotifyRouteMade(Route route, Result result)
      {
      switch (result)
        {
        case Result.Undefined:
        case Result.Pending:
        case Result.Queued:
        case Result.ReplacesExistingRoute:
        case Result.PartialRoute:
        case Result.NoPath:
        case Result.Ok:
          OnRouteMade(new RouteEventArgs((Route)route.DeepClone()));
          break;
        }
      }

    /// <summary>
    ///   Unmake the given routes, unless an unrouting inhibitor prevents it.
    /// </summary>
    /// <param name="routes">Routes to unmake.</param>
    /// <param name="caller">Caller's method name.</param>
    /// <returns>Result of each route unmaking.</returns>
    public Dictionary<Route, Result> UnmakeRoutes(IEnumerable<Route> routes, [CallerMemberName] string caller = null)
      {
      PriroraAssert.Assert(routes != null, "routes is null");
      ((TraceSource)Router.Trace).TraceEvent(TraceEventType.Verbose, 0, $"UnmakeRoutes({caller})");
      return CommonUnmakeRoutes(() => routes, unmake: true, caller);
      }

    /// <summary>
    ///   Drop the given routes without consulting the unrouting inhibitors.
    /// </summary>
    /// <param name="routes">Routes to drop.</param>
    /// <param name="caller">Caller's method name.</param>
    /// <returns>Result of each route dropping.</returns>
    public Dictionary<Route, Result> DropRoutes(IEnumerable<Route> routes, [CallerMemberName] string caller = null)
      {
      PriroraAssert.Assert(routes != null, "routes is null");
      ((TraceSource)Router.Trace).TraceEvent(TraceEventType.Verbose, 0, $"DropRoutes({caller})");
      return CommonUnmakeRoutes(() => routes, unmake: false, caller);
      }

    /// <summary>
    /// Unmake routes that match the specified source and destination addresses or components.
    /// </summary>
    /// <param name="source">Source's address or handle.</param>
    /// <param name="destination">Destination's address or handle.</param>
    /// <param name="reason">Reason for unmaking.</param>
    /// <returns>The result of each unmaking operation.</returns>
    public Result[] UnmakeRoutes(Address source, Address destination, string reason)
      {
      PriroraAssert.Assert(source.IsIO || source.IsComponent);
      PriroraAssert.Assert(destination.IsIO || destination.IsComponent);

      var sourceComponents = PaneLoaderDriveConverter.CleanAspect(Manager, source).ToArray();
      var destinationComponents = PaneLoaderDriveConverter.CleanAspect(Manager, destination).ToArray();

      // Collects each route starting within any source component and ending within any destination
      // component. Cost grows with the number of source components times the number of destination
      // components. The list is built lazily inside the lock.
      IEnumerable<Route> RoutesBetween()
        {
        var routes = new List<Route>();
        foreach (var sourceAddress in sourceComponents.Select(static component => ((Domain)component).Address))
          {
          foreach (var destinationAddress in destinationComponents.Select(static component => ((Domain)component).Address))
            {
            routes.AddRange(EnumerableExtensions.WithinDomain(RouteDatabase.Instance.GetRoutesWithinDomain(sourceAddress, IoStyle.Source), destinationAddress, IoStyle.Destination));
            }
          }

        return routes;
        }

      // The reason is passed where the other calls pass the caller name, so the router receives
      // the reason text.
      return CommonUnmakeRoutes(RoutesBetween, unmake: true, reason).Values.ToArray();
      }

    /// <summary>
    /// Unmake all routes of the client within the given scope.
    /// </summary>
    /// <param name="clientId">Filter by client ID.</param>
    /// <param name="scopeAddress">Address of the scope to unmake routes within.</param>
    /// <param name="reportFailureAction">Receives a message for each failure.</param>
    /// <param name="caller">Caller's method name.</param>
    /// <returns>Result of each route unmaking.</returns>
    public Result[] UnmakeAllRoutesOfClientWithinDomain(HostID clientId, Address scopeAddress, Action<string> reportFailureAction, [CallerMemberName] string caller = null)
      {
      // The default predicate means no route of the client is filtered out.
      return CopyCondition(clientId, scopeAddress, reportFailureAction, default, caller);
      }

    /// <summary>
    /// Unmake the active or suspended routes of the client within the given scope.
    /// </summary>
    /// <param name="clientId">Filter by client ID.</param>
    /// <param name="scopeAddress">Address of the scope to unmake routes within.</param>
    /// <param name="reportFailureAction">Receives a message for each route not unmade.</param>
    /// <param name="caller">Caller's method name.</param>
    /// <returns>Result of each route unmaking.</returns>
    public Result[] UnmakeInitialisedRoutesOfClientWithinDomain(HostID clientId, Address scopeAddress, Action<string> reportFailureAction, [CallerMemberName] string caller = null)
      {
      // Only active or suspended routes pass. Each other route is reported through
      // reportFailureAction, so a null action throws on the first such route.
      bool IsInitialised(Route route)
        {
        if (route.ActivityStatus is Route.Activity.Active or Route.Activity.Suspended)
          return true;

        string text = RouteNameGeneratorProvider.RouteNameGenerator.GenerateRouteName(route);

        reportFailureAction("Not unmaking route: " + text + " has not been initialised.");
        return false;
        }

      return CopyCondition(clientId, scopeAddress, reportFailureAction, IsInitialised, caller);
      }

    /// <summary>
    /// Unmakes the routes of the client within the scope that pass the filter (all of them when
    /// there is none), and reports each route not unmade.
    /// </summary>
    private Result[] CopyCondition(HostID clientId, Address scopeAddress, Action<string> reportFailureAction, Func<Route, bool> filter, string caller)
      {
      ((TraceSource)Router.Trace).TraceEvent(TraceEventType.Verbose, 0, $"UnmakeRoutesOfClientWithinDomain({clientId}, {scopeAddress}, {caller})");
      var results = CommonUnmakeRoutes(() => RouteDatabase.Instance.GetRoutesWithinDomain(scopeAddress).Distinct().Where(route => route.ClientID == clientId && (filter == null || filter(route))), true, caller);
      foreach (var failure in results.Where(static pair => pair.Value != Result.Ok))
        reportFailureAction?.Invoke("Failed unmaking route " + RouteNameGeneratorProvider.RouteNameGenerator.GenerateRouteName(failure.Key) + ": " + failure.Value);
      return results.Values.ToArray();
      }

    internal Dictionary<Route, Result> UnmakeAllRoutesOfClient(HostID clientId, [CallerMemberName] string caller = null)
      {
      ((TraceSource)Router.Trace).TraceEvent(TraceEventType.Verbose, 0, $"UnmakeAllRoutesOfClient({clientId}, {caller})");
      return CommonUnmakeRoutes(() => RouteDatabase.Instance.GetRoutesOfClient(clientId), true, nameof(UnmakeAllRoutesOfClient));
      }


    /// <summary>
    /// Unmake all the routes for the specified domain.
    /// </summary>
    /// <param name="address">Address of a domain.</param>
    /// <param name="ioStyle">I/O routing style to include while unmaking.</param>
    /// <param name="caller">Name of the caller method.</param>
    /// <returns>Result of each route unmaking.</returns>
    public Dictionary<Route, Result> UnmakeAllRoutesWithinDomain(Address address, NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle = NetworkTypes.RoutingAssignerArgs.IoStyle.Any, [CallerMemberName] string caller = null)
      {
      ((TraceSource)Router.Trace).TraceEvent(TraceEventType.Verbose, 0, $"UnmakeAllRoutesWithinDomain({address}, {caller})");
      return CommonUnmakeRoutes(() => RouteDatabase.Instance.GetRoutesWithinDomain(address, ioStyle), true, nameof(UnmakeAllRoutesWithinDomain));
      }

    internal Dictionary<Route, Result> DropAllRoutesWithinDomain(Address address, [CallerMemberName] string caller = null)
      {
      ((TraceSource)Router.Trace).TraceEvent(TraceEventType.Verbose, 0, $"DropAllRoutesWithinDomain({address}, {caller})");
      return CommonUnmakeRoutes(() => RouteDatabase.Instance.GetRoutesWithinDomain(address), false, nameof(DropAllRoutesWithinDomain));
      }

    /// <summary>
    /// Drop all shadow routes within the given domain, i.e. the routes within the domain whose client is not the local host.
    /// </summary>
    /// <param name="address">Address of a domain.</param>
    /// <param name="clientId">Client ID, traced with the call.</param>
    /// <param name="caller">Name of the caller method.</param>
    /// <returns>Result of each route dropping.</returns>
    public Dictionary<Route, Result> DropAllShadowRoutesWithinDomain(Address address, HostID clientId, [CallerMemberName] string caller = null)
      {
      // A shadow route is any route whose client is not the local host. The clientId parameter
      // only appears in the trace and does not filter.
      bool IsShadowRoute(Route route)
        {
        return route.ClientID != Manager.LocalId;
        }

      ((TraceSource)Router.Trace).TraceEvent(TraceEventType.Verbose, 0, $"DropAllShadowRoutesWithinDomain({address}, {clientId}, {caller})");
      return CommonUnmakeRoutes(() => RouteDatabase.Instance.GetRoutesWithinDomain(address).Where(IsShadowRoute), false, nameof(DropAllShadowRoutesWithinDomain));
      }

    /// <summary>
    /// Shared body of every unmake and drop. The whole pass runs under the routing lock, so the
    /// route list is fetched inside the lock and cannot change while it is walked. A null route is
    /// traced and skipped with no result entry. A route not in the database gets UnknownRoute and
    /// is never passed to the router. Results are keyed by route, so a route given twice keeps only
    /// its last result.
    /// </summary>
    private Dictionary<Route, Result> CommonUnmakeRoutes(Func<IEnumerable<Route>> getRoutes, bool unmake, string caller)
      {

      var results = new Dictionary<Route, Result>();
      lock (_routingThreadsLock)
        {
        foreach (var attempt in getRoutes())
          {
          if (attempt == null)
            {
            Router.Trace.TraceEvent(TraceEventType.Error, "Got null route from callback", new object[] { "getRoutes" });
            continue;
            }

          // The route provider checks if the route is in the routes DB, but this is not guaranteed to be the case for all callers
          if (RouteDatabase.Instance.HasRoute(attempt) == false)
            {
            results[attempt] = Result.UnknownRoute;
            continue;
            }

          // Only an unmake consults the unrouting inhibitors; a drop (unmake false) always goes
          // straight to the router. The first inhibitor that objects wins, and the rest are not
          // asked.
          if (unmake)
            {
            if (_activeEngines.FirstOrDefault(candidate => candidate.InhibitsUnmakingExistingRoute(attempt)) is { } inhibitor)
              {
              ((TraceSource)Router.Trace).TraceEvent(TraceEventType.Warning, 0, $"CommonUnmakeRoutes: route {attempt} inhibited by {inhibitor}");
              results[attempt] = Result.Inhibited;
              inhibitor.HandleInhibitedUnmakingExistingRoute(attempt);
              continue;
              }
            }

          // Undefined counts as success here as well as Ok, so RouteUnmade is raised for both. The
          // event carries a deep clone, so handlers cannot alter the route held by the database.
          var result = Router.UnmakeRoute(attempt, caller);
          if (result is Result.Ok or Result.Undefined)
            OnRouteUnmade(new RouteEventArgs((Route)attempt.DeepClone()));

          results[attempt] = result;
          }
        }

      return results;
      }

    internal Result ReconnectRoute(Route route)
      {
      PriroraAssert.Assert(route != null);
      lock (_routingThreadsLock)
        {
        // A route no longer in the database reports DisconnectedRoute and is not re-added.
        return RouteDatabase.Instance.HasRoute(route) == false ? Result.DisconnectedRoute : Router.RemakeRoute(route);
        }
      }

    public override string ToString()
      {
      return "Routing server at " + Router?.ToString();
      }

    private static readonly List<Route> _emptyRoutes = new List<Route>();
    readonly IInhibitsRouting[] _routingEngines;
    readonly IInhibitsUnrouting[] _activeEngines;
    readonly object _routingThreadsLock = new object();
    readonly List<int> _routingThreads = new List<int>();

    [ImportingConstructor]
    private RoutingServer([ImportMany] IEnumerable<IInhibitsRouting> routingInhibitors, [ImportMany] IEnumerable<IInhibitsUnrouting> unroutingInhibitors)
      {
      _routingEngines = routingInhibitors.ToArray();
      _activeEngines = unroutingInhibitors.ToArray();
      }
    }
  }
