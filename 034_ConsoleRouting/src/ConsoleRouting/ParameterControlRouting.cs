using PRIRORA.ConsoleIO.Control;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace ConsoleRouting
{
	/// <summary>
	/// Processes routing events to front-panel controls.
	/// </summary>
	internal static class ParameterControlRouting
	{
		/// <summary>
		/// Trace output from this class goes to the "ConsoleRouting.ParameterControl" source;
		/// attach failures are logged here at Information level and are not raised.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConsoleRouting.ParameterControl");
		/// <summary>
		/// One manager is shared by every route, so attach, refresh and detach calls from all
		/// routes land on the same instance.
		/// </summary>
		private static readonly ParameterControlManager controlManager = new ParameterControlManager();

		/// <summary>
		/// Attaches parameter controls affected by the given route to current values.
		/// </summary>
		public static void Attach(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");

			/* Attach controls at destination to parameters at source. */
			ParameterControlResult result = controlManager.Attach(route.Destination.Address,
			route.Source);
			// A failed attach is only traced; the other direction is still tried, and the route is
			// still reported as made.
			if (result != ParameterControlResult.Succeeded)
			{
				trace.TraceEvent(TraceEventType.
				Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
				route.Destination.Address, route.Source.Address,
				result);
			}
			/* Attach controls at source to parameters at destination. */
			result = controlManager.Attach(route.Source.Address,
			route.Destination);
			// Each route is attached both ways, so controls at either end follow the parameters at
			// the opposite end.
			if (result != ParameterControlResult.Succeeded)
			{
				trace.TraceEvent(TraceEventType.
				Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
				route.Source.Address, route.Destination.Address,
				result);
			}
		}

		/// <summary>
		/// Updates parameter controls affected by the given route to current values.
		/// </summary>
		public static void Refresh(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");

			/* Refresh controls at destination to parameters at source. */
			controlManager.Refresh(route.Destination.Address, route.Source);
			/* Refresh controls at source to parameters at destination. */
			controlManager.Refresh(route.Source.Address, route.Destination);
		}

		/// <summary>
		/// Detaches parameter controls affected by the given route from their parameter.
		/// </summary>
		public static void Detach(Route route)
		{
			// Detach mirrors Attach: controls at both ends are released, destination side first.
			PriroraAssert.Assert(route != null, "route != null");

			/* Detach controls at destination from parameters at source. */
			controlManager.Detach(route.Destination.Address, route.Source);
			/* Detach controls at source from parameters at destination. */
			controlManager.Detach(route.Source.Address, route.Destination);
		}

		/// <summary>
		/// Re-attaches parameter controls affected by the given route by detaching and then attaching them.
		/// </summary>
		public static void Reattach(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");
			// Detaching first means controls end up bound to the parameters as they are now,
			// rather than to ones captured before the change.
			Detach(route);
			Attach(route);
		}
	}
}
