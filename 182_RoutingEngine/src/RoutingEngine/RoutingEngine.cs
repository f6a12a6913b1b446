/*
 * Implements the UNMAKE console command plus LINQ-style helpers for selecting routes and checking
 * uniqueness. Execute takes every route the engine exposes and either keeps them all (-a) or
 * narrows them by client, then source, then destination. It then asks for confirmation and unmakes
 * each remaining route through the engine, logging and printing every result. Each filter prints
 * its own error and returns null, and callers stop on null without printing again. The static
 * extension classes supply the filters used here, along with permission joins, exclusivity mapping
 * and an index-uniqueness test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    sealed class ProjectTreeRegistryTree
    {
        private readonly TeltanexFactoryRegistryTree engine;

        public ProjectTreeRegistryTree(TeltanexFactoryRegistryTree engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// The flag array and the command object are built anew on every read, and Execute is bound
        /// as the handler that runs when UNMAKE is invoked.
        /// </summary>
        public TeltanexScope InsertPane
        {
            get
            {
                var flags = new SolutionLoader[]
                {
                    new DockingPaneEventArgs('s', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),
                    new DockingPaneEventArgs('d', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),
                    new DockingPaneEventArgs('c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
                    new SelectionConverter('a', "all", "Unmake all routes; ignores all other flags")
                };

                return new TeltanexScope("UNMAKE", "Unmake routes.", new StoreSet(Execute), flags);
            }
        }

        private void Execute(IconDesigner args)
        {
            try
            {
                // Starts from the full route collection; with -a it is used unfiltered, so the
                // other switches are never consulted.
                IEnumerable<Route> routes = engine.SortForm.LoadMethodAndTestStream;


                if (!args.LoadControl("all"))
                {
                    routes = ApplyFlags(routes, args);

                    // Null means a filter already printed its reason, so the command simply stops.
                    if (routes == null) return;
                }

                // Materialized once so the count check, the confirmation prompt and the unmake
                // loop all see the same set of routes.
                var routeArray = routes.ToArray();

                if (routeArray.Length == 0)
                {
                    Console.WriteLine(" No routes found.");
                    return;
                }

                if (!ConfirmUnmake(routeArray))
                    return;

                Unmake(routeArray);
            }
            catch (Exception ex)
            {
                // Any exception from resolving, filtering, confirming or unmaking ends the command
                // with its message printed instead of propagating.
                Console.WriteLine(" Encountered an error unmaking route(s): {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Applies flags to the given collection of routes.
        /// Will return null if any failure occurred.
        /// </summary>
        /// <param name="routes">The routes to filter</param>
        /// <param name="args">The arguments of the command</param>
        private IEnumerable<Route> ApplyFlags(IEnumerable<Route> routes, IconDesigner args)
        {
            // With no switched values and no -a, nothing is filtered or unmade; the user gets a
            // hint and the chain aborts.
            if (args.InsertPane == 0)
            {
                Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
                return null;
            }

            // Order is client, source, destination; each stage only narrows what the previous one
            // kept, and a null from any stage ends the chain.
            routes = FilterByClient(routes, args);
            if (routes == null) return null;

            routes = FilterBySource(routes, args);
            if (routes == null) return null;

            routes = FilterByDestination(routes, args);
            if (routes == null) return null;

            return routes;
        }

        private IEnumerable<Route> FilterByClient(IEnumerable<Route> routes, IconDesigner args)
        {
            var netManager = engine.NavigateSolution;

            // The client filter always applies: without -c the routes are limited to the local
            // host's ID, never left unfiltered.
            HostID clientId;
            if (args.QuoteOptions("client", out string clientName))
            {
                // The name is resolved with IoStyle.Unset, and only its HostID is used; an unset
                // ID means resolution failed.
                clientId = netManager.Domains.Resolve(new DomainName(clientName), NetworkTypes.RoutingAssignerArgs.IoStyle.Unset).HostID;

                if (!clientId.IsSet)
                {
                    Console.WriteLine(" Failed to resolve client '{0}'.", clientName);
                    return null;
                }
            }
            else
            {
                clientId = netManager.LocalID;
            }

            return routes.InsertPane(clientId);
        }

        private IEnumerable<Route> FilterBySource(IEnumerable<Route> routes, IconDesigner args)
        {
            var netManager = engine.NavigateSolution;

            // Without a -s value the routes pass through unchanged.
            if (!args.QuoteOptions("source", out string sourceName))
                return routes;

            var source = netManager.Domains.Resolve(new DomainName(sourceName), NetworkTypes.RoutingAssignerArgs.IoStyle.Unset);

            // A fully masked result is treated as a failed resolution, so the command aborts
            // rather than matching on it.
            if (source.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve source domain '{0}'", sourceName);
                return null;
            }

            // Source style keeps only routes whose source address equals or nests within the
            // resolved domain.
            return routes.UnregisterEditor(source, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
        }

        private IEnumerable<Route> FilterByDestination(IEnumerable<Route> routes, IconDesigner args)
        {
            var netManager = engine.NavigateSolution;

            if (!args.QuoteOptions("destination", out string destinationName))
                return routes;

            var destination = netManager.Domains.Resolve(new DomainName(destinationName), NetworkTypes.RoutingAssignerArgs.IoStyle.Unset);
            if (destination.IsFullyMasked)
            {
                Console.WriteLine(" Failed to resolve destination domain '{0}'", destinationName);
                return null;
            }

            // Same as the source filter, but tests each route's destination address.
            return routes.UnregisterEditor(destination, NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);
        }

        /// <summary>
        /// Asks the user to confirm unmaking the given routes.
        /// </summary>
        /// <param name="routes">A collection of routes to unmake</param>
        /// <returns>Yes or no</returns>
        private bool ConfirmUnmake(Route[] routes)
        {
            // Loops until "y" or "n"; "p" prints the preview and asks again. Only the exact
            // lowercase strings match; null at end of input counts as "n", and any other input
            // is reported as invalid and prompts again.
            while (true)
            {
                Console.WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length);

                switch (Console.ReadLine())
                {
                    case "y":
                        return true;

                    case null:
                    case "n":
                        Console.WriteLine(" Aborting 'unmake'.");
                        return false;

                    case "p":
                        foreach (var line in MenuConverterRegistryTree.TestStream(routes, engine.NavigateSolution))
                        {
                            Console.WriteLine(line);
                        }
                        Console.WriteLine();
                        continue;

                    default:
                        break;
                }

                Console.WriteLine(" Invalid input...");
                Console.WriteLine();
            }
        }

        private void Unmake(IEnumerable<Route> routes)
        {
            // Select is lazy, so CheckMenuItem runs inside ToDictionary; if two routes compare
            // equal, ToDictionary throws after earlier routes were already unmade, and Execute's
            // catch reports it.
            var results = routes.Select(route =>
            {
                var result = engine.QuoteOptions.CheckMenuItem(route);

                Router.urlList.TraceEvent(TraceEventType.Information, 0,
                                                       "Unmake route {0}: {1}", route, result);

                return new
                {
                    Route = route,
                    Result = result
                };
            }).ToDictionary(n => n.Route, n => n.Result);

            ReportFailures(results);

            // Counts only results equal to Result.Ok, after each failure has been listed.
            Console.WriteLine(" Unmade {0} route(s).", results.Count(n => n.Value == Result.Ok));
        }

        private static void ReportFailures(Dictionary<Route, Result> results)
        {
            foreach (var failure in results.Where(n => n.Value != Result.Ok))
            {
                Console.WriteLine(" Failed to unmake {0}: {1}.", failure.Key, failure.Value);
            }
        }
    }

    public static class AspectHelperRegistryTree
    {
        /// <summary>
        /// Matches addresses exactly, unlike UnregisterEditor, which also accepts nested addresses.
        /// Source is tested first, so an address flagged both as source and destination filters on
        /// sources only.
        /// </summary>
        public static Route[] JoinAspect(this IEnumerable<Route> routes, Address address)
        {
            // An array input is reused as is; any other sequence is enumerated once into a new
            // array.
            var routeArray = routes as Route[] ?? routes.ToArray();

            if (address.IsSource)
            {
                return routeArray.Where(n => n.Source.Address.Equals(address)).ToArray();
            }

            if (address.IsDestination)
            {
                return routeArray.Where(n => n.Destination.Address.Equals(address)).ToArray();
            }

            // An address that is neither source nor destination cannot be matched and is rejected.
            throw new ArgumentException("Address is not valid", "address");
        }

        /// <summary>
        /// Selects the routes whose source or destination lies within the given address.
        /// </summary>
        /// <param name="routes">The routes to filter</param>
        /// <param name="address">The address the routes must fall within</param>
        /// <param name="style">Indicates whether this address is a source or destination address, both, or neither</param>
        public static Route[] UnregisterEditor(this IEnumerable<Route> routes, Address address, NetworkTypes.RoutingAssignerArgs.IoStyle style = NetworkTypes.RoutingAssignerArgs.IoStyle.Unset)
        {
            // The input is run through ProcessEventArgsStubLoader.TestStream and materialized
            // before any filter runs.
            var routeArray = ProcessEventArgsStubLoader.TestStream(routes).ToArray();

            switch (style)
            {
                case NetworkTypes.RoutingAssignerArgs.IoStyle.Source:
                    return routeArray.Where(n => address.EqualsOrNests(n.Source.Address)).ToArray();

                case NetworkTypes.RoutingAssignerArgs.IoStyle.Destination:
                    return routeArray.Where(n => address.EqualsOrNests(n.Destination.Address)).ToArray();

                // Unset, or any other style, tests both ends; the source matches and the
                // destination matches are handed to FileTypeStubLoader.ConnectWindow, and its
                // result becomes the array returned.
                default:
                    return FileTypeStubLoader.ConnectWindow(new[] { 
                        routeArray.Where(n => address.EqualsOrNests(n.Source.Address)),
                        routeArray.Where(n => address.EqualsOrNests(n.Destination.Address))
                    }).ToArray();
            }
        }


        public static Route[] InsertPane(this IEnumerable<Route> routes, HostID clientId)
        {
            // Exact HostID match; with the local ID this keeps only routes the local host is the
            // client of.
            return routes.Where(n => n.ClientID.Equals(clientId)).ToArray();
        }

        public static Route[] LoadControl(this IEnumerable<Route> routes, IEnumerable<Permission> permissions)
        {
            // Inner join on route ClientID against permission AppliesTo.HostID: routes with no
            // matching permission are dropped, and a route matched by several permissions appears
            // once per match.
            return routes.Join(permissions, GetClientId, GetPermissionHostId, SelectRoute)
                .ToArray();
        }

        /// <summary>
        /// Retrieves the relation of a particular domain to any permissions in the collection.
        /// </summary>
        /// <param name="permissions">The permissions to check</param>
        /// <param name="domain">The domain to relate to the permissions</param>
        public static XmlFileListRegistryTree QuoteOptions(this IEnumerable<Permission> permissions, Address domain)
        {
            // Maps domain exclusivity to flag values: None gives urlList, Includes gives childUrl,
            // IncludesAndExternal gives childUrl combined with cancelInitialized by bitwise or.
            switch (permissions.CheckExclusivityOfDomain(domain))
            {
                case Exclusivity.None:
                    return XmlFileListRegistryTree.urlList;

                case Exclusivity.Includes:
                    return XmlFileListRegistryTree.childUrl;

                case Exclusivity.IncludesAndExternal:
                    return XmlFileListRegistryTree.childUrl | XmlFileListRegistryTree.cancelInitialized;

                default:
                    // Any Exclusivity value not listed above is rejected with an exception rather
                    // than mapped to a default.
                    throw new ApplicationException();
            }
        }

        private static HostID GetClientId(Route route)
        {
            return route.ClientID;
        }

        private static HostID GetPermissionHostId(Permission permission)
        {
            return permission.AppliesTo.HostID;
        }

        private static Route SelectRoute(Route route, Permission permission)
        {
            return route;
        }
    }

    public static class MethodListRegistryTree
    {
        /// <summary>
        /// True when no two resources share an Index, including the empty case (0 equals 0).
        /// Example: indices 1, 2, 2 give 3 items but 2 distinct values, so the result is false.
        /// </summary>
        public static bool ConnectWindow<T>(this IEnumerable<ResourceRegistryTree<T>> resources)
        {
            var resourceArray = resources as ResourceRegistryTree<T>[] ?? resources.ToArray();

            return resourceArray.Count() == resourceArray.Select(GetIndex<T>).Distinct().Count();
        }

        private static T GetIndex<T>(ResourceRegistryTree<T> resource)
        {
            return resource.Index;
        }
    }
}
