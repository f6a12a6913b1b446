/*
 * Prints routes to the console as a table with one row per route and ten columns, from the runtime
 * id to the init time. The constructor builds the Tabulator once from the column definitions. Both
 * ViewContents overloads pass routes to it, and the single-route overload wraps its route in a
 * one-element array.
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
    internal sealed class ToolbarOptionsEditorSerializer
    {
        /// <summary>
        /// Day-first with 24-hour "HH", so 09:00 and 21:00 print differently.
        /// </summary>
        const string timestampFormat = "dd/MM/yyyy HH:mm:ss.fff";

        /// <summary>
        /// Built once in the constructor and reused by every ViewContents call.
        /// </summary>
        readonly Tabulator<Route> tabulator;


        public ToolbarOptionsEditorSerializer()
        {
            this.tabulator = Tabulate(NetManager.Instance);
        }
        static Tabulator<Route> Tabulate(NetManager netManager)
        {
            PriroraAssert.Assert(netManager != null, "netManager != null");
            // Source, destination and client cells show the name form of each value, chosen by
            // DecoratedStringFlags.Name.
            Func<INetDecoratable, string> decorate = decoratable => decoratable.ToDecoratedString(DecoratedStringFlags.Name);
            var columnDefinitions = new[]
            {
                new ColumnDefinition<Route>("id", route => route.RuntimeUid),
                new ColumnDefinition<Route>("signal", route => route.RoutedSignal),
                new ColumnDefinition<Route>("source", route => decorate(route.Source.Address)),
                new ColumnDefinition<Route>("destination", route => decorate(route.Destination.Address)),
                new ColumnDefinition<Route>("client", route => decorate(route.ClientID)),
                new ColumnDefinition<Route>("ownership", route => route.OwnershipStatus),
                new ColumnDefinition<Route>("layer", route => route.Layer),
                new ColumnDefinition<Route>("creation time", route => route.Timestamp.ToString(timestampFormat)),
                new ColumnDefinition<Route>("activity", route => route.ActivityStatus),
                new ColumnDefinition<Route>("init time", route => route.InitTimestamp?.ToString(timestampFormat)),
            };
            return new Tabulator<Route>(columnDefinitions);
        }

        public void ViewContents(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            // The single route is wrapped in an array so that it goes through the same collection
            // call as the other overload.
            Console.WriteLine(tabulator.Tabulate(new[] { route }, false));
        }
        public void ViewContents(IEnumerable<Route> routes)
        {
            PriroraAssert.Assert(routes != null, "routes != null");
            Console.WriteLine(tabulator.Tabulate(routes, false));
        }
    }
}
