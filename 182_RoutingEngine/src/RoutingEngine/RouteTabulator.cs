/*
 * Prints routes to the console as a table whose ten columns show identity, signal, endpoints,
 * client, ownership, layer, timestamps and activity. The layout is built once when the object is
 * created and reused by both print methods.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	internal sealed class RouteTabulator
	{
		readonly Tabulator<Route> tabulator;

		public RouteTabulator( IRoutingContext configuration )
		{
			tabulator = CreateTabulator( configuration.NetManager );
		}

		static Tabulator<Route> CreateTabulator( NetManager netManager )
		{
			// Captures the network manager so that addresses and the client ID are rendered in
			// decorated form with all flags set.
			Func<INetDecoratable, string> decorate = x => x.ToDecoratedString( netManager, DecoratedStringFlags.All );

			return new Tabulator<Route>(
				new ColumnDefinition<Route>( "id", x => x.RuntimeUid ),
				new ColumnDefinition<Route>( "signal", x => x.RoutedSignal ),
				new ColumnDefinition<Route>( "source", x => decorate( x.Source.Address ) ),
				new ColumnDefinition<Route>( "destination", x => decorate( x.Destination.Address ) ),
				new ColumnDefinition<Route>( "client", x => decorate( x.ClientID ) ),
				new ColumnDefinition<Route>( "ownership", x => x.OwnershipStatus ),
				new ColumnDefinition<Route>( "layer", x => x.Layer ),
				new ColumnDefinition<Route>( "creation time", x => x.Timestamp ),
				new ColumnDefinition<Route>( "activity", x => x.ActivityStatus ),
				new ColumnDefinition<Route>( "init time", x => x.InitTimestamp )
			);
		}

		public void PrintRoute( Route currentRoute )
		{
			// Wrapping the single route in an array gives it the same header and columns as the
			// list output.
			Console.WriteLine( tabulator.Tabulate( new[] { currentRoute }, false ) );
		}

		public void PrintRoutes( IEnumerable<Route> routes )
		{
			Console.WriteLine( tabulator.Tabulate( routes, false ) );
		}
	}
}
