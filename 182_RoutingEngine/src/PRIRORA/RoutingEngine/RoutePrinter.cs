/*
 * Prints routes to the console as a table. The constructor builds one Tabulator of ten columns
 * from the context's NetManager. Both print methods pass routes through that same tabulator, so a
 * single route and a list of routes come out in the same layout.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class RoutePrinter
    {
        /// <summary>
        /// Built once in the constructor and reused by both print methods, so every printout shares
        /// one column layout.
        /// </summary>
        private readonly Tabulator<Route> tabulator;

        public RoutePrinter(IRoutingContext context)
        {
            this.tabulator = CreateTabulator(context.NetManager);
        }

        private static Tabulator<Route> CreateTabulator(NetManager netManager)
        {
            // These local functions capture netManager, so the source, destination and client
            // columns are rendered against the manager of the context given to the constructor,
            // with ids qualified. Every other column hands its raw value straight to the
            // tabulator.
            string Decorate(INetDecoratable decoratable) =>
                decoratable.ToDecoratedString(netManager, DecoratedStringFlags.IdQualified);

            string DecorateSource(Route r) =>
                Decorate(r.Source.Address);

            string DecorateDestination(Route r) =>
                Decorate(r.Destination.Address);

            string DecorateClient(Route r) =>
                Decorate(r.ClientID);

            return new Tabulator<Route>(
                new ColumnDefinition<Route>("id", r => r.RuntimeUid),
                new ColumnDefinition<Route>("signal", r => r.RoutedSignal),
                new ColumnDefinition<Route>("source", DecorateSource),
                new ColumnDefinition<Route>("destination", DecorateDestination),
                new ColumnDefinition<Route>("client", DecorateClient),
                new ColumnDefinition<Route>("ownership", r => r.OwnershipStatus),
                new ColumnDefinition<Route>("layer", r => r.Layer),
                new ColumnDefinition<Route>("creation time", r => r.Timestamp),
                new ColumnDefinition<Route>("activity", r => r.ActivityStatus),
                new ColumnDefinition<Route>("init time", r => r.InitTimestamp));
        }

        public void PrintRoute(Route route)
        {
            // The single route is wrapped in a one-element array, so it gets the same header and
            // columns as a list printed by PrintRoutes.
            Console.WriteLine(this.tabulator.Tabulate(new[] { route }, false));
        }

        public void PrintRoutes(IEnumerable<Route> routes)
        {
            Console.WriteLine(this.tabulator.Tabulate(routes, false));
        }
    }
}
