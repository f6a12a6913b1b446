/*
 * Blocks unmaking an existing route when the inherited GetLockedDownAddress finds a locked-down
 * address on it. When the inhibited unmake is handled, it repeats the same check so that it can
 * name that address in a status warning.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
	/// <summary>
	/// Inhibits unrouting of locked-down paths.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IInhibitsUnrouting))]
	internal sealed class UnroutingLockdownEnforcer : LockdownEnforcer, IInhibitsUnrouting
	{
		private static readonly TraceSource trace = new SeverityTraceSource(
		"ConsoleRouting.UnroutingLockdownEnforcer");

		bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route route)
		{
			Address lockedDownAddress;
			return GetLockedDownAddress(route, out lockedDownAddress);
		}

		void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route route,
		IRoutingContext context)
		{
			Address lockedDownAddress;
			// The lookup is repeated because the inhibit decision is not stored. If it now finds
			// nothing, the mismatch is traced as an error and no warning is raised.
			if (!GetLockedDownAddress(route, out lockedDownAddress))
			{
				string routeText = route.ToDecoratedString(NetManager,
				DecoratedStringFlags.MaskSoleAddress);
				trace.TraceEvent(TraceEventType.Error,
				0, string.Format("HandleInhibitedRoute({0}) inhibited, but neither source nor destination is subject to lock-down.",
				routeText));
				return;
			}
			GenerateStatusWarning(DescribeInhibitedRoute(route, lockedDownAddress));
		}

		/// <summary>
		/// Generates a description of the given route.
		/// </summary>
		private string DescribeInhibitedRoute(Route route, Address lockedDownAddress)
		{
			PriroraAssert.Assert(route != null);

			// The source, the destination and the locked-down address all go through the inherited
			// GetStringForDisplay, so the warning shows them in one display form.
			string source = GetStringForDisplay(route.Source.Address);
			string destination = GetStringForDisplay(route.Destination.Address);
			string lockedDown = GetStringForDisplay(lockedDownAddress);
			return string.Format("Inhibited unmaking route {0} -> {1} because {2} is locked-down.",
			source, destination, lockedDown);
		}

		public UnroutingLockdownEnforcer() { }
	}
}
