/*
 * Builds the terminal stream that delivers a signal at a connection's destination host, using the
 * transmit slot number of the resource set's AttachDialog stream. The destination node is asked
 * first. If it returns nothing, a static node ends with NoStream, while a dynamic node gets a
 * second attempt through its stream builder on behalf of the local host. The outcome is recorded
 * in the inherited Result.
 */
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine

{
	class PageStackConditionSet:
		GroupFactoryConditionSet
	{
		private ResourceSetConditionSet resourceSet;

		#region Constructors

		public PageStackConditionSet(IStreamingContext streamingContext,
		                             ISpecifiesStreamedSignal signalSpecifier,
		                             ResourceSetConditionSet resourceSet)
			: base(streamingContext, signalSpecifier)
		{
			this.resourceSet = resourceSet;
		}
		#endregion

		#region Public Methods

		public TerminalStream RebuildActivatorAndPublishAssistant(Connection connection)
		{
			StreamingNode node = LoadMenuItemAndPublishAssistant(connection.ToTerminal.HostID);

			if (node == null) {
				Result = Result.UnknownNode;
				return null;
			}

			short slotNumber = (resourceSet.AttachDialog as IStreamsOut).Tx.SlotNumber;
			TerminalStream stream = node.GenerateToolbar(SignalSpecifier, connection, slotNumber);

			if (stream != null) {
				Result = Result.Ok;
				return stream;
			}

			if (node is StaticStreamingNode) {
				Result = Result.NoStream;
				return null;
			}

			var dynamicNode = node as DynamicStreamingNode;
			if (dynamicNode != null) {
				stream = dynamicNode.StreamBuilder.GenerateToolbar(CheckComponentAndPublishAssistant, SignalSpecifier, connection, slotNumber);
			}

			if (stream == null) {
				// Reached with a null stream only when the dynamic builder also failed or the node
				// is of neither kind.
				Result = Result.InsufficientResources;
			} else {
				Result = Result.Ok;
			}

			return stream;
		}
		#endregion

		#region Dispose Support

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try {
				if (canDisposeManagedResources) {
					resourceSet = null;
				}
			} finally {
				base.Dispose(canDisposeManagedResources);
			}
		}
		#endregion
	}
}
