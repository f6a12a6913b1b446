/*
 * Exposes the manual routing service, with one instance per client session handling one call at a
 * time. Its session object is built from the subject style, and Start and Stop trace events
 * bracket that step. Each operation first needs QuoteTextFile to yield a callback and does nothing
 * otherwise. Making routes uses synchronous behaviour and a flag that tells whether existing
 * routes are replaced.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using System.ComponentModel.Composition;
using PRIRORA.NetworkUtils;
using Io=PRIRORA.SolraLor;
using Routing=PRIRORA.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RemotingFramework;
using Severity=PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
	[ServiceBehavior(InstanceContextMode=InstanceContextMode.PerSession, ConcurrencyMode=ConcurrencyMode.Single)]
	public sealed class ComponentEventArgsRegistryTree: TemplateOptionsRegistryTree,
		IManualRoutingService
	{
		private static readonly PRIRORA.Severity.SeverityTraceSource DebugTrace=new PRIRORA.Severity.SeverityTraceSource("ManualRoutingService", true);

		public ComponentEventArgsRegistryTree()
			: base("ManualRoutingService", DebugTrace) {}

		protected override ViewInfoRegistryTree FindPlugin(Routing.Remote.SubjectStyle subjectStyle)
		{
			// The Stop event sits in finally, so each Start gets a matching Stop even when
			// building the session throws.
			DebugTrace.TraceEvent(TraceEventType.Start, 0, "BuildSession");
			try
			{
				return new ViewInfoRegistryTree(this, BuilderServiceRegistryTree.ConnectWindow(subjectStyle, this));
			}
			finally
			{
				DebugTrace.TraceEvent(TraceEventType.Stop, 0, "BuildSession");
			}
		}
		
		/// <summary>
		/// Manual route requests always use the Sync behaviour kind, and only the replace flag
		/// varies per call.
		/// </summary>
		const VectorCollectionRegistryTree ManualBehaviourKind=VectorCollectionRegistryTree.Sync;
		
		/// <summary>
		/// Returns false without routing when there is no callback, because &amp;&amp; stops before
		/// the routing call. Otherwise it returns the callback's outcome.
		/// </summary>
		public bool MakeRoutes(Io.Address[] addresses, bool replace, int operationId)
		{
			ViewInfoRegistryTree callback;
			return (
				QuoteTextFile(out callback)
					&& callback.ToggleEmulatorAndTestStream(addresses, new ToolbarRegistryTree(ManualBehaviourKind, replace))
			);
		}
				
		/// <summary>
		/// Unlike the address-based methods below, this takes no addresses and leaves the selection
		/// to the callback.
		/// </summary>
		public void UnmakeAllSubjectRoutes()
		{
			ViewInfoRegistryTree callback;
			if(QuoteTextFile(out callback))
				callback.OrderClientAndTestStream();
		}
		
		public void UnmakeSubjectRoutes(Io.Address[] addresses)
		{
			ViewInfoRegistryTree callback;
			if(QuoteTextFile(out callback))
				callback.GenerateContextAndTestStream(addresses);
		}

		public void UnmakeRoutes(Io.Address[] addresses)
		{
			ViewInfoRegistryTree callback;
			if(QuoteTextFile(out callback))
				callback.ClearEmulatorAndTestStream(addresses);
		}

		[Export(typeof(ControlStreamRegistryTree))]
		class DeviceLayoutRegistryTree: StreamCollectionRegistryTree<ComponentEventArgsRegistryTree, IManualRoutingService> {}
	}
}
