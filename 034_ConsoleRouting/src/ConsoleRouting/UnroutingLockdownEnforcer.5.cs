/*
 * Blocks unmaking an existing route while its source or destination is locked down, using the base
 * LockdownEnforcer's GetLockedDownAddress to decide. When unmaking is inhibited, it shows a status
 * warning naming both ends and the locked-down domain. If no locked-down address is found at that
 * point, it traces an error instead.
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
	internal sealed class UnroutingLockdownEnforcer
		: LockdownEnforcer, IInhibitsUnrouting
	{
		public UnroutingLockdownEnforcer()
		{ }


		#region Member data

		private static readonly TraceSource _traceSource = new SeverityTraceSource("ConsoleRouting.UnroutingLockdownEnforcer");

		#endregion


		#region IInhibitsUnrouting members

		bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(
			Route route)
		{
			Address address;
			// The found address is discarded here, because only whether one exists decides
			// inhibition.
			return GetLockedDownAddress(route, out address);
		}

		void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(
			Route route,
			IRoutingContext defaultContext)
		{
			Address address;
			// The address is looked up again rather than passed on from the inhibit check. If none
			// is found, an error is traced and no warning is shown.
			if( !GetLockedDownAddress(route, out address) ) {
				string description = route.ToDecoratedString(
					this.NetManager,
					DecoratedStringFlags.ClientId);

				_traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"HandleInhibitedRoute(" + description + ") inhibited, but neither source nor destination is subject to lock-down.");

				return;
			}

			GenerateStatusWarning(BuildInhibitedMessage(route, address));
		}

		private string BuildInhibitedMessage(Route route, Address address)
		{
			PriroraAssert.Assert(null != route);
			string sourceDisplayString = GetStringForDisplay(route.Source.Address);
			string destDisplayString = GetStringForDisplay(route.Destination.Address);
			string domainDisplayString = GetStringForDisplay(address);

			string message = "Inhibited unmaking route "
				+ sourceDisplayString
				+ " -> "
				+ destDisplayString
				+ " because "
				+ domainDisplayString
				+ " is locked-down.";
			return message;
		}
		#endregion
	}
}
