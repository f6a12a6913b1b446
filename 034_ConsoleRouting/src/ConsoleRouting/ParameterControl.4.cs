/*
 * Attaches, refreshes and detaches parameter controllers for both ends of a route through one
 * shared ParameterControlManager. Each operation runs twice: first it pairs the destination's
 * address with the source endpoint, then the source's address with the destination. Attach
 * failures are only traced and are not thrown.
 */
using PRIRORA.ConsoleIO.Control;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System.Diagnostics;


namespace ConsoleRouting
{
	internal static class ParameterControl
	{
		private static readonly SeverityTraceSource _traceSource =
			new SeverityTraceSource("ConsoleRouting.ParameterControl");

		private static readonly ParameterControlManager _controlManager =
			new ParameterControlManager();

		public static void Attach(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");

			// A non-Ok result from this first direction is logged at Information level, and the
			// second direction is still attempted.
			ParameterControlResult dControlResult =
				_controlManager.Attach(route.Destination.Address, route.Source);

			if( dControlResult != ParameterControlResult.Ok ) {
				_traceSource.TraceEvent(
					TraceEventType.Information,
					0,
					"Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
					route.Destination.Address,
					route.Source.Address,
					dControlResult);
			}

			ParameterControlResult sControlResult =
				_controlManager.Attach(route.Source.Address, route.Destination);

			if( sControlResult != ParameterControlResult.Ok ) {
				_traceSource.TraceEvent(
					TraceEventType.Information,
					0,
					"Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
					route.Source.Address,
					route.Destination.Address,
					sControlResult);
			}
		}

		public static void Refresh(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");

			_controlManager.Refresh(route.Destination.Address, route.Source);
			_controlManager.Refresh(route.Source.Address, route.Destination);
		}

		public static void Detach(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");

			_controlManager.Detach(route.Destination.Address, route.Source);
			_controlManager.Detach(route.Source.Address, route.Destination);
		}

		/// <summary>
		/// Detach runs before Attach so the route's old pairings are removed before new ones are
		/// made from its current state.
		/// </summary>
		public static void Reattach(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");

			Detach(route);
			Attach(route);
		}
	}
}
