/*
 * Blocks unmaking a route when either end of the route is under lockdown, as reported by the base
 * GetLockedDownAddress. When unmaking has been blocked, it shows a status warning that names both
 * ends of the route and the locked-down address.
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
		private static readonly TraceSource Trace = new SeverityTraceSource("ConsoleRouting.UnroutingLockdownEnforcer");

		bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route route)
		{
			Address address;
			return this.GetLockedDownAddress(route, out address);
		}

		void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route route, IRoutingContext context)
		{
			Address address;
			// The lockdown check runs again here. If neither end is locked down, an error is
			// traced and no warning is shown.
			bool lockedDown = this.GetLockedDownAddress(route, out address);
			if (!lockedDown)
			{
				string routeString = route.ToDecoratedString(base.NetManager, DecoratedStringFlags.IncludeDomainNames);
				UnroutingLockdownEnforcer.Trace.TraceEvent(TraceEventType.Error, 0, string.Format("HandleInhibitedRoute({0}) inhibited, but neither source nor destination is subject to lock-down.", routeString));
				return;
			}
			string warningText = this.BuildInhibitionMessage(route, address);
			LockdownEnforcer.GenerateStatusWarning(warningText);
		}

		private string BuildInhibitionMessage(Route route, Address lockedDownAddress)
		{
			PriroraAssert.Assert(route != null);
			string sourceString = base.GetStringForDisplay(route.Source.Address);
			string destString = base.GetStringForDisplay(route.Destination.Address);
			string lockedDownString = base.GetStringForDisplay(lockedDownAddress);
			// An example of the result is "Inhibited unmaking route A -> B because B is
			// locked-down."
			return string.Format("Inhibited unmaking route {0} -> {1} because {2} is locked-down.", sourceString, destString, lockedDownString);
		}
	}
}
