using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///     Prints routes to the console as a table
    /// </summary>
    internal sealed class RouteTablePrinter
    {
        private const string TimeFormat = "dd/MM/yyyy HH:mm:ss.fff";

        /// <summary>
        /// Built once per printer from the net manager current at construction, so every later
        /// print uses the same column set.
        /// </summary>
        private readonly Tabulator<Route> tabulator;

        public RouteTablePrinter()
        {
            tabulator = CreateTabulator(NetManager.Instance);
        }

        /// <summary>
        /// Creates a table-decorator that shows routes.
        /// 
        /// Args:
        ///     netManager: network infrastructure the routes belong to
        ///
        /// Returns:
        ///     A table-decorator that shows routes with their id, signal, endpoints, client,
        ///     ownership, layer, activity and timestamps.
        /// </summary>
        private static Tabulator<Route> CreateTabulator(NetManager netManager)
        {
            PriroraAssert.Assert(netManager != null, "netManager != null");

            // Endpoints and client are shown in their friendly decorated form rather than as raw
            // address values.
            Func<INetDecoratable, string> decorate = decoratable => decoratable.ToDecoratedString(DecoratedStringFlags.Default);

            var columnDefinitions = new[]
            {
                new ColumnDefinition<Route>("id", route => route.RuntimeUid),
                new ColumnDefinition<Route>("signal", route => route.RoutedSignal),
                new ColumnDefinition<Route>("source", route => decorate(route.Source.Address)),
                new ColumnDefinition<Route>("destination", route => decorate(route.Destination.Address)),
                new ColumnDefinition<Route>("client", route => decorate(route.ClientID)),
                new ColumnDefinition<Route>("ownership", route => route.OwnershipStatus),
                new ColumnDefinition<Route>("layer", route => route.Layer),
                new ColumnDefinition<Route>("creation time", route => route.Timestamp.ToString(TimeFormat)),
                new ColumnDefinition<Route>("activity", route => route.ActivityStatus),
                new ColumnDefinition<Route>("init time", route => route.InitTimestamp?.ToString(TimeFormat))
            };

            return new Tabulator<Route>(columnDefinitions);
        }

        /// <summary>
        ///     Prints a single route as a table
        /// </summary>
        /// <param name="route">a route</param>
        public void PrintRoute(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            // The single route is wrapped in a one-element array so that one route and many routes
            // come out in the same table layout.
            Console.WriteLine(tabulator.Tabulate(new[] { route }, false));
        }

        /// <summary>
        ///     Prints routes as a table
        /// </summary>
        /// <param name="routes">the routes to print</param>
        public void PrintRoutes(IEnumerable<Route> routes)
        {
            PriroraAssert.Assert(routes != null, "routes != null");
            // An empty sequence is passed straight through; only a null sequence is rejected by
            // the assertion.
            Console.WriteLine(tabulator.Tabulate(routes, false));
        }
    }
}
