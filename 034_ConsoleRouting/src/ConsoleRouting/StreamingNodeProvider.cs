/*
 * Builds one streaming node for the local host when it is constructed. It looks up the domain at
 * the local host's address, treats it as a Host, and then serves that same node from Node.
 */
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
namespace ConsoleRouting
{
	[Export]
	internal sealed class StreamingNodeProvider
	{
		[ImportingConstructor]
		private StreamingNodeProvider([Import] NetManager netManager, [Import] DynamicStreamingNode.Factory nodeFactory)
		{
			Host host = (netManager.Domains.GetDomain(new Address(netManager.LocalId)) as Host);
			this.node = nodeFactory.BuildNode(host);
		}

		public DynamicStreamingNode Node => this.node;

		private readonly DynamicStreamingNode node;
	}
}
