/*
 * Exposes the automatic routing service, with one instance per client session handling one call at
 * a time. Its session object pairs the service with a helper built over itself, and this does not
 * depend on the subject style. Auto-routing forwards the addresses with a null behaviour.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ComponentModel.Composition;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using Io = PRIRORA.SolraLor;
using Routing = PRIRORA.Routing;
using PRIRORA.Routing.Remote.Routing;
using Severity = PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
	[ServiceBehavior(InstanceContextMode=InstanceContextMode.PerSession, ConcurrencyMode=ConcurrencyMode.Single)]
	public sealed class BitmapAttributeRegistryTree: TemplateOptionsRegistryTree,
		IAutoRoutingService
	{
		private static readonly PRIRORA.Severity.SeverityTraceSource DebugTrace=new PRIRORA.Severity.SeverityTraceSource("AutoRoutingService", true);

		public BitmapAttributeRegistryTree()
			: base("AutoRoutingService", DebugTrace) {}

		protected override ViewInfoRegistryTree FindPlugin(Routing.Remote.SubjectStyle subjectStyle)
		{
			return new ViewInfoRegistryTree(this, new WindowHelperRegistryTree(this));			
		}
		
		public void MakeAutoRoute(Io.Address[] addresses)
		{
			ViewInfoRegistryTree callback;
			// When QuoteTextFile yields no callback, the request is dropped without error.
			if(QuoteTextFile(out callback))
				callback.ToggleEmulatorAndTestStream(addresses, null);
		}

		/// <summary>
		/// This nested type is exported for composition under the ControlStreamRegistryTree
		/// contract, which binds this service to its interface.
		/// </summary>
		[Export(typeof(ControlStreamRegistryTree))]
		class PackageEventArgsRegistryTree: StreamCollectionRegistryTree<BitmapAttributeRegistryTree, IAutoRoutingService> {}
	}
}
