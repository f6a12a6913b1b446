namespace PRIRORA.RoutingEngine
{
	using System.Collections.Generic;
	using SolraLor;
	using SolraLor.Connections;
	using Streaming;
	using UtilsLib;

	/// <summary>
	///     A TeltanexTableDirectoryManager represents a feeding request for the following streams:
	///     - feeding streams
	///     - destination streams (including intermediate streams)
	///     - internal streams
	///     
	///     (A TeltanexTableDirectoryManager only serves during the construction phase of the route defining operation.)
	/// </summary>
	internal class TeltanexTableDirectoryManager : ControlSettingsDirectoryManager
	{
		private readonly List<Stream> streams;

		/// <summary>
		///     Initializes a new instance of the <see cref="TeltanexTableDirectoryManager"/> class.
		/// </summary>
		/// <param name="path">
		///     The candidate path.
		/// </param>
		/// <param name="streams">
		///     The feeding streams.
		/// </param>
		public TeltanexTableDirectoryManager(Path path, List<Stream> streams) : base(path)
		{
			// The list is not checked here, unlike TeltanexProviderDirectoryManager; a null list
			// reaches AttachComponent.
			this.streams = streams;
		}

		/// <summary>
		///     Suggests that (an existing stream) <paramref name="rxConnection"/> is a candidate to feed <paramref name="outputStream"/>.
		/// </summary>
		/// <param name="rxConnection">
		///     The source connection.
		/// </param>
		/// <param name="outputStream">
		///     The data stream that may get fed by <paramref name="rxConnection"/>..
		/// </param>
		/// <returns>
		///     The result of the operation.
		/// </returns>
		public Result SortStore(Connection rxConnection, out TerminalStream outputStream)
		{
			PriroraAssert.Assert(rxConnection != null, "rxConnection is null");

			// Cleared up front so every failure return leaves null.
			outputStream = null;

			StreamingNode node = RouteStreamer.Instance.Nodes.Get(rxConnection.ToTerminal.HostID);

			if (node == null)
			{
				return Result.UnknownNode;
			}

			// Casting with as means a component that does not stream out gives null, which is then
			// treated as a failure.
			var feedingStream = NodeProviderDirectoryManager.AttachComponent(streams) as IStreamsOut;

			if (feedingStream == null)
			{
				PriroraAssert.Fail("feedingStream is null");
				return Result.NoStream;
			}

			// Mitigate the impact by adjusting the rx slot (or fail attempt)
			short slot = feedingStream.Tx.SlotNumber;

			// An existing destination stream on the node is tried before any new one is made.
			outputStream = node.SaveReference(Path, rxConnection, slot);

			if (outputStream != null)
			{
				return Result.Ok;
			}

			// Can we create a new destination stream?
			// And it should contain the slot assigned to the rxConnection (which is the tx!!!)
			if (node is StaticStreamingNode)
			{
				return Result.NoStream;
			}

			DynamicStreamingNode dynamicNode = node as DynamicStreamingNode;

			if (dynamicNode != null)
			{
				return dynamicNode.StreamBuilder.SaveReference(NetManager.Instance.LocalId, Path, rxConnection, slot, out outputStream);
			}

			// Reached only by a node that is neither static nor dynamic.
			return Result.NoStream;
		}
	}
}
