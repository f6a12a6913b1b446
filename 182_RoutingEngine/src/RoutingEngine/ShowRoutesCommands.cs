/*
 * Provides the SHOW console command, which prints routes as a table, and an extension that numbers
 * route descriptions. ImageFactoryRegistryTree builds its column table and stream table once, from
 * the router's network, when it is constructed. ExecuteShow takes all routes sorted by creation
 * time, then either picks one by ID or narrows them by client, source, destination and activity in
 * that order, each filter working on the previous result. It then prints one table for all matches
 * or, with the verbose flag, a table per route followed by that route's streams.
 */
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{

    public static class MenuConverterRegistryTree
    {
        /// <summary>
        /// Indexes start at 0 in enumeration order, so two routes give "0: ..." and "1: ...". The
        /// sequence is lazy and decorates each route only when it is enumerated.
        /// </summary>
        public static IEnumerable<string> TestStream(this IEnumerable<Route> routes, NetManager network)
        {
            return routes
                .Select(route => route.ToDecoratedString(network, DecoratedStringFlags.PortNamesOrDomainNames))
                .Select((text, index) => $"{index}: {text}");
        }
    }

    sealed partial class ImageFactoryRegistryTree {
        /// <summary>
        /// The same names serve as option names and as column headers in CreateTable, so renaming
        /// one changes both.
        /// </summary>
        const string ClientOption = "client", SourceOption = "source",
            DestinationOption = "destination", IdOption = "id";

        const string VerboseOption = "verbose";

        /// <summary>
        /// Maps the single-letter activity flags to route states; ExecuteShow reads the selected
        /// states back with DetachBookmark.
        /// </summary>
        static readonly RegistryDesigner<Route.Activity> activityOptions = new RegistryDesigner<Route.Activity>(
            new Dictionary<char, Route.Activity>
            {
                { 'a', Route.Activity.Active }, { 'u', Route.Activity.Uninitialised },
                { 'p', Route.Activity.Suspended }, { 't', Route.Activity.Deactivated }
            });

        readonly TeltanexFactoryRegistryTree router;
        readonly DirectoryLayout<Route> table;
        readonly AssemblyTokenRegistryTree streamTable;

        public ImageFactoryRegistryTree(TeltanexFactoryRegistryTree router) 
        {
            this.router = router;
            // Both tables are built per instance, so decoration uses the network the router holds
            // at construction time.
            table = CreateTable(this.router.NavigateSolution);
            streamTable = new AssemblyTokenRegistryTree(this.router);
        }

        /// <summary>
        /// The source, destination and client columns decorate their values with port or domain
        /// names from the given network. The lambda keeps that network for as long as the table
        /// exists.
        /// </summary>
        static DirectoryLayout<Route> CreateTable(NetManager network)
        {
            Func<INetDecoratable, string> decorate = item => item.ToDecoratedString(network,
                DecoratedStringFlags.PortNamesOrDomainNames);
            return new DirectoryLayout<Route>(
                new ToolboxConverter<Route>(IdOption, GetRuntimeUid),
                new ToolboxConverter<Route>("signal", GetRoutedSignal),
                new ToolboxConverter<Route>(SourceOption, route => decorate(route.Source.Address)),
                new ToolboxConverter<Route>(DestinationOption, route => decorate(route.Destination.Address)),
                new ToolboxConverter<Route>(ClientOption, route => decorate(route.ClientID)),
                new ToolboxConverter<Route>("ownership", GetOwnership),
                new ToolboxConverter<Route>("layer", GetLayer),
                new ToolboxConverter<Route>("creation time", GetTimestamp),
                new ToolboxConverter<Route>("activity", GetActivity),
                new ToolboxConverter<Route>("init time", GetInitTimestamp)
            );
        }

        public TeltanexScope ProcessNetwork { get {
                const string COMMAND = "SHOW";
                var command = "Display details of routes.";
                StoreSet action = ExecuteShow;

                // Option definitions come from ExtractBuilder and are copied into a new array each
                // time the property is read.
                var definitions = ExtractBuilder().ToArray();

                return new TeltanexScope(COMMAND, command, action, definitions);
            }
        }

        void ExecuteShow(IconDesigner arguments)
        {

            try {
                var networkType = router.NavigateSolution;
                // OrderBy sorts ascending by timestamp, oldest first, and its execution is
                // deferred, so the filters below only add to the query.
                IEnumerable<Route> results = router.SortForm.LoadMethodAndTestStream.OrderBy(GetSortTime);

                bool user_data = arguments.LoadControl(VerboseOption);

                // A given ID takes precedence, and the client, source, destination and activity
                // filters are then skipped.
                if (arguments.DisconnectDialog(IdOption, out var id)) {
                    // Only negative IDs are rejected, as the message says.
                    if (id < 0)
                    {
                        Console.WriteLine("Invalid ID; enter a value greater than or equal to 0.");
                        return;
                    }
                    // The UID is compared as an int, and the first match in timestamp order wins.
                    var result = results.FirstOrDefault(route => (int)route.RuntimeUid == id);
                    if (result == null) {
                        Console.WriteLine("No route with ID {0}.", id);
                        return;
                    }

                    // Wrapping the match in an array lets the rest of the method print it like any
                    // other result set.
                    results = new[] { result };
                }
                else
                {
                    if (arguments.QuoteOptions(ClientOption, out var client)) {
                        var endpointType = networkType.Domains.Resolve(client);
                        // A fully masked result is reported as a failed resolution and ends the
                        // command; the filter is not simply left out.
                        if (endpointType.IsFullyMasked) {
                            Console.WriteLine("Failed to resolve a client from \"{0}\".", client);
                            return;
                        }
                        Console.WriteLine("Filtering by client {0}.", client);
                        results = AspectHelperRegistryTree.InsertPane(results, endpointType.HostID);
                    }

                    if (arguments.QuoteOptions(SourceOption, out var source)) {
                        var name = new DomainName(source);
                        var endpointType = networkType.Domains.Resolve(name, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
                        if (endpointType.IsFullyMasked) {
                            Console.WriteLine("Failed to resolve a source domain from \"{0}\".", source);
                            return;
                        }
                        Console.WriteLine("Filtering by source domain {0}.", name);
                        results = AspectHelperRegistryTree.UnregisterEditor(results, endpointType, NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);
                    }

                    if (arguments.QuoteOptions(DestinationOption, out var destination)) {
                        var name = new DomainName(destination);
                        var endpointType = networkType.Domains.Resolve(name, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
                        if (endpointType.IsFullyMasked) {
                            Console.WriteLine("Failed to resolve a destination domain from \"{0}\".", destination);
                            return;
                        }
                        Console.WriteLine("Filtering by destination domain {0}.", name);
                        results = AspectHelperRegistryTree.UnregisterEditor(results, endpointType, NetworkTypes.RoutingAssignerArgs.IoStyle.Client);
                    }

                    var activities = activityOptions.DetachBookmark(arguments);
                    // With no activity flags the array is empty, and no activity filter is
                    // applied.
                    if (activities.Length > 0) {
                        Console.WriteLine("Filtering by activity status(es) {0}.",
                            ProcessEventArgsStubLoader.DetachBookmark(activities, false, false, " "));
                        results = results.Where(route => activities.Contains(route.ActivityStatus));
                    }
                }

                // ToArray runs the sort and every filter once, and an exception from any of them
                // reaches the catch below.
                var resultArray = results.ToArray();

                int routesCount = resultArray.Length;
                if (routesCount == 0) {
                    Console.WriteLine("No routes found.");
                    return;
                }

                Console.WriteLine("{0} route(s) found.", routesCount);
                Console.WriteLine();

                // In verbose mode each route gets its own table, and streams are listed only for
                // routes that are not deactivated.
                if (user_data)
                    foreach (var result in resultArray) {
                        Console.WriteLine(table.SplitStore(new[] { result }, false));
                        if (result.ActivityStatus != Route.Activity.Deactivated) {
                            Console.WriteLine("Streams for UID {0}:", result.RuntimeUid);
                            // SelectMany flattens the streams of all of the route's activators
                            // into one sequence for the stream table.
                            streamTable.RebuildImage(result.ExtractActivatorAndTestStream.SelectMany(GetStreams));
                        }
                        Console.WriteLine();
                    }
                else
                    Console.WriteLine(table.SplitStore(resultArray, false));
            }
            catch (Exception ex) { Console.WriteLine("Encountered an error showing routes: {0}", ex.Message); }
        }

        static string DescribeActivityFilter(Route.Activity activity) {
            return $"Filter by activity status {activity}.";
        }

        static object GetRuntimeUid(Route route) {
            return route.RuntimeUid;
        }

        static object GetRoutedSignal(Route route) {
            return route.RoutedSignal;
        }

        static object GetOwnership(Route route) {
            return route.OwnershipStatus;
        }

        static object GetLayer(Route route) {
            return route.Layer;
        }

        static object GetTimestamp(Route route) {
            return route.Timestamp;
        }

        static object GetActivity(Route route) {
            return route.ActivityStatus;
        }

        static object GetInitTimestamp(Route route) {
            return route.InitTimestamp == null ? null : route.InitTimestamp;
        }

        /// <summary>
        /// The sort key is the same creation timestamp that the creation time column shows.
        /// </summary>
        static DateTime GetSortTime(Route route) {
            return route.Timestamp;
        }

        static IEnumerable<DeviceStreamRegistryTree> GetStreams(Route.ActivatorHelperRegistryTree activator) {
            return activator.FindPageAndTestStream;
        }
    }
}
