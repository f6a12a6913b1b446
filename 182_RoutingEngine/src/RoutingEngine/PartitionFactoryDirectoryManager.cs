/*
 * Prints routes to the console as a table with a fixed set of columns. The constructor builds one
 * Tabulator, and both public methods reuse it, so a single route and a collection share the same
 * layout. Each column is defined by a lambda that pulls one value from a Route. Address and client
 * values are shown in their decorated form with names.
 */
using System;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Class to format and print the routes
    /// </summary>
    internal sealed class PartitionFactoryDirectoryManager
    {
        /// <summary>
        /// "HH" is the 24-hour clock, so 14:05 prints as "14:05".
        /// </summary>
        private const string TimestampFormat = "dd/MM/yyyy HH:mm:ss.fff";

        /// <summary>
        /// Built once per instance from NetManager.Instance, so the column definitions are not
        /// rebuilt on each print.
        /// </summary>
        private readonly Tabulator<Route> tabulator;

        public PartitionFactoryDirectoryManager()
        {
            tabulator = CreateTabulator(NetManager.Instance);
        }

        private static Tabulator<Route> CreateTabulator(NetManager netManager)
        {
            PriroraAssert.Assert(netManager != null, "netManager != null");

            // Applies ShowName to the source address, destination address and client ID, so all
            // three show names alongside their values.
            string Decorate(INetDecoratable decoratable) { return decoratable.ToDecoratedString(DecoratedStringFlags.ShowName); }

            // Columns are printed in this order. A route with no InitTimestamp yields a null cell
            // through ?., whereas Timestamp is always formatted.
            return new Tabulator<Route>(
                new ColumnDefinition<Route>("id",
                    route => route.RuntimeUid),
                new ColumnDefinition<Route>("signal",
                    route => route.RoutedSignal),
                new ColumnDefinition<Route>("source",
                    route => Decorate(route.Source.Address)),
                new ColumnDefinition<Route>("destination",
                    route => Decorate(route.Destination.Address)),
                new ColumnDefinition<Route>("client",
                    route => Decorate(route.ClientID)),
                new ColumnDefinition<Route>("ownership",
                    route => route.OwnershipStatus),
                new ColumnDefinition<Route>("layer",
                    route => route.Layer),
                new ColumnDefinition<Route>("creation time",
                    route => route.Timestamp.ToString(TimestampFormat)),
                new ColumnDefinition<Route>("activity",
                    route => route.ActivityStatus),
                new ColumnDefinition<Route>("init time",
                    route => route.InitTimestamp?.ToString(TimestampFormat)));
        }

        public void SortStore(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            // The route is wrapped in a one-element array so that it goes through the same
            // Tabulate call as a collection.
            Console.WriteLine(tabulator.Tabulate(new[] { route }, false));
        }

        public void DisconnectEditor(IEnumerable<Route> routes)
        {
            PriroraAssert.Assert(routes != null, "routes != null");
            // The routes are passed to Tabulate as given, with no sorting or filtering here.
            Console.WriteLine(tabulator.Tabulate(routes, false));
        }
    }
}
