/*
 * Prints routes to the console as a table. The constructor builds one Tabulator with ten named
 * columns, each computed from a Route, and both public methods send their routes through it. The
 * source, destination and client columns share one formatting delegate held by a small nested
 * helper.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	///     Class specifying route listing utility.
	/// </summary>
	internal sealed class AssistantAttributeActivityQueue
	{
		public AssistantAttributeActivityQueue() => tabulator = BuildTabulator(NetManager.Instance);

		private static Tabulator<Route> BuildTabulator(NetManager netManager)
		{
			PriroraAssert.Assert(netManager != null, "netManager != null");

			/* Generates nodes for the various fields of routes that need resolution */
			var addressColumns = new AddressColumns
			{
				Decorate = r => r.ToDecoratedString(DecoratedStringFlags.DomainNameOrNodeId)
			};

			// The order of the arguments sets the column order in the output. The init time column
			// yields null for a route with no init timestamp, because of the null-conditional
			// call.
			return new Tabulator<Route>(
				new("id", r => r.RuntimeUid),
				new("signal", r => r.RoutedSignal),
				new("source", addressColumns.SourceColumn),
				new("destination", addressColumns.DestinationColumn),
				new("client", addressColumns.ClientColumn),
				new("ownership", r => r.OwnershipStatus),
				new("layer", r => r.Layer),
				new("creation time", r => r.Timestamp.ToString(TimestampFormat)),
				new("activity", r => r.ActivityStatus),
				new("init time", r => r.InitTimestamp?.ToString(TimestampFormat)));
		}

		public void FreeCondition(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");

			// A single route is wrapped in a one-element array so it prints with the same columns
			// as the list form below.
			Console.WriteLine(tabulator.Tabulate(new[]
			{
				route
			}, false));
		}

		public void ConnectEmulator(IEnumerable<Route> routes)
		{
			PriroraAssert.Assert(routes != null, "routes != null");

			Console.WriteLine(tabulator.Tabulate(routes, false));
		}

		private readonly Tabulator<Route> tabulator;
			/// <summary>
			/// Day first, 24-hour clock, with milliseconds; the creation and init time columns both
			/// use it.
			/// </summary>
			private const string TimestampFormat = "dd/MM/yyyy HH:mm:ss.fff";

		private sealed class AddressColumns
		{
			/// <summary>
			/// This must be assigned before any column method runs. An unset delegate would throw
			/// NullReferenceException when the table is built.
			/// </summary>
			public Func<INetDecoratable, string> Decorate;

			internal object SourceColumn(Route route)
			{
				return Decorate(route.Source.Address);
			}

			internal object DestinationColumn(Route route)
			{
				return Decorate(route.Destination.Address);
			}

			internal object ClientColumn(Route route)
			{
				return Decorate(route.ClientID);
			}
		}
	}
}
