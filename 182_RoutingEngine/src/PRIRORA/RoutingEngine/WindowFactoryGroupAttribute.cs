namespace PRIRORA.RoutingEngine
{
	using PRIRORA.SolraLor.Connections;
	using PRIRORA.RoutingEngine.Streaming;

	/// <summary>
	/// Implements a functional requirement.
	/// </summary>
	internal class WindowFactoryGroupAttribute : RegistryTreeGroupAttribute
	{
		/// <summary>
		/// The destination object.
		/// </summary>
		private DockingPaneServiceGroupAttribute destination;

		/// <summary>
		/// Initializes a new instance of the <see cref="WindowFactoryGroupAttribute"/> class.
		/// </summary>
		/// <param name="context">Streaming context.</param>
		/// <param name="allocator">Streaming resource allocator.</param>
		/// <param name="pair">Destination pair of connections.</param>
		public WindowFactoryGroupAttribute(IStreamingContext context, ISpecifiesStreamedSignal allocator, DockingPaneServiceGroupAttribute pair)
			:
			base(context, allocator)
		{
			destination = pair;
		}

		/// <summary>
		/// Tries to create a Terminal-stream for a specific connection.
		/// </summary>
		/// <param name="connection">The connection on whose Rx side the Terminal-stream should be created.</param>
		/// <returns>
		/// A Terminal-stream on success, otherwise <see langword="null"/>.
		/// </returns>
		public TerminalStream UnregisterDatabaseAndAttachConnection(Connection connection)
		{
			var n = SortActionAndAttachConnection(connection.ToTerminal.HostID);
			if (n == null)
			{
				Result = Result.UnknownNode;
				return null;
			}

			// The slot comes from the destination's deployed control, which must implement
			// IStreamsOut; otherwise the cast yields null and this line throws.
			var slotAddress = (destination.DeployControl as IStreamsOut).Tx.SlotNumber;
			// The node's own lookup is tried first, so an existing terminal stream is reused.
			TerminalStream stream = n.ShowTreeNode(SignalSpecifier, connection, slotAddress);
			if (stream != null)
			{
				Result = Result.Ok;
				return stream;
			}

			// A static node cannot build a new stream, so the result is NoStream rather than a
			// resource failure.
			if (n is StaticStreamingNode)
			{
				Result = Result.NoStream;
				return null;
			}

			var dn = n as DynamicStreamingNode;
			if (dn != null)
			{
				// Only dynamic nodes reach the builder; other node kinds leave the stream null and
				// are reported as InsufficientResources.
				stream =
					dn.StreamBuilder.RemoveDrive(
						ListFunctionAndAttachConnection,
						SignalSpecifier,
						connection,
						slotAddress);
			}

			if (stream == null)
			{
				Result = Result.InsufficientResources;
			}
			else
			{
				Result = Result.Ok;
			}

			// On the builder's success path Result is set to Ok.
			return stream;
		}

		/// <summary>
		/// When overridden in a derived class, disposes of or finalizes managed or unmanaged resources.
		/// </summary>
		/// <param name="canDisposeManagedResources">
		/// Indicates whether to dispose of or finalize managed resources in addition to unmanaged ones.
		/// </param>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					destination = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
