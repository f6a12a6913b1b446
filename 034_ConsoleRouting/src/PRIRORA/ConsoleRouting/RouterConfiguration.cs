/*
 * Runs once at bootstrap to connect the router. It registers the local streaming node with the
 * router's stream manager, and registers the parameter control client under its client id so that
 * the client receives route events.
 */
using System.ComponentModel.Composition;

using PRIRORA.UtilsLib.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
namespace PRIRORA.ConsoleRouting
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class RouterConfiguration : IServerBootstrapComponent
	{
		[ImportingConstructor]
		private RouterConfiguration(Router router, global::ConsoleRouting.StreamingNodeProvider streamingNodeProvider, global::ConsoleRouting.ParameterControlRoutingClient routingClient)
		{
			router.StreamManager.RegisterStreamingNode(streamingNodeProvider.Node);
			router.ClientManager.Registry.Register(routingClient.ClientId, routingClient);
		}
	}
}
