/*
 * Builds the console "UNMAKE" command, which removes routes from the route database. The handler
 * starts from every route. Unless -a is given, it narrows them by client, then source, then
 * destination, then ID, and stops at the first filter that fails. The user then confirms at the
 * console. The chosen routes are copied into an UnmakeTask that runs on a pool task and calls back
 * into this manager. The manager unmakes them through the RoutingServer given to the constructor
 * and prints the failures and the success count.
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

namespace PRIRORA.RoutingEngine
{
    internal sealed class PluginHelperDirectoryManager
    {
        readonly RoutingServer routingServer;

        public PluginHelperDirectoryManager(RoutingServer routingServer)
        {
            this.routingServer = routingServer;
        }

        /// <summary>
        /// Each read builds a new Cmd bound to OnUnmake. The filter methods read these arguments
        /// back by their long names: "ID", "source", "destination", "client" and "all".
        /// </summary>
        public Cmd ReplaceDomain { get { return new Cmd("UNMAKE", "Unmake routes.", OnUnmake,
            new OptionalArgument("ID", "The IDs of the routes to unmake (separated by commas)"),
            new SwitchValueArgument('s', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),
            new SwitchValueArgument('d', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),
            new SwitchValueArgument('c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
            new SwitchArgument('a', "all", "Unmake all routes; ignores all other flags")
        ); } }

        /// <summary>
        /// It returns without unmaking when a filter returns null, when nothing matches, or when
        /// the user declines. Exceptions thrown before the task starts are printed rather than
        /// rethrown.
        /// </summary>
        void OnUnmake(UserArgumentValues args)
        {
            try
            {
                var unmakeTask = new UnmakeTask();
                unmakeTask.owner = this;

                IEnumerable<Route> routes = RouteDatabase.Instance.All;

                // With -a the full set is kept and every other switch is ignored.
                if (!args.ArgumentIsPresent("all"))
                {
                    routes = FilterRoutes(routes, args);

                    if (routes == null)
                        return;
                }

                // The selection is fixed here, so the count shown, the preview and the routes
                // unmade all come from one array.
                unmakeTask.routes = routes.ToArray();

                if (unmakeTask.routes.Length == 0)
                {
                    Console.WriteLine(" No routes found.");
                    return;
                }

                if (!ConfirmUnmake(unmakeTask.routes))
                    return;

                // The command returns before any route is unmade, and errors inside the task are
                // handled by UnmakeTask.Run, not by the catch below.
                Task.Run((Action)unmakeTask.Run);
            }
            catch (Exception e)
            {
                Console.WriteLine(" Encountered an error unmaking route(s): {0}.", e.Message);
            }
        }

        /// <summary>
        /// A null result means a message has already been printed and the command should stop. The
        /// client filter applies even without -c, so routes of other clients are dropped. For
        /// example, "-s X" alone keeps only local-client routes whose source lies within X.
        /// </summary>
        IEnumerable<Route> FilterRoutes(IEnumerable<Route> routes, UserArgumentValues args)
        {
            if (args.SuppliedCount == 0)
            {
                Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
                return null;
            }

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

        /// <summary>
        /// Parts split on spaces and commas, and anything that is not a uint is skipped, including
        /// the empty part produced by ", ". Results follow the order of the listed IDs, and IDs
        /// that match nothing leave the list shorter or empty.
        /// </summary>
        static IEnumerable<Route> FilterById(IEnumerable<Route> routes, UserArgumentValues args)
        {
            if (!args.GetValueForArgument("ID", out string id))
                return routes;

            var routeList = new List<Route>();
            Route[] routeArray = routes.ToArray();

            foreach (string part in id.Split(' ', ','))
            {
                var idMatcher = new IdMatcher();

                // TryParse writes straight into the matcher's field, so Matches compares against
                // the parsed value.
                if (uint.TryParse(part, out idMatcher.id))
                {
                    // Only the first route with a matching RuntimeUid is taken. An ID listed twice
                    // adds that route once.
                    Route route = routeArray.FirstOrDefault(idMatcher.Matches);

                    if (route != null && !routeList.Contains(route))
                        routeList.Add(route);
                }
            }

            return routeList;
        }

        IEnumerable<Route> FilterByClient(IEnumerable<Route> routes, UserArgumentValues args)
        {
            // Without -c the local host ID is used, so the default is routes whose client is this
            // host.
            HostID client;

            if (args.GetValueForArgument("client", out string clientString))
            {
                client = NetManager.Instance.Domains.Resolve(new DomainName(clientString), IoStyle.Both).HostID;

                // A name that resolves to an address with an unset HostID is treated as a failed
                // lookup.
                if (!client.IsSet)
                {
                    Console.WriteLine(" Failed to resolve client '{0}'.", clientString);
                    return null;
                }
            }
            else
                client = NetManager.Instance.LocalId;

            return routes.OfClient(client);
        }

        IEnumerable<Route> FilterBySource(IEnumerable<Route> routes, UserArgumentValues args)
        {
            // Without -s every route passes unchanged.
            if (!args.GetValueForArgument("source", out string source))
                return routes;

            Address src = NetManager.Instance.Domains.Resolve(new DomainName(source), IoStyle.Both);

            // A fully masked result is treated as a failed lookup, not as a domain matching
            // everything.
            if (src.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve source domain '{0}'", source);
                return null;
            }

            return routes.WithinDomain(src, IoStyle.Source);
        }

        IEnumerable<Route> FilterByDestination(IEnumerable<Route> routes, UserArgumentValues args)
        {
            // Destination filtering mirrors the source filter but matches on the destination side.
            if (!args.GetValueForArgument("destination", out string destination))
                return routes;

            Address dest = NetManager.Instance.Domains.Resolve(new DomainName(destination), IoStyle.Both);

            if (dest.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve destination domain '{0}'", destination);
                return null;
            }

            return routes.WithinDomain(dest, IoStyle.Dest);
        }

        /// <summary>
        /// Returns true only for "y". A null line from ReadLine counts as an abort, the same as
        /// "n".
        /// </summary>
        bool ConfirmUnmake(Route[] routes)
        {
            // The loop repeats until the input is exactly "y" or "n", or input ends. Matching is case-sensitive,
            // and "p" shows the preview and asks again.
            while (true)
            {
                Console.WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length);
                string result = Console.ReadLine();

                if (result == null)
                {
                    Console.WriteLine(" Aborting 'unmake'.");
                    return false;
                }

                switch (result)
                {
                    case "y":
                        return true;

                    case "n":
                        Console.WriteLine(" Aborting 'unmake'.");
                        return false;

                    case "p":
                        // All preview strings are built before any is printed.
                        string[] routeStrings = routes.BuildDiagnosticStrings().ToArray();

                        foreach (string routeString in routeStrings)
                            Console.WriteLine(routeString);

                        Console.WriteLine();
                        break;

                    default:
                        Console.WriteLine(" Invalid input...");
                        Console.WriteLine();
                        break;
                }
            }
        }

        /// <summary>
        /// This runs on the task thread. If the results hold 5 entries and 2 are not Ok, two
        /// failure lines print, then "Unmade 3 route(s)".
        /// </summary>
        void UnmakeRoutes(IEnumerable<Route> routes)
        {
            Dictionary<Route, Result> results = this.routingServer.UnmakeRoutes(routes, "UnmakeRoutes");
            ReportFailures(results);
            Console.WriteLine(" Unmade {0} route(s).", results.Count(kvp => kvp.Value == Result.Ok));
        }

        static void ReportFailures(Dictionary<Route, Result> results)
        {
            foreach (KeyValuePair<Route, Result> kvp in results.Where(r => !(r.Value == Result.Ok)))
            {
                Console.WriteLine(" Failed to unmake {0}: {1}.", kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Carries the owner and the route array to the pool thread, so both fields must be set
        /// before Run is started.
        /// </summary>
        sealed class UnmakeTask
        {
            public PluginHelperDirectoryManager owner;
            public Route[] routes;

            internal void Run()
            {
                try
                {
                    // The debug name is set for the duration of the unmake and cleared in finally,
                    // even when an exception is printed.
                    ThreadManager.AddAndSetDebugName("Unmake Routes from Terminal");
                    owner.UnmakeRoutes(routes);
                }
                catch (Exception innerE)
                {
                    Console.WriteLine(" Unmake Routes from Terminal: {0}", innerE);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }

        /// <summary>
        /// Holds a parsed ID so that Matches can be passed as the predicate to FirstOrDefault.
        /// </summary>
        sealed class IdMatcher
        {
            public uint id;

            internal bool Matches(Route route)
            {
                return route.RuntimeUid == this.id;
            }
        }
    }
}
