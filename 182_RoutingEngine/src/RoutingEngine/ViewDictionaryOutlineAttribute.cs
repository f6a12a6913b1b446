/*
 * Builds the "UNMAKE" terminal command, which selects routes from the route database, asks the
 * user to confirm, and then removes them through the routing server on a background task. Without
 * -a, FilterRoutes narrows the routes by client, source, destination and then ID. A null result
 * from any step means an error was already printed, and the command stops. The selection is fixed
 * into an array before the prompt, so the routes previewed and confirmed are exactly the ones
 * passed to Unmake. The server returns one result per route; failures are printed one by one and
 * successes are counted.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class ViewDictionaryOutlineAttribute
    {
        /// <summary>
        /// Routing server that carries out the removal, supplied by the creator.
        /// </summary>
        private readonly RoutingServer routingFactory;

        public ViewDictionaryOutlineAttribute(RoutingServer routingFactory)
        {
            this.routingFactory = routingFactory;
        }

        public Cmd ReplacePage => new Cmd(
            "UNMAKE", "Unmake routes.", UnmakeRoutes,
            new Argument[]
            {
                new OptionalArgument("ID", "The IDs of the routes to unmake (separated by commas)"),
                new SwitchValueArgument('s', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),
                new SwitchValueArgument('d', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),
                new SwitchValueArgument('c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
                new SwitchArgument('a', "all", "Unmake all routes; ignores all other flags")
            });

        private void UnmakeRoutes(UserArgumentValues userArgs)
        {
            try
            {
                IEnumerable<PRIRORA.RoutingEngine.Route> routes = RouteDatabase.Instance.All;
                // -a skips every filter, including the default local-client filter, so routes of
                // all clients are selected.
                if (!userArgs.ArgumentIsPresent("all"))
                {
                    routes = FilterRoutes(routes, userArgs);
                    // Null here means a filter has already printed why it stopped, so nothing more
                    // is printed.
                    if (routes == null)
                    {
                        return;
                    }
                }
                // The array is the fixed selection that is shown, confirmed and removed, even if
                // the database changes meanwhile.
                PRIRORA.RoutingEngine.Route[] selected = routes.ToArray();
                if (selected.Length == 0)
                {
                    Console.WriteLine(" No routes found.");
                    return;
                }
                if (!ConfirmUnmake(selected))
                {
                    return;
                }
                // The removal runs on a thread-pool task, so the command returns at once. Its
                // output and any exception are printed from that task, and the outer catch below
                // never sees them.
                Task.Run(() =>
                {
                    try
                    {
                        // The debug name is cleared in finally, whether or not Unmake throws.
                        ThreadManager.AddAndSetDebugName("Unmake Routes from Terminal");
                        this.Unmake(selected);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(" Unmake Routes from Terminal: {0}", ex);
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Encountered an error unmaking route(s): {0}.", ex.Message);
            }
        }

        private IEnumerable<PRIRORA.RoutingEngine.Route> FilterRoutes(IEnumerable<PRIRORA.RoutingEngine.Route> routes, UserArgumentValues userargs)
        {
            // Without -a, at least one argument value must be given. This stops a bare UNMAKE from
            // falling through to the client default and removing every local-client route.
            if (userargs.SuppliedCount == 0)
            {
                Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
                return null;
            }
            // The client filter always applies: with no client value, only routes whose client is
            // the local host remain. Each later filter works on what the earlier ones left.
            routes = FilterByClient(routes, userargs);
            if (routes == null)
            {
                return null;
            }
            routes = FilterBySource(routes, userargs);
            if (routes == null)
            {
                return null;
            }
            routes = FilterByDestination(routes, userargs);
            if (routes == null)
            {
                return null;
            }
            routes = FilterByIds(routes, userargs);
            if (routes == null)
            {
                return null;
            }
            return routes;
        }

        /// <summary>
        /// IDs are matched only among routes that passed the earlier filters, so an ID whose route
        /// has another client is skipped without a message. The text is split on spaces and commas,
        /// and empty, negative, non-numeric or unmatched pieces are dropped. For example, "2, x,7"
        /// splits into "2", "", "x" and "7", which selects routes 2 and 7 if present.
        /// </summary>
        private static IEnumerable<PRIRORA.RoutingEngine.Route> FilterByIds(IEnumerable<PRIRORA.RoutingEngine.Route> routes, UserArgumentValues userargs)
        {
            string ids;
            if (!userargs.GetValueForArgument("ID", out ids))
            {
                return routes;
            }
            List<PRIRORA.RoutingEngine.Route> selection = new List<PRIRORA.RoutingEngine.Route>();
            // Copied to an array once, so each ID lookup does not re-run the filter chain.
            PRIRORA.RoutingEngine.Route[] candidates = routes.ToArray();
            foreach (string idText in ids.Split(new[] { ' ', ',' }))
            {
                uint r = 0U;
                if (uint.TryParse(idText, out r))
                {
                    PRIRORA.RoutingEngine.Route route = candidates.FirstOrDefault(candidate => candidate.RuntimeUid == r);
                    if (route != null && !selection.Contains(route))
                    {
                        // A repeated ID is added only once, so "3,3" selects route 3 once.
                        selection.Add(route);
                    }
                }
            }
            return selection;
        }

        private IEnumerable<PRIRORA.RoutingEngine.Route> FilterByClient(IEnumerable<PRIRORA.RoutingEngine.Route> routes, UserArgumentValues userargs)
        {
            HostID clientID;
            string client;
            if (userargs.GetValueForArgument("client", out client))
            {
                Address theAddress = NetManager.Instance.Domains.Resolve(new DomainName(client));
                clientID = theAddress.HostID;
                // Failure here is judged by the host ID not being set, while source and
                // destination check for a fully masked address.
                if (!clientID.IsSet)
                {
                    Console.WriteLine(" Failed to resolve client '{0}'.", client);
                    return null;
                }
            }
            else
            {
                clientID = NetManager.Instance.LocalId;
            }
            return routes.OfClient(clientID);
        }

        private IEnumerable<PRIRORA.RoutingEngine.Route> FilterBySource(IEnumerable<PRIRORA.RoutingEngine.Route> routes, UserArgumentValues userargs)
        {
            string source;
            if (!userargs.GetValueForArgument("source", out source))
            {
                return routes;
            }
            // WithinDomain keeps routes whose source lies inside the resolved address, which may
            // be a whole host or one endpoint.
            Address theAddress = NetManager.Instance.Domains.Resolve(new DomainName(source));
            if (theAddress.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve source domain '{0}'", source);
                return null;
            }
            return routes.WithinDomain(theAddress);
        }

        private IEnumerable<PRIRORA.RoutingEngine.Route> FilterByDestination(IEnumerable<PRIRORA.RoutingEngine.Route> routes, UserArgumentValues userargs)
        {
            string destination;
            if (!userargs.GetValueForArgument("destination", out destination))
            {
                return routes;
            }
            Address theAddress = NetManager.Instance.Domains.Resolve(new DomainName(destination));
            if (theAddress.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve destination domain '{0}'", destination);
                return null;
            }
            return routes.WithinDomain(theAddress, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.destination);
        }

        /// <summary>
        /// Repeats until the answer is exactly "y" or "n"; "p" prints the selection and asks again.
        /// Matching is case-sensitive with no trimming. End of input (null) counts as "n".
        /// </summary>
        private bool ConfirmUnmake(PRIRORA.RoutingEngine.Route[] routes)
        {
            while (true)
            {
                Console.WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length);
                string answer = Console.ReadLine();
                switch (answer)
                {
                    case "y":
                        return true;
                    case null:
                    case "n":
                        Console.WriteLine(" Aborting 'unmake'.");
                        return false;
                    case "p":
                        // The preview prints the same array that "y" will remove.
                        foreach (string line in routes.BuildDiagnosticStrings())
                        {
                            Console.WriteLine(line);
                        }
                        Console.WriteLine();
                        continue;
                    default:
                        Console.WriteLine(" Invalid input...");
                        Console.WriteLine();
                        continue;
                }
            }
        }

        private void Unmake(IEnumerable<PRIRORA.RoutingEngine.Route> routes)
        {
            // Only Result.Ok counts as unmade. Every other value is printed as a failure first, so
            // the total follows the failure lines; if 5 routes return 3 Ok, two failure lines come
            // before "Unmade 3 route(s)."
            Dictionary<PRIRORA.RoutingEngine.Route, PRIRORA.RoutingEngine.Result> removals = this.routingFactory.UnmakeRoutes(routes, "UnmakeRoutes");
            ReportFailures(removals);
            Console.WriteLine(" Unmade {0} route(s).", removals.Count(removal => removal.Value == PRIRORA.RoutingEngine.Result.Ok));
        }

        private static void ReportFailures(Dictionary<PRIRORA.RoutingEngine.Route, PRIRORA.RoutingEngine.Result> removals)
        {
            // Prints each route and its result through their string forms.
            foreach (KeyValuePair<PRIRORA.RoutingEngine.Route, PRIRORA.RoutingEngine.Result> kvp in removals.Where(removal => removal.Value != PRIRORA.RoutingEngine.Result.Ok))
            {
                Console.WriteLine(" Failed to unmake {0}: {1}.", kvp.Key, kvp.Value);
            }
        }
    }
}
