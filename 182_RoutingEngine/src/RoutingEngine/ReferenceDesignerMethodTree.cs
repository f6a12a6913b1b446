/*
 * Defines the terminal command UNMAKE and carries it out. Execute starts from every route in the
 * routing context and, unless -a is given, narrows them through client, source, destination and ID
 * filters. It asks for confirmation on the console, then hands the chosen routes to a background
 * task. Each filter prints a message and returns null when its argument cannot be resolved, and
 * that null stops the chain. The task unmakes each distinct route through the routing server, then
 * prints the failures and a count of successes. Small nested classes carry state into the
 * delegates passed to LINQ and Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
  internal sealed class ReferenceDesignerMethodTree
  {
    private readonly PRIRORA.RoutingEngine.IRoutingContext context;

    public ReferenceDesignerMethodTree(PRIRORA.RoutingEngine.IRoutingContext context)
    {
      this.context = context;
    }

    /// <summary>
    /// A new Cmd is built on each read, with Execute as its handler; the -a switch bypasses every
    /// filter.
    /// </summary>
    public Cmd PublishLine =>
      new Cmd("UNMAKE", "Unmake routes.", Execute,
        new Argument[5]
        {
          new OptionalArgument("ID", "The IDs of the routes to unmake (separated by commas)"),
          new SwitchValueArgument('s', "source",
            "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),
          new SwitchValueArgument('d', "destination",
            "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),
          new SwitchValueArgument('c', "client",
            "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
          new SwitchArgument('a', "all", "Unmake all routes; ignores all other flags")
        });

    /// <summary>
    /// Errors raised while filtering or confirming are caught and printed here; errors while
    /// unmaking happen on the task's thread and are caught in UnmakeRoutesTask.Execute.
    /// </summary>
    private void Execute(UserArgumentValues arguments)
    {
      try
      {
        var unmakeTask = new UnmakeRoutesTask
        {
          owner = this
        };
        IEnumerable<Route> routes = context.Routes.All;
        if (!arguments.ArgumentIsPresent("all"))
        {
          // A null from FilterRoutes means a message has already been printed, so the command just
          // returns.
          routes = FilterRoutes(routes, arguments);
          if (routes == null)
            return;
        }

        // Materialising once fixes the set that is counted, previewed, confirmed and then unmade.
        unmakeTask.routes = routes.ToArray();
        if (unmakeTask.routes.Length == 0)
        {
          Console.WriteLine(" No routes found.");
        }
        else
        {
          if (!ConfirmUnmake(unmakeTask.routes))
            return;
          // Not awaited: the terminal gets control back while routes are unmade in the background.
          Task.Run(unmakeTask.Execute);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(" Encountered an error unmaking route(s): {0}.", ex.Message);
      }
    }

    private IEnumerable<Route> FilterRoutes(IEnumerable<Route> routes,
      UserArgumentValues arguments)
    {
      // With no argument values at all, the command refuses to act rather than treating the
      // request as "all".
      if (arguments.SuppliedCount == 0)
      {
        Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
        return null;
      }

      // The client filter always applies and defaults to the local host, so "-s X" alone only
      // reaches routes whose client is local.
      routes = FilterByClient(routes, arguments);
      if (routes == null)
        return null;
      routes = FilterBySource(routes, arguments);
      if (routes == null)
        return null;
      routes = FilterByDestination(routes, arguments);
      if (routes == null)
        return null;
      routes = FilterById(routes, arguments);
      if (routes == null)
        return null;
      return routes;
    }

    private static IEnumerable<Route> FilterById(IEnumerable<Route> routes,
      UserArgumentValues arguments)
    {
      // Without an ID the routes pass through unchanged.
      if (!arguments.GetValueForArgument("ID", out var str))
        return routes;
      var routeList = new List<Route>();
      // Materialised so that each ID lookup does not re-run the earlier lazy filters.
      var array = routes.ToArray();
      // Pieces that fail to parse, including the empty piece between ", " in "3, 7", are skipped,
      // so "3, 7" yields the routes with RuntimeUid 3 and 7, in that order.
      foreach (var s in str.Split(' ', ','))
      {
        var matcher = new RouteIdMatcher();
        if (uint.TryParse(s, out matcher.id))
        {
          var route = array.FirstOrDefault(matcher.Matches);
          // A repeated ID adds the same route twice; UnmakeRoutes unmakes it once.
          if (route != null)
            routeList.Add(route);
        }
      }

      return routeList;
    }

    private IEnumerable<Route> FilterByClient(IEnumerable<Route> routes,
      UserArgumentValues arguments)
    {
      var netManager = context.NetManager;
      HostID hostId;
      if (arguments.GetValueForArgument("client", out var serverAndProject))
      {
        // The client text is resolved as a domain name, and only its host ID is used; an unset ID
        // counts as failure.
        hostId = netManager.Domains
          .Resolve(new DomainName(serverAndProject), PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Both)
          .HostID;
        if (!hostId.IsSet)
        {
          Console.WriteLine(" Failed to resolve client '{0}'.", serverAndProject);
          return null;
        }
      }
      else
      {
        hostId = netManager.LocalId;
      }

      return routes.OfClient(hostId);
    }

    private IEnumerable<Route> FilterBySource(IEnumerable<Route> routes,
      UserArgumentValues arguments)
    {
      var netManager = context.NetManager;
      if (!arguments.GetValueForArgument("source", out var serverAndProject))
        return routes;
      var domain = netManager.Domains.Resolve(new DomainName(serverAndProject),
        PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Both);
      // A fully masked domain is treated as a failed resolution.
      if (domain.IsFullyMasked)
      {
        Console.WriteLine(" Failed to resolve source domain '{0}'", serverAndProject);
        return null;
      }

      // Resolution uses both directions, but matching is done against the source side only.
      return routes.WithinDomain(domain, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
    }

    private IEnumerable<Route> FilterByDestination(IEnumerable<Route> routes,
      UserArgumentValues arguments)
    {
      var netManager = context.NetManager;
      if (!arguments.GetValueForArgument("destination", out var serverAndProject))
        return routes;
      var domain = netManager.Domains.Resolve(new DomainName(serverAndProject),
        PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Both);
      if (domain.IsFullyMasked)
      {
        Console.WriteLine(" Failed to resolve destination domain '{0}'", serverAndProject);
        return null;
      }

      return routes.WithinDomain(domain, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Dest);
    }

    /// <summary>
    /// Loops until 'y', 'n' or end of input; 'p' prints one diagnostic line per route and then asks
    /// again.
    /// </summary>
    private bool ConfirmUnmake(Route[] routes)
    {
      while (true)
      {
        Console.WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...",
          routes.Length);
        // ReadLine returns null when input ends, which is taken as "n".
        var str = Console.ReadLine();
        switch (str)
        {
          case "y":
            return true;
          case null:
          case "n":
            Console.WriteLine(" Aborting 'unmake'.");
            return false;
          case "p":
            foreach (var s in routes.BuildDiagnosticStrings(context.NetManager))
              Console.WriteLine(s);
            Console.WriteLine();
            break;
          default:
            Console.WriteLine(" Invalid input...");
            Console.WriteLine();
            break;
        }
      }
    }

    private void UnmakeRoutes(IEnumerable<Route> routes)
    {
      var routeUnmaker = new RouteUnmaker();
      routeUnmaker.routingServer = context.RoutingServer;
      // Each route is unmade one by one in sequence. The results are keyed by route, so a
      // repeated route is unmade once.
      var dictionary = routes.Distinct().Select(routeUnmaker.Unmake)
        .ToDictionary(pair => pair.Route,
          pair => pair.Result);
      ReportFailures(dictionary);
      // Failures have already been printed above; this counts only the Ok results.
      Console.WriteLine(" Unmade {0} route(s).", dictionary.Count(entry => entry.Value == PRIRORA.RoutingEngine.Result.Ok));
    }

    private static void ReportFailures(Dictionary<Route, PRIRORA.RoutingEngine.Result> results)
    {
      foreach (var keyValuePair in results.Where(entry => entry.Value != PRIRORA.RoutingEngine.Result.Ok))
        Console.WriteLine(" Failed to unmake {0}: {1}.", keyValuePair.Key, keyValuePair.Value);
    }

    /// <summary>
    /// Holds the routes and the owning command so that Task.Run can call a parameterless Execute.
    /// </summary>
    private sealed class UnmakeRoutesTask
    {
      public Route[] routes;
      public ReferenceDesignerMethodTree owner;

      public UnmakeRoutesTask()
      {
      }

      internal void Execute()
      {
        try
        {
          // The thread's debug name is set for the duration of the work and cleared in finally,
          // even when unmaking throws.
          ThreadManager.AddAndSetDebugName("Unmake Routes from Terminal");
          owner.UnmakeRoutes(routes);
        }
        catch (Exception ex)
        {
          Console.WriteLine(" Unmake Routes from Terminal: {0}", ex);
        }
        finally
        {
          ThreadManager.ClearDebugName();
        }
      }
    }

    /// <summary>
    /// One instance is made per ID piece; TryParse writes straight into its id field, and Matches
    /// compares that id with RuntimeUid.
    /// </summary>
    private sealed class RouteIdMatcher
    {
      public uint id;

      public RouteIdMatcher()
      {
      }

      internal bool Matches(Route route)
      {
        return route.RuntimeUid == id;
      }
    }

    private sealed class RouteUnmaker
    {
      public PRIRORA.RoutingEngine.RoutingServer routingServer;

      public RouteUnmaker()
      {
      }

      /// <summary>
      /// Pairs each route with its result so that UnmakeRoutes can key the dictionary by route.
      /// </summary>
      internal PackageResolverMethodTree<Route, PRIRORA.RoutingEngine.Result> Unmake(
        Route route)
      {
        var result = routingServer.UnmakeRoute(route);
        return new PackageResolverMethodTree<Route, PRIRORA.RoutingEngine.Result>(route, result);
      }
    }
  }
}
