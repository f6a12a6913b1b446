using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Route;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Test helper class for getting stuff out of the (root) routing context
	/// </summary>
	internal sealed class OutStreamResolver : StreamResolver
	{
		public OutStreamResolver(IRoutingContext routingContext, Path path) : base(routingContext, path)
		{
		}

		/// <summary>
		/// Try to allocate an out stream for the specified path
		/// </summary>
		public OriginStream ResolveOutStream(Connection connection, Connection nextConnection = null)
		{
			// resolve the streaming node
			var streamingNode = GetStreamingNode(connection.FromTerminal.HostID);
			if (streamingNode == null)
			{
				Result = Result.UnknownNode;
				return null;
			}

			// now try and resolve a stream
			var outStream = streamingNode.FindOriginStream(Path, connection);
			if (outStream != null)
			{
				// found the out stream
				Result = Result.Ok;
				return outStream;
			}

			// no direct stream, need to look at a through stream
			if (!(streamingNode is DynamicStreamingNode dynamicStreamingNode))
			{
				Result = Result.NoStream;
				return null;
			}
			return AllocateDynamicOutStream(dynamicStreamingNode, connection, nextConnection);
		}

		/// <summary>
		/// Reached only when the origin node is dynamic and has no matching origin stream, so a new
		/// one must be published.
		/// </summary>
		private OriginStream AllocateDynamicOutStream(DynamicStreamingNode dynamicStreamingNode, Connection connection, Connection nextConnection)
		{
			OriginStream outStream = null;

			// resolve the streaming node
			StreamingNode streamingNode = GetStreamingNode(connection.ToTerminal.HostID);
			if (streamingNode == null)
			{
				Result = Result.UnknownNode;
				return null;
			}

			// if it's not virtual we can use the slot info
			if (!connection.IsVirtual)
			{
				// try and get an in stream
                IStreamsIn inStream = streamingNode.GetSuitableInStream(Path, connection, nextConnection);
				if (inStream != null)
				{
					// The new out stream reuses the receiving in stream's slot so both ends of the
					// connection agree.
					var slot = inStream.Rx.SlotNumber;
					outStream = dynamicStreamingNode.PublishQueue.CheckAction(LocalID, Path, connection, slot);
					Result = outStream != null ? Result.Ok : Result.InsufficientResources;
					return outStream;
				}
			}

			// A static receiving node cannot accept a new stream on its side, so nothing is
			// published.
			if (streamingNode is StaticStreamingNode)
			{
				Result = Result.NoStream;
				return null;
			}

            outStream = dynamicStreamingNode.PublishQueue.DetachMethod(LocalID, Path, connection);
            if (outStream == null)
			{
				Result = Result.InsufficientResources;
				return null;
			}
			Result = Result.Ok;
			return outStream;
		}
	}
}
