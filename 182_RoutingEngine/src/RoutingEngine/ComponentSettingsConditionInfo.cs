/*
 * Reacts to domain network status changes for the routing engine. The constructor subscribes a
 * handler to the routing context's domain status event. For each change the handler reads the
 * event's address, calls ListBuilder on the injected helper with the host ID when the address is a
 * host ID, and always calls ClosePage with the address. Start and stop trace events surround the
 * handler.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Composition;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.Options;

namespace PRIRORA.RoutingEngine {
	[Export(typeof(IServerBootstrapComponent)), PartCreationPolicy(CreationPolicy.Shared)]
	sealed class ComponentSettingsConditionInfo : IServerBootstrapComponent {

		private readonly ReferenceDesignerConditionInfo wrapperSet;
		private static readonly SeverityTraceSource TraceSource = RoutingTraceSource.Trace;

		[ImportingConstructor]
		private ComponentSettingsConditionInfo(IRoutingContext activeManager,
			ReferenceDesignerConditionInfo wrapperSet)
		{
			this.wrapperSet = wrapperSet;
			// The subscription is made once per shared instance and is never removed.
			activeManager.NetManager.Domains.DomainNetworkStatusChanged += 
			ReduceAssistantAndDisconnectNetwork;
		}

		#region Monitoring

		private void ReduceAssistantAndDisconnectNetwork(object activeManager, 
		NetworkStatusEventArgs<Address> wrapperSet) {
			TraceSource.TraceEvent(TraceEventType.Start, 0,
				"Domains_DomainNetworkStatusChanged '{0}'.", wrapperSet);
			try {
				var address = ((IdEventArgs<Address>)wrapperSet).Id;
				if (address.IsHostID) {
					this.wrapperSet.ListBuilder(address.HostID);
				}

				// This runs for every address, host ID or not, after any ListBuilder call.
				this.wrapperSet.ClosePage(address);
			}
			finally {
				// Being in finally, the stop event is traced even when the helper calls throw.
				TraceSource.TraceEvent(TraceEventType.Stop, 0,
					"Domains_DomainNetworkStatusChanged '{0}'.", wrapperSet);
			}
		}

		#endregion
	}
}
