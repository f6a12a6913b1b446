/*
 * Prints routes to the console as a table with ten columns. The constructor builds one column
 * layout from NetManager.Instance and keeps it in the tabulator field. Both public methods pass
 * their routes to that same tabulator, so a single route and a whole collection print with
 * identical columns.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class CommandManagerSymbolSite
    {
        /// <summary>
        /// Uses "HH", a 24-hour clock, so 09:00 and 21:00 print differently.
        /// </summary>
        private const string TimestampFormat = "dd/MM/yyyy HH:mm:ss.fff";

        /// <summary>
        /// Built once in the constructor and reused by every print call, so each call shares the
        /// same column order and headings.
        /// </summary>
        private readonly Tabulator<Route> tabulator;

        public CommandManagerSymbolSite()
        {
            tabulator = CreateTabulator(NetManager.Instance);
        }

        private static Tabulator<Route> CreateTabulator(NetManager netManager)
        {
            PriroraAssert.Assert(netManager != null, "netManager != null");

            return new Tabulator<Route>(
                new ColumnDefinition<Route>("id", route => route.RuntimeUid),
                new ColumnDefinition<Route>("signal", route => route.RoutedSignal),
                new ColumnDefinition<Route>(
                    "source",
                    route => Decorate(route.Source.Address)),
                new ColumnDefinition<Route>(
                    "destination",
                    route => Decorate(route.Destination.Address)),
                new ColumnDefinition<Route>(
                    "client",
                    route => Decorate(route.ClientID)),
                new ColumnDefinition<Route>("ownership", route => route.OwnershipStatus),
                new ColumnDefinition<Route>("layer", route => route.Layer),
                new ColumnDefinition<Route>("creation time", route => route.Timestamp.ToString(TimestampFormat)),
                new ColumnDefinition<Route>("activity", route => route.ActivityStatus),
                new ColumnDefinition<Route>(
                    "init time",
                    route => route.InitTimestamp?.ToString(TimestampFormat)));
        }

        private static string Decorate(INetDecoratable item) => item.ToDecoratedString(DecoratedStringFlags.Name);

        public void RebuildPath(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            // The route is wrapped in a one-element array so that a single route goes through the
            // same Tabulate path as a collection.
            Console.WriteLine(tabulator.Tabulate(new[] { route }));
        }

        public void DisconnectBitmap(IEnumerable<Route> routes)
        {
            PriroraAssert.Assert(routes != null, "routes != null");

            Console.WriteLine(tabulator.Tabulate(routes));
        }
    }
}
