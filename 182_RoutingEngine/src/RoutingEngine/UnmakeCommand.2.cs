/*
 * Implements the console UNMAKE command. Execute starts from every route, narrows the set through
 * FilterRoutes unless -a is given, asks the operator to confirm, then unmakes each route and
 * reports failures and the success count. The filters run in a fixed order: client, source,
 * destination, then ID. A filter returns null after printing its own message, which ends the
 * command. Any exception is caught and printed, so an error never leaves the console command loop.
 */
namespace PRIRORA.RoutingEngine {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;

  using PRIRORA.RoutingEngine;
  using PRIRORA.RoutingEngine.Diagnostics;
  using PRIRORA.SolraLor;
  using PRIRORA.CmdInterp;

  using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

  internal sealed class UnmakeCommand {
    private readonly IRoutingContext _context;
    public UnmakeCommand(IRoutingContext context) => _context = context;

    /// <summary>
    /// A new Cmd is built on every read. The long argument names given here are the keys Execute
    /// and the filters look up.
    /// </summary>
    public Cmd Command => new Cmd(
        "UNMAKE",
        "Unmake routes.",
        Execute,
        new OptionalArgument("ID", "The IDs of the routes to unmake (separated by commas)"),
        new SwitchValueArgument('s', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),
        new SwitchValueArgument('d', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),
        new SwitchValueArgument('c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
        new SwitchArgument('a', "all", "Unmake all routes; ignores all other flags"));

    [SuppressMessage("Microsoft.Maintainability", "CA1502: Avoid excessive complexity")]
    private void Execute(UserArgumentValues args) {
      try {
        IEnumerable<Route> routes = _context.Routes.All;

        // With -a, no filter runs, so routes of every client are included, not only the local
        // host's.
        if (!args.ArgumentIsPresent("all")) {
          routes = FilterRoutes(routes, args);
          if (routes == null)
            return;
        }

        var routesArray = routes.ToArray();

        // An empty selection prints a message and skips the confirmation prompt.
        if (routesArray.Length == 0)
          Console.WriteLine(" No routes found.");
        else if (ConfirmUnmake(routesArray))
          UnmakeRoutes(routesArray);
      } catch (Exception exc) {
        Console.WriteLine(" Encountered an error unmaking route(s): {0}.", exc.Message);
      }
    }

    private IEnumerable<Route> FilterRoutes(IEnumerable<Route> routes, UserArgumentValues args) {
      // Refuses to run with no arguments, so a bare UNMAKE cannot select routes implicitly.
      if (args.SuppliedCount == 0) {
        Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
        return null;
      }

      // This always runs, so without -c only the local host's routes remain before the other
      // filters apply.
      routes = FilterByClient(routes, args);
      if (routes == null)
        return null;

      routes = FilterBySource(routes, args);
      if (routes == null)
        return null;

      routes = FilterByDestination(routes, args);
      if (routes == null)
        return null;

      routes = FilterById(routes, args);
      if (routes == null)
        return null;

      return routes;
    }

    private static IEnumerable<Route> FilterById(IEnumerable<Route> routes, UserArgumentValues args) {
      if (!args.GetValueForArgument("ID", out string id))
        return null;

      var routesSeen = new List<Route>();
      var routesArray = routes.ToArray();
      Array.ForEach(
          id.Split(' ', ','),
          part => {
            if (UInt32.TryParse(part, out var uid)) {
              // IDs are matched only against routes that passed the earlier filters; unknown or
              // unparsable IDs are ignored silently.
              var route =
                  routesArray.FirstOrDefault(
                      p => p.RuntimeUid
                            == uid);
              if (route != null)
                routesSeen.Add(route);
            }
          });
      // Repeated IDs produce repeated entries here; UnmakeRoutes removes them with Distinct.
      return routesSeen;
    }

    private IEnumerable<Route> FilterByClient(IEnumerable<Route> routes, UserArgumentValues args) {
      var netManager = _context.NetManager;
      HostID client;
      if (args.GetValueForArgument("client", out string clientName)) {
        // An unresolved name is detected through the HostID not being set rather than through an
        // exception.
        client = netManager.Domains.Resolve(new DomainName(clientName)).HostID;
        if (!client.IsSet) {
          Console.WriteLine(" Failed to resolve client '{0}'.", clientName);
          return null;
        }
      } else
        client = netManager.LocalId;
      return routes.OfClient(client);
    }

    private IEnumerable<Route> FilterBySource(IEnumerable<Route> routes, UserArgumentValues args) {
      if (!args.GetValueForArgument("source", out string sourceName))
        return routes;

      var sourceDomain = _context.NetManager.Domains.Resolve(new DomainName(sourceName));
      // A fully masked domain is the resolver's result when the name could not be resolved.
      if (sourceDomain.IsFullyMasked) {
        Console.WriteLine(" Failed to resolve source domain '{0}'", sourceName);
        return null;
      }

      // Source filtering matches routes on their input side; the destination filter below uses the
      // output side.
      return routes.WithinDomain(sourceDomain, IoStyle.Input);
    }

    private IEnumerable<Route> FilterByDestination(IEnumerable<Route> routes, UserArgumentValues args) {
      if (!args.GetValueForArgument("destination", out string destName))
        return routes;

      var destDomain = _context.NetManager.Domains.Resolve(new DomainName(destName));
      if (destDomain.IsFullyMasked) {
        Console.WriteLine(" Failed to resolve destination domain '{0}'", destName);
        return null;
      }

      return routes.WithinDomain(destDomain, IoStyle.Output);
    }

    // Returns true if we should 'unmake' the routes (otherwise false).
    private bool ConfirmUnmake(Route[] routes) {
      // Loops until the operator answers exactly "y" or "n"; "p" prints the routes and asks again.
      // Input is case sensitive, so "Y" counts as invalid. End of input (null) counts as "n".
      while (true) {
        Console.WriteLine(
            " Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length);
        var line = Console.ReadLine();
        switch (line) {
          case "y":
            return true;
          case null:
          case "n":
            Console.WriteLine(" Aborting 'unmake'.");
            return false;
          case "p":
            foreach (var diagString in routes.BuildDiagnosticStrings(_context.NetManager))
              Console.WriteLine(diagString);
            Console.WriteLine();
            break;
          default:
            Console.WriteLine(" Invalid input...");
            Console.WriteLine();
            break;
        }
      }
    }

    private void UnmakeRoutes(IEnumerable<Route> routes) {
      var routingServer = _context.RoutingServer;
      // Every route is attempted even after a failure; results are kept per route so failures can
      // be listed and successes counted. A route listed twice by ID is unmade once.
      var unmakeAttempt =
          routes.Distinct().Select(
                route => new {
                  route,
                  unmakeResult = routingServer.UnmakeRoute(route)
                })
                          .ToDictionary(p => p.route, p => p.unmakeResult);

      ReportFailures(unmakeAttempt);
      Console.WriteLine(
          " Unmade {0} route(s).",
          unmakeAttempt.Count(p => p.Value == Result.Ok));
    }

    private static void ReportFailures(Dictionary<Route, Result> results) {
      // Only results other than Ok are printed, each with the route's string form and its Result
      // value.
      foreach (var r in results.Where(p => p.Value != Result.Ok)) {
        Console.WriteLine(" Failed to unmake {0}: {1}.", r.Key, r.Value);
      }
    }
  }
}
