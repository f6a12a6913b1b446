/*
 * Prints routes to the console as a table whose columns are fixed when the object is built. The
 * constructor builds one tabulator from the context's network manager. PrintRoute and PrintRoutes
 * both send their input through that same tabulator.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1200:Classes should not be coupled to too many other classes (Single Responsibility Principle)",
													 Justification = "Mostly just a big chunk of route listing columns")]
	sealed class CommandAttributeMethodTree
	{
		/// <summary>
		/// Built once in the constructor and reused by both print methods, so the column set and
		/// the network manager it formats against do not change for this object's lifetime.
		/// </summary>
		readonly Tabulator<Route> tabulator;

		public CommandAttributeMethodTree(IRoutingContext context)
		{
			this.tabulator = BuildTabulator(context.NetManager);
		}

		static Tabulator<Route> BuildTabulator(NetManager ctrl)
		{
			// Captures the network manager so the source, destination and client columns render
			// through ToDecoratedString with the runtime-only flag, rather than through their
			// default string form.
			Func<INetDecoratable, string> formatter =
				o => o.ToDecoratedString(ctrl, DecoratedStringFlags.RuntimeOnly);
			return new Tabulator<Route>(
				new ColumnDefinition<Route>("id", r => r.RuntimeUid),
				new ColumnDefinition<Route>("signal", r => r.RoutedSignal),
				new ColumnDefinition<Route>("source", r => formatter(r.Source.Address)),
				new ColumnDefinition<Route>("destination", r => formatter(r.Destination.Address)),
				new ColumnDefinition<Route>("client", r => formatter(r.ClientID)),
				new ColumnDefinition<Route>("ownership", r => r.OwnershipStatus),
				new ColumnDefinition<Route>("layer", r =>  r.Layer),
				new ColumnDefinition<Route>("creation time", r =>  r.Timestamp),
				new ColumnDefinition<Route>("activity", r =>  r.ActivityStatus),
				new ColumnDefinition<Route>("init time", r =>  r.InitTimestamp));
		}

		#region Output Support
		public void PrintRoute(Route route)
		{
			// A single route is wrapped in a one-element array so it prints in the same table
			// layout, headed by the same columns, as a list of routes.
			Console.WriteLine(this.tabulator.Tabulate(new[] { route }, false));
		}

		public void PrintRoutes(IEnumerable<Route> routes)
		{
			Console.WriteLine(this.tabulator.Tabulate(routes, false));
		}
		#endregion
	}
}
