/*
 * Stops routes from being unmade when their ends are locked down, and tells the user why. The
 * routing engine asks InhibitsUnmakingExistingRoute whether to block, then calls
 * HandleInhibitedUnmakingExistingRoute for a blocked route. Both use the base class's
 * GetLockedDownAddress, so a block and its explanation come from the same check.
 */
using System.Diagnostics;

namespace ConsoleRouting
{
	/// <summary>
	///   Enforces lock-down on unrouting.
	/// </summary>
	[System.ComponentModel.Composition.Export (
		 typeof (PRIRORA.RoutingEngine.IInhibitsUnrouting)
		 )]
	[System.ComponentModel.Composition.PartCreationPolicy (
		 System.ComponentModel.Composition.CreationPolicy.Shared
		 )]
	internal sealed class UnroutingLockdownEnforcer : PRIRORA.ConsoleRouting.Lockdown.LockdownEnforcer,
		PRIRORA.RoutingEngine.IInhibitsUnrouting
	{
		#region Construction

		public UnroutingLockdownEnforcer ()
		{ }

		#endregion Construction

		#region IInhibitsUnrouting Members

		private static readonly TraceSource traceSource =
			new PRIRORA.Severity.SeverityTraceSource ("ConsoleRouting.UnroutingLockdownEnforcer");
		/// <summary>
		/// Blocks exactly when the base check finds a locked-down address for the route. The
		/// address itself is discarded here.
		/// </summary>
		bool PRIRORA.RoutingEngine.IInhibitsUnrouting.InhibitsUnmakingExistingRoute (
			PRIRORA.RoutingEngine.Route route
			)
		{
			PRIRORA.SolraLor.Address lockedAddress;
			return GetLockedDownAddress (route, out lockedAddress);
		}

		void PRIRORA.RoutingEngine.IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute (
			PRIRORA.RoutingEngine.Route route
			)
		{
			PRIRORA.SolraLor.Address lockedAddress;
			// The check is repeated because lockdown may have changed since the inhibit decision.
			// If nothing is locked down now, an error is traced instead of showing the user a
			// warning.
			if (!GetLockedDownAddress (route, out lockedAddress))
			{
				string routeAsString =
					route.ToDecoratedString (
						PRIRORA.SolraLor.DecoratedStringFlags.ConciseType
						);
				UnroutingLockdownEnforcer.traceSource.TraceEvent (
					TraceEventType.Error, 0,
					"HandleInhibitedRoute(" + routeAsString + ") inhibited, "
					+ "but neither source nor destination is subject to lock-down."
					);
			}
			else
			{
				GenerateStatusWarning (DescribeInhibitedUnmaking (route, lockedAddress));
			}
		}

		private string DescribeInhibitedUnmaking (
			PRIRORA.RoutingEngine.Route route,
			PRIRORA.SolraLor.Address lockedAddress
			)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert (route != null);
			string sourceDesc = GetStringForDisplay (route.Source.Address);
			string destinationDesc = GetStringForDisplay (route.Destination.Address);
			string lockedDesc = GetStringForDisplay (lockedAddress);
			// This produces, for example, "Inhibited unmaking route A -> B because B is
			// locked-down.", with each address converted by GetStringForDisplay.
			return
				"Inhibited unmaking route " + sourceDesc + " -> " + destinationDesc
				+ " because " + lockedDesc + " is locked-down.";
		}
		#endregion IInhibitsUnrouting Members
	}
}
