namespace PRIRORA.RoutingEngine
{
	using SolraLor;
	using SolraLor.Connections;
	using Streaming;
	using UtilsLib;

	/// <summary>
	///     A DialogAttributeDirectoryManager is for sources and for through streams.
	///     
	///     (A DialogAttributeDirectoryManager only serves during the construction phase of the route defining operation.)
	/// </summary>
	internal sealed class DialogAttributeDirectoryManager : ControlSettingsDirectoryManager
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="DialogAttributeDirectoryManager"/> class.
		/// </summary>
		/// <param name="path">
		///     The candidate path.
		/// </param>
		public DialogAttributeDirectoryManager(Path path) : base(path)
		{
		}

		/// <summary>
		///     Suggests that a stream feeding <paramref name="originConnection"/> is a candidate to feed <paramref name="txConnection"/>.
		/// </summary>
		/// <param name="originConnection">
		///     The source connection.
		/// </param>
		/// <param name="txConnection">
		///     The feeding connection.
		/// </param>
		/// <param name="existingStreamThatFeedsOriginConn">
		///     The data stream that currently feeds <paramref name="originConnection"/>.
		/// </param>
		/// <returns>
		///     The result of the operation.
		/// </returns>
		public Result ConnectToolbox(Connection originConnection, Connection txConnection, out OriginStream existingStreamThatFeedsOriginConn)
		{
			PriroraAssert.Assert(originConnection != null, "originConnection is null");

			// Cleared before any early return so callers never see a stale value on failure.
			existingStreamThatFeedsOriginConn = null;

			StreamingNode node = RouteStreamer.Instance.Nodes.Get(originConnection.FromTerminal.HostID);

			if (node == null)
			{
				return Result.UnknownNode;
			}

			// Can we spare a suitable source stream from the node, which originates at the right source resource?
			// - In case of an originConnection which is not virtual, the source resource should match the physical connection
			// - In case of a virtual originConnection,	the source resource should be the closed-loop resource of the local node!
			existingStreamThatFeedsOriginConn = node.DisconnectEditor(Path, originConnection);

			// An existing source stream on the origin node is preferred over any reuse or
			// creation.
			if (existingStreamThatFeedsOriginConn != null)
			{
				return Result.Ok;
			}

			DynamicStreamingNode dynamicNode = node as DynamicStreamingNode;

			// Only dynamic nodes can build new or adjusted streams, so a static origin node ends
			// here.
			if (dynamicNode == null)
			{
				return Result.NoStream;
			}

			StreamingNode feedingNode = RouteStreamer.Instance.Nodes.Get(originConnection.ToTerminal.HostID);

			if (feedingNode == null)
			{
				return Result.UnknownNode;
			}

			// Reusing a feeding stream is tried only for physical connections; virtual ones fall
			// through to creating a new stream.
			if (!originConnection.IsVirtual)
			{
				// First assess the suitability of the feedingStream ...
				// Does the feeding stream already exist and can we spare bandwidth from it for an alternative implementation of the original connection
				// AND modify the feedingStream accordingly to service the originConnection?
				var feedingStream = feedingNode.BatchBuildServer(Path, originConnection, txConnection);

				if (feedingStream != null)
				{
					// Mitigate the impact by adjusting the rx slot
					// NOTE: by busying the feedingstream, it follows that the State of the originStream CANNOT be incremented
					//		 as a result of successfully adjusting its rx slot!
					// The State of the originstream can only be incremented if the eventual termination of ALL streams are accepted (and consequently the
					// streams get no longer busy).
					// Which in turn results in doing a proper rollback of resource reservation.
					short slot = feedingStream.Rx.SlotNumber;

					return dynamicNode.StreamBuilder.DisconnectEditor(NetManager.Instance.LocalId, Path, originConnection, slot, feedingStream, out existingStreamThatFeedsOriginConn);
				}
			}

			// Checked after the reuse attempt, so a static feeding node can still serve through an
			// existing stream.
			if (feedingNode is StaticStreamingNode)
			{
				// Only alternative is to create a new feeding stream, which is impossible since the feeding node does not support it.
				return Result.NoStream;
			}

			// Create a new feeding stream!
			return dynamicNode.StreamBuilder.BatchBuildServer(NetManager.Instance.LocalId, Path, originConnection, out existingStreamThatFeedsOriginConn);
		}
	}
}
