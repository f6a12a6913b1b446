/*
 * Blocks the unmaking of a route whenever the base LockdownEnforcer reports a locked-down address
 * for it, and tells the user why through a status warning.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IInhibitsUnrouting))]
	internal sealed class UnroutingLockdownEnforcer : LockdownEnforcer, IInhibitsUnrouting
	{
		private static readonly TraceSource TraceLog = new SeverityTraceSource("ConsoleRouting.UnroutingLockdownEnforcer");

		bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route route)
		{
			return GetLockedDownAddress(route, out _);
		}

		void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route route)
		{
			// The check is repeated here to learn which address is locked down. If none is found,
			// an error is traced and no warning is sent.
			if (!GetLockedDownAddress(route, out Address lockedDownAddress))
			{
				string decoratedString = route.ToDecoratedString();
				TraceLog.TraceEvent(TraceEventType.Error, 0, "HandleInhibitedRoute(" + decoratedString + ") inhibited, but neither source nor destination is subject to lock-down.");
				return;
			}

			GenerateStatusWarning(BuildInhibitedMessage(route, lockedDownAddress));
		}

		private string BuildInhibitedMessage(Route route, Address lockedDownAddress)
		{
			PriroraAssert.Assert(route != null);

			string srcStr = GetStringForDisplay(route.Source.Address);
			string dstStr = GetStringForDisplay(route.Destination.Address);
			string restrictedDomainStr = GetStringForDisplay(lockedDownAddress);
			// For example, with a locked-down destination B the text reads "Inhibited unmaking
			// route A -> B because B is locked-down.", where each name comes from
			// GetStringForDisplay.
			return $"Inhibited unmaking route {srcStr} -> {dstStr} because {restrictedDomainStr} is locked-down.";
		}
	}
}
