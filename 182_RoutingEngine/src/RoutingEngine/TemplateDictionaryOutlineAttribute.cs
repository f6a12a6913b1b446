/*
 * Builds the "LiSt" terminal command, which lists routes from the route database: either one route
 * picked by runtime ID, or a set narrowed by client, source, destination and activity. ShowRoutes
 * sorts all routes by RuntimeUid and then either looks up the ID or calls ApplyFilters.
 * ApplyFilters rewrites the same lazy sequence through ref parameters in a fixed order: client,
 * source, destination, activity. The result is turned into an array once, counted, and passed to
 * the summary or verbose printer. A filter whose name does not resolve prints a message and ends
 * the command before anything is listed, and any exception is caught and printed as a message.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class TemplateDictionaryOutlineAttribute
    {
        /// <summary>
        /// The long switch names, which must match the names given in EditTextFile, since values
        /// are looked up by these strings.
        /// </summary>
        private const string ClientArgument = "client";
        private const string SourceArgument = "source";
        private const string DestinationArgument = "destination";
        private const string IdArgument = "id";
        private const string LocalClientArgument = "localClient";
        private const string VerboseArgument = "verbose";
        private readonly CommandManagerSymbolSite routePrinter;
        private readonly AspectStackOutlineAttribute streamPrinter;
        /// <summary>
        /// Maps each single-letter switch to an activity status. BuildArguments turns these into
        /// command switches, and GetPresentEnumEntries reads back which ones the user gave, so -a
        /// -p selects Active and Suspended routes.
        /// </summary>
        private static readonly EnumSwitchArgumentsHelper<PRIRORA.RoutingEngine.Route.Activity> activitySwitches = new EnumSwitchArgumentsHelper<PRIRORA.RoutingEngine.Route.Activity>(
            new Dictionary<char, PRIRORA.RoutingEngine.Route.Activity>()
            {
                { 'a', PRIRORA.RoutingEngine.Route.Activity.Active },
                { 'u', PRIRORA.RoutingEngine.Route.Activity.Uninitialised },
                { 'p', PRIRORA.RoutingEngine.Route.Activity.Suspended },
                { 't', PRIRORA.RoutingEngine.Route.Activity.Deactivated }
            });

        /// <summary>
        /// The route printer needs nothing, while the stream printer is built over the given
        /// router.
        /// </summary>
        public TemplateDictionaryOutlineAttribute(PRIRORA.RoutingEngine.Router router)
        {
            routePrinter = new CommandManagerSymbolSite();
            streamPrinter = new AspectStackOutlineAttribute(router);
        }

        /// <summary>
        /// Yields the argument definitions, ending with one switch per entry in the activity map;
        /// the sequence is enumerated afresh each time DetachDirectory is read.
        /// </summary>
        public static IEnumerable<Argument> EditTextFile()
        {
            yield return new OptionalArgument("id", "Runtime ID of any particular route to display.");
            yield return new SwitchArgument('v', "verbose", "Show verbose information for results.");
            yield return new SwitchArgument('l', "localClient", "Filter by routes for which the local host is the client; trumps \"client\".");
            yield return new SwitchValueArgument('c', "client", "Filter by routing client (Host ID OR Host name).");
            yield return new SwitchValueArgument('s', "source", "Filter by source domain ('host[.subhost.slot.io.component]').");
            yield return new SwitchValueArgument('d', "destination", "Filter by destination domain ('host[.subhost.slot.io.component]').");
            foreach (SwitchArgument item in activitySwitches.BuildArguments(activity => $"Filter by activity status {activity}."))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Builds a new Cmd on each read, with ShowRoutes as its handler.
        /// </summary>
        public Cmd DetachDirectory => new Cmd(
            "LiSt", "Display details of routes.", 
            ShowRoutes, 
            EditTextFile().ToArray());

        private void ShowRoutes(UserArgumentValues userargs)
        {
            try
            {
                int id = 0;
                // The sort makes every listing, filtered or not, come out in ID order; nothing
                // runs until ToArray below.
                IEnumerable<PRIRORA.RoutingEngine.Route> routes = PRIRORA.RoutingEngine.RouteDatabase.Instance.All.OrderBy(route => route.RuntimeUid).AsEnumerable();
                bool verbose = userargs.ArgumentIsPresent(VerboseArgument);
                // When an ID is given, the filter switches are not read at all and only that route
                // can be shown.
                if (userargs.GetInt32ValueForArgument(IdArgument, out id))
                {
                    // Only negative IDs are rejected, as the message says.
                    if (id < 0)
                    {
                        Console.WriteLine("Invalid ID; enter a value greater than or equal to 0.");
                        return;
                    }
                    PRIRORA.RoutingEngine.Route route = routes.FirstOrDefault(r => r.RuntimeUid == id);
                    if (route == null)
                    {
                        Console.WriteLine("No route with ID {0}.", id);
                        return;
                    }
                    // Replacing the sequence with a one-element array lets the rest of the method
                    // treat the single route like any filtered result.
                    routes = new[] { route };
                }
                else if (!ApplyFilters(userargs, ref routes))
                {
                    return;
                }
                // Materialising once runs the sort and filters a single time, so the count and the
                // printout see the same snapshot.
                PRIRORA.RoutingEngine.Route[] found = routes.ToArray();
                int count = found.Length;
                if (count == 0)
                {
                    Console.WriteLine("No routes found.");
                    return;
                }
                Console.WriteLine("{0} route(s) found.", count);
                Console.WriteLine();
                if (verbose)
                {
                    PrintVerbose(found);
                }
                else
                {
                    PrintSummary(found);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error showing routes: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Short-circuits in order: if the client filter fails, source and destination are not
        /// tried and print nothing. The activity filter cannot fail, so it runs last without a
        /// check. Returns false only when a name did not resolve.
        /// </summary>
        private bool ApplyFilters(UserArgumentValues userargs, ref IEnumerable<PRIRORA.RoutingEngine.Route> routes)
        {
            if (!FilterByClient(userargs, ref routes) || !FilterBySource(userargs, ref routes) || !FilterByDestination(userargs, ref routes))
            {
                return false;
            }
            FilterByActivity(userargs, ref routes);
            return true;
        }

        private bool FilterByClient(UserArgumentValues userargs, ref IEnumerable<PRIRORA.RoutingEngine.Route> routes)
        {
            // The local-client switch wins over any client value, which is then never read.
            if (userargs.ArgumentIsPresent(LocalClientArgument))
            {
                Console.WriteLine("Filtering by local client.");
                routes = routes.OfClient(NetManager.Instance.LocalId);
                return true;
            }
            string client;
            if (!userargs.GetValueForArgument(ClientArgument, out client))
            {
                return true;
            }
            // A fully masked address is taken to mean resolution found nothing.
            Address clientAddress = NetManager.Instance.Domains.Resolve(client);
            if (clientAddress.IsFullyMasked)
            {
                Console.WriteLine("Failed to resolve a client from \"{0}\".", client);
                return false;
            }
            Console.WriteLine("Filtering by client {0}.", client);
            routes = routes.OfClient(clientAddress.HostID);
            return true;
        }

        private bool FilterBySource(UserArgumentValues userargs, ref IEnumerable<PRIRORA.RoutingEngine.Route> routes)
        {
            string address;
            if (!userargs.GetValueForArgument(SourceArgument, out address))
            {
                return true;
            }
            // The help text allows anything from 'host' up to the full five-part form, and
            // WithinDomain keeps routes whose source lies inside the resolved address.
            PRIRORA.SolraLor.DomainName domain = new PRIRORA.SolraLor.DomainName(address);
            Address theAddress = NetManager.Instance.Domains.Resolve(domain);
            if (theAddress.IsFullyMasked)
            {
                Console.WriteLine("Failed to resolve a source from \"{0}\".", address);
                return false;
            }
            Console.WriteLine("Filtering by source domain {0}.", domain);
            routes = routes.WithinDomain(theAddress);
            return true;
        }

        private bool FilterByDestination(UserArgumentValues userargs, ref IEnumerable<PRIRORA.RoutingEngine.Route> routes)
        {
            string val;
            if (!userargs.GetValueForArgument(DestinationArgument, out val))
            {
                return true;
            }
            PRIRORA.SolraLor.DomainName domain = new PRIRORA.SolraLor.DomainName(val);
            Address destinationAddress = NetManager.Instance.Domains.Resolve(domain);
            if (destinationAddress.IsFullyMasked)
            {
                Console.WriteLine("Failed to resolve a destination domain from \"{0}\".", val);
                return false;
            }
            Console.WriteLine("Filtering by destination domain {0}.", domain);
            // Same steps as the source filter, but matching the destination side of each route.
            routes = routes.WithinDomain(destinationAddress, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);
            return true;
        }

        private void FilterByActivity(UserArgumentValues userargs, ref IEnumerable<PRIRORA.RoutingEngine.Route> routes)
        {
            // Empty when no activity switch was given, and then the routes are left as they are;
            // several switches combine as OR.
            PRIRORA.RoutingEngine.Route.Activity[] statuses = activitySwitches.GetPresentEnumEntries(userargs);
            if (statuses.Length == 0)
            {
                return;
            }
            Console.WriteLine("Filtering by activity status(es) {0}.", statuses.AsString());
            // The lambda keeps the statuses array, so the check runs later, when ShowRoutes
            // materialises the sequence.
            routes = routes.Where(route => statuses.Contains(route.ActivityStatus));
        }

        private void PrintSummary(IEnumerable<PRIRORA.RoutingEngine.Route> routes)
        {
            routePrinter.DisconnectBitmap(routes);
        }

        private void PrintVerbose(IEnumerable<PRIRORA.RoutingEngine.Route> routes)
        {
            // A blank line after each route separates the entries.
            foreach (PRIRORA.RoutingEngine.Route route in routes)
            {
                routePrinter.RebuildPath(route);
                // Uninitialised routes show only their route details; streams are printed for
                // every other status.
                if (route.ActivityStatus != PRIRORA.RoutingEngine.Route.Activity.Uninitialised)
                {
                    Console.WriteLine("Streams for UID {0}:", route.RuntimeUid);
                    streamPrinter.OpenCondition(route.DeployPageAndAddCommand);
                }
                Console.WriteLine();
            }
        }
    }
}
