namespace PRIRORA.RoutingEngine
{
	using System.Collections.Generic;
	using SolraLor;
	using SolraLor.Connections;
	using Streaming;
	using UtilsLib;

	/// <summary>
	///     A TeltanexProviderDirectoryManager represents a feedee resource request for the following streams:
	///     - through streams
	///     - internal traffic streams
	///     
	///     (A TeltanexProviderDirectoryManager only serves during the construction phase of the route defining operation.)
	/// </summary>
	internal class TeltanexProviderDirectoryManager : ControlSettingsDirectoryManager
	{
		private readonly List<Stream> streams;

		/// <summary>
		///     Initializes a new instance of the <see cref="TeltanexProviderDirectoryManager"/> class.
		/// </summary>
		/// <param name="path">
		///     The candidate path.
		/// </param>
		/// <param name="streams">
		///     The feeding streams.
		/// </param>
		public TeltanexProviderDirectoryManager(Path path, List<Stream> streams) : base(path)
		{
			// Required because AttachComponent below reads this list.
			PriroraAssert.Assert(streams != null);

			this.streams = streams;
		}

		/// <summary>
		///     Gets the node that has both a terminal for <paramref name="rxConnection"/> and a terminal for <paramref name="txConnection"/>.
		/// </summary>
		/// <param name="rxConnection">
		///     The first connection.
		/// </param>
		/// <param name="txConnection">
		///     The second connection.
		/// </param>
		/// <returns>
		///     The node that contains a terminal for each connection.
		/// </returns>
		private StreamingNode GetNode(Connection rxConnection, Connection txConnection)
		{
			HostID rxHostId = rxConnection.ToTerminal.HostID;

			// The two connections must meet on the same host, with rx ending where tx begins; any
			// other pair throws and does not return a Result.
			if (rxHostId != txConnection.FromTerminal.HostID)
			{
				throw new System.ArgumentException("Invalid combination of connections");
			}

			return RouteStreamer.Instance.Nodes.Get(rxHostId);
		}

		/// <summary>
		///     Describes the resource request for (<paramref name="rxConnection"/>, <paramref name="txConnection"/>).
		/// </summary>
		/// <param name="rxConnection">
		///     The source connection.
		/// </param>
		/// <param name="txConnection">
		///     The destination connection (or intermediate destination connection).
		/// </param>
		/// <param name="throughStream">
		///     The resulting through stream.
		/// </param>
		/// <returns>
		///     The result of the operation.
		/// </returns>
		public Result BatchBuildServer(Connection rxConnection, Connection txConnection, out ThroughStream throughStream)
		{
			PriroraAssert.Assert(rxConnection != null, "rxConnection is null");
			PriroraAssert.Assert(txConnection != null, "txConnection is null");

			throughStream = null;

			// Initial stage - need to agree on the spawning node!
			StreamingNode node = GetNode(rxConnection, txConnection);

			if (node == null)
			{
				return Result.UnknownNode;
			}

			// The feeding node is the far end of txConnection.
			StreamingNode feedingNode = RouteStreamer.Instance.Nodes.Get(txConnection.ToTerminal.HostID);

			if (feedingNode == null)
			{
				return Result.UnknownNode;
			}

			// Static feeding nodes end with NotSupported, which is a different result from a
			// missing node.
			if (feedingNode is StaticStreamingNode)
			{
				return Result.NotSupported;
			}

			// By now we know that the feeding node is dynamic!
			DynamicStreamingNode dynamicNode = node as DynamicStreamingNode;

			if (dynamicNode == null)
			{
				return Result.NoStream;
			}

			// Feedee resource request ...
			var feedingStream = NodeProviderDirectoryManager.AttachComponent(streams) as Streaming.OriginStream;

			if (feedingStream == null)
			{
				PriroraAssert.Fail("feedingStream is null");
				return Result.NoStream;
			}

			// Need to agree on the slot first, but only after we have agreed for this resource is the lesser constraint!
			var slot = feedingStream.Tx.SlotNumber;

			// First try sharing a similar through stream that is already in existence (should only check existing streams on the spawning node?)
			throughStream = node.ThroughStreams.FirstAllocated(feedingStream, txConnection);

			// If it is not in existence yet, then we will need to create it ...
			if (throughStream == null)
			{
				throughStream = dynamicNode.CleanNetwork(rxConnection, slot, txConnection, feedingStream, Path);
			}

			// A null from creation means resources ran out, not that the node is unknown.
			if (throughStream == null)
			{
				return Result.InsufficientResources;
			}

			return Result.Ok;
		}
	}
}
