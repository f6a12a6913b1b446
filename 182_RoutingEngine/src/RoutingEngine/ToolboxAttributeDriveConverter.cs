/*
 * Formats routes as console tables. One Tabulator with ten fixed columns is built per instance,
 * and both print methods pass their routes through it, so every table has the same columns, order
 * and formatting. Addresses and client IDs appear by name through their decorated strings, and
 * both timestamps share one format.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class ToolboxAttributeDriveConverter
    {
        /// <summary>
        /// Built from NetManager.Instance at construction; inside BuildRouteTabulator that manager
        /// is only asserted non-null, not otherwise used.
        /// </summary>
        readonly Tabulator<Route> routeTabulator = BuildRouteTabulator(NetManager.Instance);

        static Tabulator<Route> BuildRouteTabulator(NetManager netManager)
        {
            PriroraAssert.Assert(netManager != null, "netManager != null");
            // Renders an address or client ID as decorated text with the Source and ByName flags,
            // for the source, destination and client columns.
            string Decorate(INetDecoratable decoratable) =>
                decoratable.ToDecoratedString(DecoratedStringFlags.Source | DecoratedStringFlags.ByName);
            ColumnDefinition<Route>.SelectValue selectSource =
                (Route route) => Decorate(route.Source.Address);
            ColumnDefinition<Route>.SelectValue selectDestination =
                (Route route) => Decorate(route.Destination.Address);
            ColumnDefinition<Route>.SelectValue selectClient =
                (Route route) => Decorate(route.ClientID);
            ColumnDefinition<Route>.SelectValue selectSignal =
                route => route.RoutedSignal;
            ColumnDefinition<Route>.SelectValue selectOwnership =
                route => route.OwnershipStatus;
            ColumnDefinition<Route>.SelectValue selectLayer =
                route => route.Layer;
            // The format uses "HH", a 24-hour clock, so 13:05 and 01:05 print differently.
            ColumnDefinition<Route>.SelectValue selectCreationTime =
                route => route.Timestamp.ToString(TimestampFormat);
            ColumnDefinition<Route>.SelectValue selectActivity =
                route => route.ActivityStatus;
            // A route with no init timestamp gives a null cell instead of throwing, because ?.
            // skips the ToString call.
            ColumnDefinition<Route>.SelectValue selectInitTime =
                (Route route) => route.InitTimestamp?.ToString(TimestampFormat);

            // Column order here is the left-to-right order of the printed table; the id column
            // reads RuntimeUid directly.
            return new Tabulator<Route>(
                new ColumnDefinition<Route>(
                    "id",
                    (route) => route.RuntimeUid),
                new ColumnDefinition<Route>(
                    "signal",
                    selectSignal),
                new ColumnDefinition<Route>(
                    "source",
                    selectSource),
                new ColumnDefinition<Route>(
                    "destination",
                    selectDestination),
                new ColumnDefinition<Route>(
                    "client",
                    selectClient),
                new ColumnDefinition<Route>(
                    "ownership",
                    selectOwnership),
                new ColumnDefinition<Route>(
                    "layer",
                    selectLayer),
                new ColumnDefinition<Route>(
                    "creation time",
                    selectCreationTime),
                new ColumnDefinition<Route>(
                    "activity",
                    selectActivity),
                new ColumnDefinition<Route>(
                    "init time",
                    selectInitTime)
                );
        }

        /// <summary>
        /// Day/month/year, then 24-hour time to milliseconds; shared by the creation and init time
        /// columns.
        /// </summary>
        const string TimestampFormat = "dd/MM/yyyy HH:mm:ss.fff";

        /// <summary>
        /// Prints a table describing the given route.
        /// </summary>
        /// <param name="route">The route to print.</param>
        public void PrintRoute(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            // The single route is wrapped in a one-element array so it goes through the same
            // tabulator and prints with the same columns as a list.
            Console.WriteLine(routeTabulator.Tabulate(new[] { route }, false));
        }

        /// <summary>
        /// Prints a table describing the given routes.
        /// </summary>
        /// <param name="routes">The routes to print.</param>
        public void PrintRoutes(IEnumerable<Route> routes)
        {
            PriroraAssert.Assert(routes != null, "routes != null");
            // Rows follow the order in which the sequence yields its routes.
            Console.WriteLine(routeTabulator.Tabulate(routes, false));
        }
    }
}
