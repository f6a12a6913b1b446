using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	///     Hooks into the network manager to respond to domain network status changed events.
	///     This class ensures that routes, when created, take into account the network status.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class DomainNetworkStatusHandler : ServerBootstrapComponent
	{
		private readonly RoutesRefresher routesRefresher;

		[ImportingConstructor]
		private DomainNetworkStatusHandler(IRoutingContext context, RoutesRefresher routesRefresher)
		{
			this.routesRefresher = routesRefresher;
			// Hook events
			context.NetManager.Domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
		}

		private static readonly SeverityTraceSource trace = RoutingTraceSource.Trace;

		private void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
		{
			trace.TraceEvent(TraceEventType.Start, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
			try
			{
				var address = e.Id;
				// Ownership is adjusted first so that CleanClient then refreshes routes whose
				// ownership already matches the new status; non-host domains only get the
				// activation pass.
				if (address.IsHostID)
					routesRefresher.AllocateStore(address.HostID);
				routesRefresher.CleanClient(address);
			}
			finally
			{
				trace.TraceEvent(TraceEventType.Stop, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
			}
		}
	}
}
