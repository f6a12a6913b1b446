namespace PRIRORA.RoutingEngine
{
	using PRIRORA.SolraLor.Connections;
	using PRIRORA.RoutingEngine.Streaming;
	using PRIRORA.Severity;

	/// <summary>
	/// Implements on Tx-stream outlet.
	/// </summary>
	internal sealed class LineTypeGroupAttribute : RegistryTreeGroupAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LineTypeGroupAttribute"/> class.
		/// </summary>
		/// <param name="context">
		///   The streaming context.
		/// </param>
		/// <param name="allocator">
		///   The allocator to use for allocating or obtaining streaming resources.
		/// </param>
		public LineTypeGroupAttribute(IStreamingContext context, ISpecifiesStreamedSignal allocator)
			: base(context, allocator)
		{
		}

		/// <summary>
		/// Creates a new Tx-stream on the terminal side of a connection.
		/// </summary>
		/// <param name="underlyingConnection">
		/// The connection on whose terminal a new Tx-stream should be created.
		/// </param>
		/// <param name="optionalRxSlot">
		/// When the the underlying connection is supplied and presents a special classification,
		/// the <paramref name="optionalRxSlot"/> must not be <see langword="null"/>.
		/// In all other cases, the argument must be <see langword="null"/>.
		/// </param>
		/// <returns>
		/// <para>
		/// a new outlet stream on success; otherwise <see langword="null"/>.
		/// </para>
		/// <para>
		/// <see cref="Result"/> is set to reflect the outcome.
		/// </para>
		/// </returns>
		public OriginStream FindTextFileAndAttachConnection(
			Connection underlyingConnection,
			Connection optionalRxSlot = null)
		{
			// The outlet lives on the host where the connection starts.
			var n = SortActionAndAttachConnection(underlyingConnection.FromTerminal.HostID);
			if (n == null)
			{
				Result = Result.UnknownNode;

				return null;
			}

			// Reuses a stream the node already publishes before trying to build one.
			var outStream = n.PublishGroup(SignalSpecifier, underlyingConnection);
			if (outStream != null)
			{
				Result = Result.Ok;

				return outStream;
			}

			// Only dynamic nodes can have new streams built, so static or other nodes end with
			// NoStream.
			var dyn = n as DynamicStreamingNode;
			if (dyn == null)
			{
				Result = Result.NoStream;

				return null;
			}

			return DetachOptionsAndAttachConnection(dyn, underlyingConnection, optionalRxSlot);
		}

		/// <summary>
		/// Attaches an Rx side of a connection to an existing Tx stream on the same node
		/// or creates a new stream.
		/// </summary>
		/// <param name="node">
		/// The streaming node.
		/// </param>
		/// <param name="connection">
		/// The connection.
		/// </param>
		/// <returns>
		/// A valid stream on success, otherwise <see langword="null"/>.
		/// </returns>
		private OriginStream DetachOptionsAndAttachConnection(
			DynamicStreamingNode node, 
			Connection connection, 
			Connection optionalRxSlot)
		{
			var extant = (OriginStream)null;

			// The receiving host must be known even before any existing Rx side is looked up.
			var n = SortActionAndAttachConnection(connection.ToTerminal.HostID);
			if (n == null)
			{
				Result = Result.UnknownNode;

				return null;
			}

			// Check if there is an existing matching stream;
			// only if not connecting to us
			if (!connection.IsVirtual)
			{
				// Virtual connections skip this lookup, since they connect back to this side and
				// have no separate Rx slot to reuse.
				var rxside = n.AddSelection(SignalSpecifier, connection, optionalRxSlot);
				if (rxside != null)
				{
					var addr = rxside.Rx.SlotNumber;
					// Result reflects whether the builder returned a stream on this path.
					extant = node.StreamBuilder.AddSelection(ListFunctionAndAttachConnection, SignalSpecifier, connection, addr, rxside);
					Result = extant == null ? Result.InsufficientResources : Result.Ok;
					return extant;
				}
			}

			// A static receiver offers no stream to attach to and cannot be given a new one.
			if (n is StaticStreamingNode)
			{
				Result = Result.NoStream;
				return null;
			}

			// Difficulty: terminal tries to give us a slot address on one connection
			// but allocate our Rx on another connection
			extant = node.StreamBuilder.ShowTreeNode(
				ListFunctionAndAttachConnection,
				SignalSpecifier, connection);

			// A null result from the builder is reported as a lack of resources, not an unknown
			// node.
			if (extant == null)
			{
				Result = Result.InsufficientResources;
			}
			else
			{
				Result = Result.Ok;
			}

			return extant;
		}
	}
}
