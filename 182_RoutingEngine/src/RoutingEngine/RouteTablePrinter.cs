/*
 * Prints routes to the console as a table. The constructor builds one column layout from the
 * routing context's net manager. Both Print overloads send their routes through that same layout,
 * so a single route and a list come out with identical columns.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine {
  internal sealed class RouteTablePrinter {
    private readonly Tabulator<Route> tabulator;

    public RouteTablePrinter(IRoutingContext context) {
      this.tabulator = CreateTabulator(context.NetManager);
    }

    /// <summary>
    /// The source, destination and client columns all go through one lambda that captures
    /// netManager, so they are rendered with the same decoration flag. The other columns show the
    /// route's values unchanged.
    /// </summary>
    private static Tabulator<Route> CreateTabulator(NetManager netManager) {
      Func<INetDecoratable, string> decorate = d => d.ToDecoratedString(netManager, DecoratedStringFlags.CompleteAddressOnly);
      return new Tabulator<Route>(
        new ColumnDefinition<Route>("id", r => r.RuntimeUid),
        new ColumnDefinition<Route>("signal", r => r.RoutedSignal),
        new ColumnDefinition<Route>("source", r => decorate(r.Source.Address)),
        new ColumnDefinition<Route>("destination", r => decorate(r.Destination.Address)),
        new ColumnDefinition<Route>("client", r => decorate(r.ClientID)),
        new ColumnDefinition<Route>("ownership", r => r.OwnershipStatus),
        new ColumnDefinition<Route>("layer", r => r.Layer),
        new ColumnDefinition<Route>("creation time", r => r.Timestamp),
        new ColumnDefinition<Route>("activity", r => r.ActivityStatus),
        new ColumnDefinition<Route>("init time", r => r.InitTimestamp)
      );
    }

    public void Print(Route route) {
      Console.WriteLine(this.tabulator.Tabulate(new[] { route }));
    }

    public void Print(IEnumerable<Route> routes) {
      Console.WriteLine(this.tabulator.Tabulate(routes));
    }
  }
}
