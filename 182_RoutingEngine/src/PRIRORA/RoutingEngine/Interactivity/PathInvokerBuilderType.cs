/*
 * Builds the interactive SHOW command for listing routes held in the routing context's repository.
 * ViewGroup declares the switches, and UncheckDisk wraps them with ShowRoutes as the handler.
 * ShowRoutes takes the repository's routes ordered by creation time. It then either picks one
 * route by ID or narrows the sequence through client, source, destination and activity filters,
 * and prints a count. Routes are shown either as one table, or, with the verbose switch, as one
 * table per route followed by its streams. The table layout is fixed once in the constructor by
 * CreateTabulator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

using static System.Console;

namespace PRIRORA.RoutingEngine.Interactivity {
    /// <summary>
    /// Provides a CMD interpreter user command, via the UncheckDisk property, for showing details about routes currently in the repository of 
    /// a native module's routing context.
    /// </summary>
    internal sealed class PathInvokerBuilderType {

        // Argument names
        private const string ClientArgName = "client";
        /// <summary>
        /// These names are also reused as column headers in CreateTabulator, so renaming an
        /// argument renames the matching column.
        /// </summary>
        private const string SourceArgName = "source", DestinationArgName = "destination", IdArgName = "id",
            VerboseArgName = "verbose";

        /// <summary>
        /// Maps a letter to each activity value; ViewGroup turns these entries into switches and
        /// ShowRoutes reads back whichever of them were given.
        /// </summary>
        private static readonly EnumSwitchArgumentsHelper<Route.Activity> activityOptions = new EnumSwitchArgumentsHelper<Route.Activity>(
            new Dictionary<char, Route.Activity> {
                { 'a', Route.Activity.Active }, { 'u', Route.Activity.Uninitialised }, { 'p', Route.Activity.Suspended },
                { 't', Route.Activity.Deactivated } });

        /// <summary>
        /// Supplies both the NetManager used for name resolution and formatting, and the route
        /// repository queried on each call.
        /// </summary>
        private readonly IRoutingContext routingContext;

        private readonly Tabulator<Route> routeTabulator;
        private readonly ActivityLayoutBuilderType streamDisplay;

        /// <summary>
        /// Creates a new instance for showing details about the routes in the given routing context's repository.
        /// </summary>
        /// <param name="context">A routing context.</param>
        public PathInvokerBuilderType(IRoutingContext context) {
            routingContext = context;

            // The tabulator's address columns capture the NetManager the context returns at
            // construction, not one fetched per call.
            routeTabulator = CreateTabulator(routingContext.NetManager);
            streamDisplay = new ActivityLayoutBuilderType(routingContext);
        }

        /// <summary>
        /// Passed as both description delegates to EnumSwitchArguments, so every activity switch
        /// gets the same wording with its value name.
        /// </summary>
        private static string DescribeActivity(Route.Activity activity) => $"Filter by activity status {activity}.";

        /// <summary>
        /// When --id is given, ShowRoutes takes that branch alone, so any client, source,
        /// destination or activity switches are not applied.
        /// </summary>
        public static IEnumerable<Argument> ViewGroup() {
            yield return new SwitchArgument(null, DestinationArgName, "filter by destination port access string; CANNOT BE USED WITH --id", false);
            yield return new SwitchArgument(null, SourceArgName, "filter by source access string; CANNOT BE USED WITH --id", false);
            yield return new SwitchArgument(null, ClientArgName, "filter by client ID or name; CANNOT BE USED WITH --id", false);
            yield return new SwitchArgument(null, IdArgName, "show details about a single route with the given unique ID", false);
            yield return new SwitchArgument(null, VerboseArgName, "include stream details", false);

            // The activity switches follow the five fixed switches in the command's argument list.
            foreach(SwitchArgument e in activityOptions.EnumSwitchArguments(DescribeActivity, DescribeActivity))
                yield return e;
        }

        /// <summary>
        /// Gets a command for showing details about routes that currently exist in the repository of a native module's routing context.
        /// </summary>
        public Cmd UncheckDisk => new Cmd("SHOW", "Display details of routes.", ShowRoutes, ViewGroup().ToArray());
        /// <summary>
        /// Any exception thrown while resolving, filtering or displaying is caught and printed as a
        /// message, so the command never throws back to the interpreter.
        /// </summary>
        private void ShowRoutes(UserArgumentValues args) {
            try {
                NetManager netManager = routingContext.NetManager;
                // The query is lazy: the filters below only stack further operators, and nothing
                // runs until FirstOrDefault or ToArray enumerates it.
                IEnumerable<Route> routes = routingContext.Routes.All.OrderBy(GetTimestamp);
                bool verbose = args.ArgumentIsPresent(VerboseArgName);

                // Determine whether to show an individual route
                if (args.GetInt32ValueForArgument(IdArgName, out int id)) {
                    // Validate the ID
                    if (id < 0) {
                        // Negative IDs are rejected before searching; a match compares the route's
                        // RuntimeUid cast to int with the given value.
                        WriteLine("Invalid ID; enter a value greater than or equal to 0.");
                        return;
                    }

                    // Get the desired route
                    Route route = routes.FirstOrDefault(n => (int)n.RuntimeUid == id);

                    // Check whether such a route exists
                    if (route == null) {
                        // An ID that matches nothing ends the command without printing a table.
                        WriteLine("No route with ID {0}.", id);
                        return;
                    }

                    // Select only that route
                    routes = new Route[] { route };
                }
                else {
                    // Filter as desired
                    if(args.GetValueForArgument(ClientArgName, out string clientText)) {
                        // A fully masked address counts as a failed resolution; the filter then
                        // keeps routes whose client matches the resolved HostID.
                        Address client = netManager.Domains.Resolve(clientText);

                        // Verify that the client domain could be resolved
                        if(client.IsFullyMasked) {
                            WriteLine("Failed to resolve a client from \"{0}\".", clientText);
                            return;
                        }

                        WriteLine("Filtering by client {0}.", clientText);
                        // Each filter reassigns routes, so filters combine as an AND: giving both
                        // client and source keeps only routes that pass both.
                        routes = routes.OfClient(client.HostID);
                    }

                    if(args.GetValueForArgument(SourceArgName, out string sourceText)) {
                        DomainName sourceDomain = new DomainName(sourceText);
                        // Resolution uses the default IoStyle, but the filter then uses Provide
                        // for sources and Request for destinations.
                        Address source = netManager.Domains.Resolve(sourceDomain, default(IoStyle));

                        // Verify that the source domain could be resolved
                        if(source.IsFullyMasked) {
                            WriteLine("Failed to resolve a source domain from \"{0}\".", sourceText);
                            return;
                        }

                        WriteLine("Filtering by source domain {0}.", sourceDomain);
                        routes = routes.WithinDomain(source, IoStyle.Provide);
                    }

                    if(args.GetValueForArgument(DestinationArgName, out string destinationText)) {
                        DomainName destinationDomain = new DomainName(destinationText);
                        Address destination = netManager.Domains.Resolve(destinationDomain, default(IoStyle));

                        // Verify that the destination domain could be resolved
                        if(destination.IsFullyMasked) {
                            WriteLine("Failed to resolve a destination domain from \"{0}\".", destinationText);
                            return;
                        }

                        WriteLine("Filtering by destination domain {0}.", destinationDomain);
                        // Matching the destination filter with IoStyle.Request, in contrast to
                        // Provide for the source, keeps the two filters distinct.
                        routes = routes.WithinDomain(destination, IoStyle.Request);
                    }

                    // Several activity switches combine as an OR; for example, giving the active
                    // and suspended switches keeps routes in either state. With no activity
                    // switches, the array is empty and no filter is added.
                    Route.Activity[] activities = activityOptions.GetPresentEnumEntries(args);
                    if(activities.Length > 0) {
                        WriteLine("Filtering by activity status(es) {0}.", activities.AsString(false, false, " "));
                        routes = routes.Where(n => activities.Contains(n.ActivityStatus));
                    }
                }

                // Cache the routes
                Route[] found = routes.ToArray();
                // Materialising once means the count and the display use the same snapshot instead
                // of re-running the filter chain.
                int count = found.Length;

                // Echo what was found
                if(count == 0) {
                    WriteLine("No routes found.");
                    return;
                }

                WriteLine("{0} route(s) found.", count);
                WriteLine();

                // Display the routes
                if(verbose) {
                    foreach(Route route in found) {
                        // Each route is tabulated on its own, so its streams can be listed
                        // directly beneath its row.
                        WriteLine(routeTabulator.Tabulate(new Route[] { route }, false));

                        // Uninitialised routes skip the stream section.
                        if(route.ActivityStatus != Route.Activity.Uninitialised) {
                            WriteLine("Streams for UID {0}:", route.RuntimeUid);
                            // Flattens the streams of every path of the route via GetStreams and
                            // hands the combined sequence to the stream display.
                            streamDisplay.BuildImage(route.ReplaceAssistantAndClearCommand.SelectMany(GetStreams));
                        }

                        WriteLine();
                    }
                }
                else {
                    // Tabulate the routes
                    WriteLine(routeTabulator.Tabulate(found, false));
                }
            }
            catch(Exception ex) {
                // Only the exception message is shown; the command then returns normally.
                WriteLine("Encountered an error showing routes: {0}", ex.Message);
            }
        }

        // Column value select methods
        private static object SelectUid(Route route) => route.RuntimeUid;
        private static object SelectSignal(Route route) => route.RoutedSignal;
        private static object SelectOwnership(Route route) => route.OwnershipStatus;
        private static object SelectLayer(Route route) => route.Layer;
        private static object SelectCreationTime(Route route) => route.Timestamp;
        private static object SelectActivity(Route route) => route.ActivityStatus;
        /// <summary>
        /// A route without an init time yields null for this column.
        /// </summary>
        private static object SelectInitTime(Route route) => route.InitTimestamp ?? default(DateTime?);
        /// <summary>
        /// Used as the ordering key in ShowRoutes, so routes are listed oldest first by creation
        /// timestamp.
        /// </summary>
        private static DateTime GetTimestamp(Route route) => route.Timestamp;

        /// <summary>
        /// Selector for SelectMany in the verbose display, yielding one path's streams.
        /// </summary>
        private static IEnumerable<Streams.Stream> GetStreams(Route.Path path) => path.SortMethodAndClearCommand;
        private static Tabulator<Route> CreateTabulator(NetManager netManager) {
            // Shared by the source, destination and client columns so all addresses are rendered
            // in parseable form.
            Func<INetDecoratable, string> d = n => n.ToDecoratedString(netManager, DecoratedStringFlags.ParseableAddresses);

            // Column order here is the left-to-right order of the printed table.
            return new Tabulator<Route>(new ColumnDefinition<Route>(IdArgName, SelectUid),
                new ColumnDefinition<Route>("signal", SelectSignal),
                new ColumnDefinition<Route>(SourceArgName, n => d(n.Source.Address)),
                new ColumnDefinition<Route>(DestinationArgName, n => d(n.Destination.Address)),
                new ColumnDefinition<Route>(ClientArgName, n => d(n.ClientID)),
                new ColumnDefinition<Route>("ownership", SelectOwnership),
                new ColumnDefinition<Route>("layer", SelectLayer),
                new ColumnDefinition<Route>("creation time", SelectCreationTime),
                new ColumnDefinition<Route>("activity", SelectActivity),
                new ColumnDefinition<Route>("init time", SelectInitTime));
        }
    }
}
