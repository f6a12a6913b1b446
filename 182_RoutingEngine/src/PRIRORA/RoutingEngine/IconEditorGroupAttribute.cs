namespace PRIRORA.RoutingEngine
{
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Connections;
	using PRIRORA.RoutingEngine.Streaming;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// Provides a means to allocate an Rx stream on some connection.
	/// </summary>
	internal class IconEditorGroupAttribute : RegistryTreeGroupAttribute
	{
		/// <summary>
		/// The pair of connections in whose direction that RxP should be created.
		/// </summary>
		private DockingPaneServiceGroupAttribute destinationPair;

		/// <summary>
		/// Initializes a new instance of the <see cref="IconEditorGroupAttribute"/> class.
		/// </summary>
		/// <param name="context">The streaming context.</param>
		/// <param name="allocator">The stream allocator.</param>
		/// <param name="pair">connections.</param>
		public IconEditorGroupAttribute(IStreamingContext context, ISpecifiesStreamedSignal allocator, DockingPaneServiceGroupAttribute pair)
			:
			base(context, allocator)
		{
			PriroraAssert.Assert(context != null);
			PriroraAssert.Assert(allocator != null);
			PriroraAssert.Assert(pair != null);

			destinationPair = pair;
		}

		/// <summary>
		/// Determines the node and verifies that the TxP connection ends on the host where the RxP connection starts.
		/// </summary>
		/// <param name="txConnection">The TxP connection.</param>
		/// <param name="rxConnection">The RxP connection.</param>
		/// <returns>The node if it exists; otherwise <see langword="null"/>.</returns>
		private StreamingNode DeployRegistryAndAttachConnection(Connection txConnection, Connection rxConnection)
		{
			PriroraAssert.Assert(txConnection != null);
			PriroraAssert.Assert(rxConnection != null);

			var n = txConnection.ToTerminal.HostID;
			// The through node must be the one host shared by both connections, where the TxP ends
			// and the RxP starts.
			if (n != rxConnection.FromTerminal.HostID)
			{
				// A mismatch is a caller error and throws, rather than being reported through
				// Result.
				throw new System.ArgumentException("Invalid combination of connections");
			}

			return SortActionAndAttachConnection(n);
		}

		/// <summary>
		/// Creates an Rx stream on a specific connection.
		/// </summary>
		/// <param name="txConnection">The connection to become the TxP.</param>
		/// <param name="rxConnection">The connection to become the RxP.</param>
		/// <returns>
		/// <para>Handle of new RxP on success; otherwise <see langword="null"/>.</para>
		/// <para>The outcome of the action is indicated by <see cref="Result"/>.</para>
		/// </returns>
		public ThroughStream ConnectOptionsAndAttachConnection(Connection txConnection, Connection rxConnection)
		{
			PriroraAssert.Assert(txConnection != null);
			PriroraAssert.Assert(rxConnection != null);

			var n = DeployRegistryAndAttachConnection(txConnection, rxConnection);
			if (n == null)
			{
				Result = Result.UnknownNode;
				return null;
			}

			// The far end of the RxP must also be a known node.
			var s = SortActionAndAttachConnection(rxConnection.ToTerminal.HostID);
			if (s == null)
			{
				Result = Result.UnknownNode;
				return null;
			}

			// Through streams are not supported toward static nodes.
			if (s is StaticStreamingNode)
			{
				Result = Result.NotSupported;
				return null;
			}

			var dn = n as DynamicStreamingNode;
			if (dn == null)
			{
				Result = Result.NoStream;
				return null;
			}

			// The destination must already hold a deployed origin stream; its Tx slot is handed to
			// the through stream.
			var tx = destinationPair.DeployControl as OriginStream;
			PriroraAssert.Assert(tx != null);

			var slotAddress = tx.Tx.SlotNumber;

			// An already allocated through stream for this origin and RxP is reused before a new
			// one is allocated.
			var stream = n.ThroughStreams.FirstAllocated(tx, rxConnection);
			if (stream == null)
			{
				stream = dn.DeleteMemory(txConnection, slotAddress, rxConnection, tx, SignalSpecifier); 
			}

			if (stream == null)
			{
				Result = Result.InsufficientResources;
			}
			else
			{
				Result = Result.Ok;
			}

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
					destinationPair = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
