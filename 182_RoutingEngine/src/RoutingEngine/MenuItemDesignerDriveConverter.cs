/*
 * Builds the console command that lists routes from the route database, ordered by runtime UID,
 * either as a single route picked by ID or as a set narrowed by client, source, destination and
 * activity filters. The command's handler reads the parsed user arguments, narrows a lazy route
 * sequence step by step, then materialises it once into an array. That array goes to either a
 * summary print or a per-route verbose print. Address filters that cannot resolve their input
 * print a message and end the listing without output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;
using IO = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.RoutingEngine
{
    sealed internal class MenuItemDesignerDriveConverter
    {
        /// <summary>
        /// Used both for the summary print of all routes and for each route's details in verbose
        /// mode.
        /// </summary>
        private readonly ToolboxAttributeDriveConverter routePrinter;
        /// <summary>
        /// Built from the router passed to the constructor and used only in verbose mode, to print
        /// the streams of routes that are not uninitialised.
        /// </summary>
        private readonly PackageResolverDriveConverter streamPrinter;

        private const string DestinationArg = "destination";
        private const string LocalClientArg = "localClient";
        private const string IdArg = "id";
        private const string ClientArg = "client";
        private const string SourceArg = "source";
        private const string VerboseArg = "verbose";

        public MenuItemDesignerDriveConverter(Router router) {
            this.routePrinter = new ToolboxAttributeDriveConverter();
            this.streamPrinter = new PackageResolverDriveConverter(router);
        }

        /// <summary>
        /// Each read builds a new Cmd with ListRoutes as its handler and a fresh set of argument
        /// definitions from DeployCommand.
        /// </summary>
        public Cmd ReplacePage {
            get {
                return new Cmd(
                    "LiSt", "Display details of routes.", this.ListRoutes,
                    DeployCommand().ToArray()
                );
            }
        }

        /// <summary>
        /// Shared by DeployCommand, which builds the switches, and by FilterByActivity, which reads
        /// which of them were given. For example, passing a and p keeps Active and Suspended
        /// routes.
        /// </summary>
        private static readonly EnumSwitchArgumentsHelper<Route.Activity> activitySwitches = new EnumSwitchArgumentsHelper<Route.Activity>(
            new Dictionary<char, Route.Activity> {
                { 'a', Route.Activity.Active },
                { 'u', Route.Activity.Uninitialised },
                { 'p', Route.Activity.Suspended },
                { 't', Route.Activity.Deactivated },
            }
        );
        /// <summary>
        /// Yields the definitions lazily, so each enumeration creates new argument objects. The
        /// letters v, l, c, s and d sit alongside a, u, p and t from activitySwitches.
        /// </summary>
        public static IEnumerable<Argument> DeployCommand() {
            yield return new OptionalArgument(IdArg, "Runtime ID of any particular route to display.");
            yield return new SwitchArgument('v', VerboseArg, "Show verbose information for results.");
            // ClientArg is passed for the {0} placeholder, so the help text names the client
            // switch that this one overrides.
            yield return new SwitchArgument('l', LocalClientArg, "Filter by routes for which the local host is the client; trumps \"{0}\".", ClientArg);
            yield return new SwitchValueArgument('c', ClientArg, "Filter by routing client (Host ID OR Host name).");
            yield return new SwitchValueArgument('s', SourceArg, "Filter by source domain ('host[.subhost.slot.io.component]').");
            yield return new SwitchValueArgument('d', DestinationArg, "Filter by destination domain ('host[.subhost.slot.io.component]').");
            foreach (SwitchArgument switchArg in activitySwitches.BuildArguments(a => string.Format("Filter by activity status {0}.", a)))
                yield return switchArg;
        }

        private void ListRoutes(UserArgumentValues args) {
            try {
                int id;
                // The query is deferred. FirstOrDefault evaluates it in the ID path, and ToArray
                // evaluates it otherwise, after the filters have been stacked on.
                IEnumerable<Route> routes = (
                    from route in RouteDatabase.Instance.All
                    orderby route.RuntimeUid ascending
                    select route
                ).AsEnumerable();

                bool verbose = args.ArgumentIsPresent(VerboseArg);

                // A parsed ID takes precedence, and every filter switch is then ignored.
                if (args.GetInt32ValueForArgument(IdArg, out id)) {
                    if (id < 0) {
                        Console.WriteLine("Invalid ID; enter a value greater than or equal to 0.");
                        return;
                    }
                    // The UID is cast to int for the comparison, so an id of 5 matches the route
                    // whose RuntimeUid converts to 5.
                    Route route = routes.FirstOrDefault(r => (int)r.RuntimeUid == id);
                    if (route == null) {
                        Console.WriteLine("No route with ID {0}.", id);
                        return;
                    }
                    routes = new[] { route };
                }
                else {
                    // A false result means a filter has already printed why it failed, so nothing
                    // more is printed.
                    if (!this.ApplyFilters(args, ref routes))
                        return;
                }

                // Evaluating once means the count and the printed routes come from the same set,
                // and the filters run only once.
                Route[] snapshot = routes.ToArray();
                int count = snapshot.Length;
                if (count == 0) {
                    Console.WriteLine("No routes found.");
                    return;
                }

                Console.WriteLine("{0} route(s) found.", count);
                Console.WriteLine();
                if (verbose)
                    this.PrintVerbose(snapshot);
                else
                    this.PrintSummary(snapshot);
            }
            catch (Exception ex) {
                Console.WriteLine("Encountered an error showing routes: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Because &amp;&amp; short-circuits, a failed client resolution stops source and
        /// destination from being resolved at all. The activity filter cannot fail, so it is
        /// applied last, only after the others succeed.
        /// </summary>
        private bool ApplyFilters(UserArgumentValues args, ref IEnumerable<Route> routes) {
            if (!(
                this.FilterByClient(args, ref routes) &&
                this.FilterBySource(args, ref routes) &&
                this.FilterByDestination(args, ref routes)
            ))
                return false;
            this.FilterByActivity(args, ref routes);
            return true;
        }
        private bool FilterByClient(UserArgumentValues args, ref IEnumerable<Route> routes) {
            // This is checked before the client value, so the local switch wins when both are
            // given.
            if (args.ArgumentIsPresent(LocalClientArg)) {
                Console.WriteLine("Filtering by local client.");
                routes = routes.OfClient(NetManager.Instance.LocalId);
                return true;
            }
            string clientString;
            if (!args.GetValueForArgument(ClientArg, out clientString))
                return true;
            Address client = NetManager.Instance.Domains.Resolve(clientString);
            // A fully masked address is treated as a failed resolution.
            if (client.IsFullyMasked) {
                Console.WriteLine("Failed to resolve a client from \"{0}\".", clientString);
                return false;
            }
            Console.WriteLine("Filtering by client {0}.", clientString);
            // Only the host ID of the resolved address takes part in the filter.
            routes = routes.OfClient(client.HostID);
            return true;
        }
        private bool FilterBySource(UserArgumentValues args, ref IEnumerable<Route> routes) {
            string sourceString;
            if (!args.GetValueForArgument(SourceArg, out sourceString))
                return true;
            DomainName sourceDomain = new DomainName(sourceString);
            // The domain is resolved across all IO styles, but matching below uses only the input
            // side. FilterByDestination uses the output side instead.
            Address source = NetManager.Instance.Domains.Resolve(sourceDomain, IO.ALL);
            if (source.IsFullyMasked) {
                Console.WriteLine("Failed to resolve a source from \"{0}\".", sourceString);
                return false;
            }
            Console.WriteLine("Filtering by source domain {0}.", sourceDomain);
            routes = routes.WithinDomain(source, IO.INPUT);
            return true;
        }
        private bool FilterByDestination(UserArgumentValues args, ref IEnumerable<Route> routes) {
            string destinationString;
            if (!args.GetValueForArgument(DestinationArg, out destinationString))
                return true;
            DomainName destinationDomain = new DomainName(destinationString);
            Address destination = NetManager.Instance.Domains.Resolve(destinationDomain, IO.ALL);
            if (destination.IsFullyMasked) {
                Console.WriteLine("Failed to resolve a destination domain from \"{0}\".", destinationString);
                return false;
            }
            Console.WriteLine("Filtering by destination domain {0}.", destinationDomain);
            routes = routes.WithinDomain(destination, IO.OUTPUT);
            return true;
        }
        private void FilterByActivity(UserArgumentValues args, ref IEnumerable<Route> routes) {
            // With no activity switches given, routes are left untouched. With several, a route is
            // kept if its status matches any of them.
            Route.Activity[] entries = activitySwitches.GetPresentEnumEntries(args);
            if (entries.Length == 0)
                return;
            Console.WriteLine("Filtering by activity status(es) {0}.", entries.AsString(false, false, " ", null, null));
            // The lambda captures entries and runs lazily, when the snapshot is taken in
            // ListRoutes.
            routes = routes.Where(route => entries.Contains(route.ActivityStatus));
        }

        private void PrintSummary(IEnumerable<Route> routes) {
            this.routePrinter.SortVector(routes);
        }
        private void PrintVerbose(IEnumerable<Route> routes) {
            foreach (Route route in routes) {
                this.routePrinter.CleanAspect(route);
                // Uninitialised routes get only their details printed, with no stream section.
                // Every route is followed by a blank line.
                if (route.ActivityStatus != Route.Activity.Uninitialised) {
                    Console.WriteLine("Streams for UID {0}:", route.RuntimeUid);
                    this.streamPrinter.QuoteActivity(route.DeployPageAndAddCommand);
                }
                Console.WriteLine();
            }
        }
    }
}
