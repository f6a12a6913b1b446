/*
 * Provides the terminal command UNMAKE, which selects routes from the route database, asks for
 * confirmation on the console and unmakes them through the RoutingServer passed to the
 * constructor. Unless -a is given, routes pass through client, source, destination and ID filters
 * in that order. A filter that cannot resolve its input prints a message and returns null, which
 * ends the command. The unmaking runs on a pool task, so the command returns at once; per-route
 * failures and the success count are printed when the task finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
    internal sealed class ActivityTypeDriveConverter {
        /// <summary>
        /// Performs the unmake and returns one Result for each route.
        /// </summary>
        private readonly RoutingServer routingServer;

        public ActivityTypeDriveConverter(RoutingServer nameToken) {
            this.routingServer = nameToken;
        }

        /// <summary>
        /// Each access builds a new Cmd bound to Unmake. The argument names declared here ("ID",
        /// "source", "destination", "client", "all") are the keys the filters read back.
        /// </summary>
        public Cmd AddCommand => new Cmd("UNMAKE", "Unmake routes.", Unmake, new OptionalArgument("ID", "The IDs" +
            " of the routes to unmake (separated by commas)"), new SwitchValueArgument('s', "source", "Domain of sources" +
            " or specific source ('host[.subhost.slot.name.component]')"), new SwitchValueArgument('d', "destination",
            "Domain of destinations" + " or specific destination ('host[.subhost.slot.name.component]')"), new SwitchValueArgument('c',
            "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
            new SwitchArgument('a', "all", "Unmake all routes; ignores all other flags"));

        private void Unmake(UserArgumentValues arguments) {
            try {
                // Starts from every route in the database. With "all" present no filter runs, not
                // even the default local-client filter.
                IEnumerable<Route> routes = RouteDatabase.Instance.All;
                if (!arguments.ArgumentIsPresent("all")) {
                    routes = FilterRoutes(routes, arguments);
                    // A null from the filters means a message has already been printed, so the
                    // command ends without further output.
                    if (routes == null) {
                        return;
                    }
                }

                // Materialised once so the count, the preview and the task all work on the same
                // snapshot.
                var selectedRoutes = routes.ToArray();
                if (selectedRoutes.Length == 0) {
                    Console.WriteLine(" No routes found.");
                    return;
                }

                bool confirmed = ConfirmUnmake(selectedRoutes);
                if (!confirmed) {
                    return;
                }

                // Unmake does not wait for this task, so an exception inside it is seen only by
                // the inner catch, which prints it in full.
                Task.Run(() => {
                    try {
                        ThreadManager.AddAndSetDebugName("Unmake Routes from Terminal");
                        UnmakeRoutes(selectedRoutes);
                    } catch (Exception exception) {
                        Console.WriteLine(" Unmake Routes from Terminal: {0}", exception);
                    } finally {
                        ThreadManager.ClearDebugName();
                    }
                });
            } catch (Exception exception) {
                Console.WriteLine(" Encountered an error unmaking route(s): {0}.", exception.Message);
            }
        }

        private IEnumerable<Route> FilterRoutes(IEnumerable<Route> routes, UserArgumentValues arguments) {
            // With no supplied values the command stops here with a hint instead of running the
            // filters.
            if (arguments.SuppliedCount == 0) {
                Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
                return null;
            }

            // Client filtering always applies and defaults to the local host, so -s alone still
            // selects only local routes.
            routes = FilterByClient(routes, arguments);
            if (routes == null) {
                return null;
            }

            routes = FilterBySource(routes, arguments);
            if (routes == null) {
                return null;
            }

            routes = FilterByDestination(routes, arguments);
            if (routes == null) {
                return null;
            }

            routes = FilterByIds(routes, arguments);
            if (routes == null) {
                return null;
            }

            return routes;
        }

        /// <summary>
        /// Tokens split on spaces or commas; tokens that are empty, non-numeric or match no route
        /// are skipped without a message. A repeated ID adds the route only once.
        /// </summary>
        private static IEnumerable<Route> FilterByIds(IEnumerable<Route> routes, UserArgumentValues arguments) {
            if (!arguments.GetValueForArgument("ID", out string ids)) {
                return routes;
            }

            var matchingRoutes = new List<Route>();
            // Copied to an array so each ID lookup scans a fixed list rather than enumerating the
            // incoming sequence again.
            Route[] allRoutes = routes.ToArray();
            foreach (string idText in ids.Split(new[] { ' ', ',' })) {
                if (uint.TryParse(idText, out uint id)) {
                    // The first route with that RuntimeUid is taken, and the result keeps the
                    // order in which the IDs were typed.
                    Route route = allRoutes.FirstOrDefault(candidate => candidate.RuntimeUid == id);
                    if (route != null && !matchingRoutes.Contains(route)) {
                        matchingRoutes.Add(route);
                    }
                }
            }

            return matchingRoutes;
        }

        private IEnumerable<Route> FilterByClient(IEnumerable<Route> routes, UserArgumentValues arguments) {
            HostID clientId;
            if (arguments.GetValueForArgument("client", out string client)) {
                // Host IDs and host names both go through DomainName resolution; an unset HostID
                // signals failure.
                HostID resolve = NetManager.Instance.Domains.Resolve(new DomainName(client)).HostID;
                clientId = resolve;
                if (!resolve.IsSet) {
                    Console.WriteLine(" Failed to resolve client '{0}'.", client);
                    return null;
                }
            } else {
                clientId = NetManager.Instance.LocalId;
            }

            return routes.OfClient(clientId);
        }

        private IEnumerable<Route> FilterBySource(IEnumerable<Route> routes, UserArgumentValues arguments) {
            if (!arguments.GetValueForArgument("source", out string source)) {
                return routes;
            }

            Address address = NetManager.Instance.Domains.Resolve(new DomainName(source));
            // A fully masked result from Resolve is treated as a failed lookup.
            if (address.IsFullyMasked) {
                Console.WriteLine(" Failed to resolve source domain '{0}'", source);
                return null;
            }

            // Sources are matched with IoStyle.TowardsRemoteApi, while destinations use
            // TowardsLocalApi.
            return routes.WithinDomain(address, IoStyle.TowardsRemoteApi);
        }

        private IEnumerable<Route> FilterByDestination(IEnumerable<Route> routes, UserArgumentValues arguments) {
            if (!arguments.GetValueForArgument("destination", out string destination)) {
                return routes;
            }

            Address address = NetManager.Instance.Domains.Resolve(new DomainName(destination));
            if (address.IsFullyMasked) {
                Console.WriteLine(" Failed to resolve destination domain '{0}'", destination);
                return null;
            }

            return routes.WithinDomain(address, IoStyle.TowardsLocalApi);
        }

        /// <summary>
        /// Loops until 'y' or 'n'; 'p' prints the routes and asks again. Input is compared exactly,
        /// so 'Y' or a trailing space counts as invalid. A null from ReadLine at end of input is
        /// treated like 'n'.
        /// </summary>
        private bool ConfirmUnmake(Route[] routes) {
            while (true) {
                Console.WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length);
                string input = Console.ReadLine();
                switch (input) {
                    case "y":
                        return true;
                    case null:
                    case "n":
                        Console.WriteLine(" Aborting 'unmake'.");
                        return false;
                    case "p":
                        foreach (string line in routes.BuildDiagnosticStrings()) {
                            Console.WriteLine(line);
                        }

                        Console.WriteLine();
                        continue;
                }

                Console.WriteLine(" Invalid input...");
                Console.WriteLine();
            }
        }

        private void UnmakeRoutes(IEnumerable<Route> routes) {
            // The server returns one Result per route. Failures are listed first, then the count
            // of routes that came back Ok.
            Dictionary<Route, Result> results = this.routingServer.UnmakeRoutes(routes, "UnmakeRoutes");
            ReportFailures(results);
            Console.WriteLine(" Unmade {0} route(s).", results.Count(entry => entry.Value == Result.Ok));
        }

        private static void ReportFailures(Dictionary<Route, Result> results) {
            foreach (KeyValuePair<Route, Result> failure in results.Where(entry => entry.Value != Result.Ok)) {
                Console.WriteLine(" Failed to unmake {0}: {1}.", failure.Key, failure.Value);
            }
        }
    }
}
