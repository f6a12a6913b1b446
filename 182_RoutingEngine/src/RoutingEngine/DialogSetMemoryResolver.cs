/*
 * Prints routes to the console as a text table. The constructor builds one tabulator with ten
 * columns, bound to the context's net manager. That manager renders the source, destination and
 * client columns as decorated strings. LoadEditor prints one route, and CopyResource prints any
 * sequence of routes, both through the same tabulator.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    internal sealed class DialogSetMemoryResolver
    {
        private readonly Tabulator<Route> tabulator;
        public DialogSetMemoryResolver(IRoutingContext context)
        {
            this.tabulator = CreateTabulator(context.NetManager);
        }

        private static Tabulator<Route> CreateTabulator(NetManager netManager)
        {
            // The lambda captures the net manager passed at construction, so every decorated
            // column keeps using that manager for the lifetime of this instance.
            Func<INetDecoratable, string> decorate = item => item.ToDecoratedString(netManager, DecoratedStringFlags.NoParentheses);
            return new Tabulator<Route>(new ColumnDefinition<Route>("id", route => route.RuntimeUid), new ColumnDefinition<Route>("signal", route => route.RoutedSignal), new ColumnDefinition<Route>("source", route => decorate(route.Source.Address)), new ColumnDefinition<Route>("destination", route => decorate(route.Destination.Address)), new ColumnDefinition<Route>("client", route => decorate(route.ClientID)), new ColumnDefinition<Route>("ownership", route => route.OwnershipStatus), new ColumnDefinition<Route>("layer", route => route.Layer), new ColumnDefinition<Route>("creation time", route => route.Timestamp), new ColumnDefinition<Route>("activity", route => route.ActivityStatus), new ColumnDefinition<Route>("init time", route => route.InitTimestamp));
        }
        public void LoadEditor(Route route)
        {
            // Wrapping the single route in a one-element array reuses the same header and columns,
            // giving a one-row table.
            Console.WriteLine(this.tabulator.Tabulate(new[] { route }));
        }

        public void CopyResource(System.Collections.Generic.IEnumerable<Route> routes)
        {
            Console.WriteLine(this.tabulator.Tabulate(routes));
        }
    }
}
