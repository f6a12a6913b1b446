/*
 * Builds the console UNMAKE command. Routes come from the routing context and are filtered in turn
 * by client (the local host by default), source domain, destination domain and an ID list, or
 * taken whole with `-a`. The user must confirm, with an optional preview. Each distinct route is
 * then unmade through the routing server, and failures and a success count are printed. Filter
 * helpers return null after printing their own error, which stops the command. Any exception is
 * caught and shown as one message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;

namespace PRIRORA.RoutingEngine
{
    internal sealed class UnmakeRoutesCommand
    {
        private readonly IRoutingContext routingContext;

        public UnmakeRoutesCommand(IRoutingContext routingContext)
        {
            this.routingContext = routingContext;
        }

        /// <summary>
        /// A new `Cmd` is built on every read of the property.
        /// </summary>
        public Cmd Command
        {
            get
            {
                return new Cmd(
                    "UNMAKE",
                    "Unmake routes.",
                    UnmakeRoutes,
                    new OptionalArgument("ID", "The IDs of the routes to unmake (separated by commas)"),
                    new SwitchValueArgument('s', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),
                    new SwitchValueArgument('d', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),
                    new SwitchValueArgument('c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
                    new SwitchArgument('a', "all", "Unmake all routes; ignores all other flags")
                );
            }
        }

        private void UnmakeRoutes(UserArgumentValues arguments)
        {
            try
            {
                IEnumerable<Route> routes = routingContext.Routes.All;

                // With `-a`, no filter runs, not even the local-client default, so routes of every
                // client are included.
                if (!arguments.ArgumentIsPresent("all"))
                {
                    routes = UnmakeRoutes_ApplyArguments(routes, arguments);
                    if (routes == null)
                        return;
                }

                // The array is built once so that the count, the preview and the execution all see
                // the same routes.
                var routesArray = routes.ToArray();
                if (routesArray.Length == 0)
                {
                    Console.WriteLine(" No routes found.");
                    return;
                }

                if (!getYesConfirmation(routesArray))
                    return;

                UnmakeRoutes_Execute(routesArray);
            }
            catch (Exception x)
            {
                Console.WriteLine(" Encountered an error unmaking route(s): {0}.", x.Message);
            }
        }

        private IEnumerable<Route> UnmakeRoutes_ApplyArguments(IEnumerable<Route> routes, UserArgumentValues arguments)
        {
            // With no supplied argument at all, the command refuses rather than acting on the
            // local client's routes.
            if (arguments.SuppliedCount == 0)
            {
                Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
                return null;
            }

            // Filters run in the order client, source, destination, ID. IDs are therefore looked
            // up only among routes that survived the earlier filters, and any other ID is silently
            // ignored.
            routes = UnmakeRoutes_ApplyClientArgument(routes, arguments);
            if (routes == null)
                return null;

            routes = UnmakeRoutes_ApplySourceArgument(routes, arguments);
            if (routes == null)
                return null;

            routes = UnmakeRoutes_ApplyDestinationArgument(routes, arguments);
            if (routes == null)
                return null;

            routes = UnmakeRoutes_ApplyRouteUidArgument(routes, arguments);
            if (routes == null)
                return null;

            return routes;
        }

        private static IEnumerable<Route> UnmakeRoutes_ApplyRouteUidArgument(IEnumerable<Route> routes, UserArgumentValues arguments)
        {
            string idsString;
            if (!arguments.GetValueForArgument("ID", out idsString))
                return routes;

            var selectedRoutes = new List<Route>();
            var availableRouteList = routes.ToArray();
            // The list splits on spaces and commas. Empty pieces (as in "3, 4"), non-numbers and
            // unknown IDs fail to match and are skipped. For example, "3,x,3" adds route 3 twice.
            foreach (var idString in idsString.Split(new[] { ' ', ',' }))
            {
                uint id;
                if (uint.TryParse(idString, out id))
                {
                    var route = availableRouteList.FirstOrDefault(r => r.RuntimeUid == id);
                    if (route != null)
                        selectedRoutes.Add(route);
                }
            }
            // Duplicate IDs add the same route twice; UnmakeRoutes_Execute unmakes it once.
            return selectedRoutes;
        }

        private IEnumerable<Route> UnmakeRoutes_ApplyClientArgument(IEnumerable<Route> routes, UserArgumentValues arguments)
        {
            var netManager = routingContext.NetManager;
            HostID clientHostId;

            string clientsString;
            if (arguments.GetValueForArgument("client", out clientsString))
            {
                // The name resolves to a domain whose `HostID` is taken. An unset `HostID` means
                // resolution failed.
                clientHostId = netManager.Domains.Resolve(new DomainName(clientsString), IoStyle.BOTH).HostID;
                if (!clientHostId.IsSet)
                {
                    Console.WriteLine(" Failed to resolve client '{0}'.", clientsString);
                    return null;
                }
            }
            else
            {
                clientHostId = netManager.LocalId;
            }

            // Without `-c`, this falls back to routes whose client is the local host.
            return routes.OfClient(clientHostId);
        }

        private IEnumerable<Route> UnmakeRoutes_ApplySourceArgument(IEnumerable<Route> routes, UserArgumentValues arguments)
        {
            var netManager = routingContext.NetManager;
            string sourcesString;
            if (!arguments.GetValueForArgument("source", out sourcesString))
                return routes;

            var source = netManager.Domains.Resolve(new DomainName(sourcesString), IoStyle.BOTH);
            // A fully masked result marks a failed resolution. It must not go on to act as a
            // domain filter.
            if (source.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve source domain '{0}'", sourcesString);
                return null;
            }

            // Sources are matched on the route's input side (`IoStyle.INPUT`) and destinations on
            // its output side (`IoStyle.OUTPUT`).
            return routes.WithinDomain(source, IoStyle.INPUT);
        }

        private IEnumerable<Route> UnmakeRoutes_ApplyDestinationArgument(IEnumerable<Route> routes, UserArgumentValues arguments)
        {
            var netManager = routingContext.NetManager;
            string destinationsString;
            if (!arguments.GetValueForArgument("destination", out destinationsString))
                return routes;

            var destination = netManager.Domains.Resolve(new DomainName(destinationsString), IoStyle.BOTH);
            if (destination.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve destination domain '{0}'", destinationsString);
                return null;
            }

            return routes.WithinDomain(destination, IoStyle.OUTPUT);
        }

        private bool getYesConfirmation(Route[] routes)
        {
            // The loop asks again after a preview or invalid input. Only "y", "n" or end of input
            // end it.
            while (true)
            {
                Console.WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length);
                // A null line from a closed input stream is taken as "n".
                switch (Console.ReadLine())
                {
                    case "y":
                        return true;
                    case null:
                    case "n":
                        Console.WriteLine(" Aborting 'unmake'.");
                        return false;
                    case "p":
                        foreach (var diagnosticString in routes.BuildDiagnosticStrings(this.routingContext.NetManager))
                            Console.WriteLine(diagnosticString);
                        Console.WriteLine();
                        break;
                    default:
                        Console.WriteLine(" Invalid input...");
                        Console.WriteLine();
                        break;
                }
            }
        }

        private void UnmakeRoutes_Execute(IEnumerable<Route> routes)
        {
            var routingServer = routingContext.RoutingServer;
            // `Distinct` means a route listed twice is unmade once, and it also stops
            // `ToDictionary` from throwing on a duplicate key. `ToDictionary` forces every unmake
            // to run before any result is printed.
            var results = routes
                .Distinct()
                .Select(r =>
                {
                    var unmakeResult = routingServer.UnmakeRoute(r);
                    return new DataItem<Route, Result>(r, unmakeResult);
                })
                .ToDictionary(datum => datum.Route, datum => datum.Result);
            LogFailedResults(results);
            // Counts only `Ok` results. For example, five distinct routes with one failure print
            // "Unmade 4 route(s)" after one failure line.
            Console.WriteLine(" Unmade {0} route(s).", results.Count(r => r.Value == Result.Ok));
        }

        private static void LogFailedResults(Dictionary<Route, Result> results)
        {
            foreach (var unmadeRoute in results.Where(r => r.Value != Result.Ok))
                Console.WriteLine(" Failed to unmake {0}: {1}.", unmadeRoute.Key, unmadeRoute.Value);
        }
    }
}
