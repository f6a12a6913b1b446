/*
 * Shared base for the routing services, supplying the service name and trace to its base class. An
 * incoming message is relayed to the session callbacks by passing DisconnectDeployment a delegate
 * that calls ProcessMessage on each.
 */
using System.Diagnostics;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RemotingFramework;
using PRIRORA.NetworkTypes;

namespace RoutingEngine.ClientServices
{
	/// <summary>Base for <see cref="IRoutingService"/> implementations.</summary>
	public abstract class TemplateOptionsRegistryTree : ActionTypeRegistryTree<ViewInfoRegistryTree, IRoutingServiceCallback>, 
		IRoutingService
	{
		protected TemplateOptionsRegistryTree(string serviceName, TraceSource trace)
			: base(serviceName, trace)
		{
		}		
				
		public override void UpdateAssembly(MsgEventArgs message)
		{
			DisconnectDeployment(callback => callback.ProcessMessage(message));
		}
	}
}
