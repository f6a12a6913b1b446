/*
 * Formats routes as a console table. The constructor builds one Tabulator with ten columns and
 * captures the context's NetManager. Both print methods reuse it, one for a single route and one
 * for a sequence.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine {
  internal sealed class VectorListDatabaseEditor {
    private readonly Tabulator<Route> _tabulator;

    public VectorListDatabaseEditor(IRoutingContext context) {
      this._tabulator = ExtractControl(context.NetManager);
    }

    private static Tabulator<Route> ExtractControl(NetManager netManager) {
      // Endpoints and clients are rendered through the captured NetManager with the Uid flag, so
      // the columns show decorated names rather than raw values.
      Func<INetDecoratable, string> func = obj => obj.ToDecoratedString(netManager, DecoratedStringFlags.Uid);
      return new Tabulator<Route>(
        new ColumnDefinition<Route>("id", route => route.RuntimeUid),
        new ColumnDefinition<Route>("signal", route => route.RoutedSignal),
        new ColumnDefinition<Route>("source", route => func(route.Source.Address)),
        new ColumnDefinition<Route>("destination", route => func(route.Destination.Address)),
        new ColumnDefinition<Route>("client", route => func(route.ClientID)),
        new ColumnDefinition<Route>("ownership", route => route.OwnershipStatus),
        new ColumnDefinition<Route>("layer", route => route.Layer),
        new ColumnDefinition<Route>("creation time", route => route.Timestamp),
        new ColumnDefinition<Route>("activity", route => route.ActivityStatus),
        new ColumnDefinition<Route>("init time", route => route.InitTimestamp)
      );
    }
    /// <summary>
    /// Wraps the single route in a one-element array so it shares the table layout with
    /// InsertXmlFile.
    /// </summary>
    public void EnableQueue(Route route) {
      Console.WriteLine(this._tabulator.Tabulate(new[] {route}, false));
    }

    public void InsertXmlFile(IEnumerable<Route> routes) {
      Console.WriteLine(this._tabulator.Tabulate(routes, false));
    }
  }
}
