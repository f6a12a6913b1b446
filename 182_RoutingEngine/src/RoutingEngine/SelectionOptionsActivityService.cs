/*
 * Writes routes to the console as a table with ten fixed columns. Addresses and client IDs are
 * shown in the net manager's decorated form, using the manager taken from the context at
 * construction.
 */
using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;


namespace PRIRORA.RoutingEngine
{
	internal sealed class SelectionOptionsActivityService
	{
		private readonly Tabulator<Route> tabulator;


		public SelectionOptionsActivityService(IRoutingContext context)
		{
			tabulator = CreateTabulator(context.NetManager);
		}


		private static Tabulator<Route> CreateTabulator(NetManager netManager)
		{
			// The lambda captures this net manager, so every later table uses it.
			Func<INetDecoratable, string> decorate = _ => _.ToDecoratedString(netManager);
			return new Tabulator<Route>(
				new ColumnDefinition<Route>("id", _ => _.RuntimeUid),
				new ColumnDefinition<Route>("signal", _ => _.RoutedSignal),
				new ColumnDefinition<Route>("source", _ => decorate(_.Source.Address)),
				new ColumnDefinition<Route>("destination", _ => decorate(_.Destination.Address)),
				new ColumnDefinition<Route>("client", _ => decorate(_.ClientID)),
				new ColumnDefinition<Route>("ownership", _ => _.OwnershipStatus),
				new ColumnDefinition<Route>("layer", _ => _.Layer),
				new ColumnDefinition<Route>("creation time", _ => _.Timestamp),
				new ColumnDefinition<Route>("activity", _ => _.ActivityStatus),
				new ColumnDefinition<Route>("init time", _ => _.InitTimestamp));
		}

		public void LoadActivity(Route route)
		{
			// A single route is wrapped in a one-element array so it uses the same table layout as
			// a list of routes.
			Console.WriteLine(tabulator.Tabulate(new[] { route }));
		}

		public void IncreaseAction(IEnumerable<Route> routes)
		{
			Console.WriteLine(tabulator.Tabulate(routes));
		}
	}
}
