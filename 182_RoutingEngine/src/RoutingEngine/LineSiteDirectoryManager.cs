namespace PRIRORA.RoutingEngine
{
	using System.ComponentModel.Composition;
	using SolraLor;
	using SolraLor.Connections;
	using Streaming;
	using UtilsLib;

	/// <summary>
	///     A LineSiteDirectoryManager is tied to a node.
	/// </summary>
	internal sealed class LineSiteDirectoryManager
	{
		/// <summary>
		///     The parent node.
		/// </summary>
		private readonly StreamingNode node;

		/// <summary>
		///     The store and validate definition store.
		/// </summary>
		private readonly ConditionProviderDirectoryManager sendIntervalDirectoryManager;

		/// <summary>
		///     The <see cref="BuilderInfoDirectoryManager"/>, injected via Managed Extensibility Framework.
		/// </summary>
		private readonly BuilderInfoDirectoryManager globalStreamingResourceAllocator;

		/// <summary>
		/// Private, so instances come only from NetworkContextDirectoryManager.ReplaceDomain. The
		/// node is not checked here; ReplaceDomain checks it.
		/// </summary>
		private LineSiteDirectoryManager(StreamingNode node, ConditionProviderDirectoryManager sendIntervalDirectoryManager, BuilderInfoDirectoryManager globalStreamingResourceAllocator)
		{
			PriroraAssert.Assert(sendIntervalDirectoryManager != null, "storeStream is null");
			PriroraAssert.Assert(globalStreamingResourceAllocator != null, "globalStreamingResourceAllocator is null");

			this.node = node;
			this.sendIntervalDirectoryManager = sendIntervalDirectoryManager;
			this.globalStreamingResourceAllocator = globalStreamingResourceAllocator;
		}

		/// <summary>
		///     Attempts to allocate a feeding stream for <paramref name="destinationNode"/>, and to store it on success.
		/// </summary>
		/// <param name="destinationNode">
		///     The destination node.
		/// </param>
		/// <param name="path">
		///     The path.
		/// </param>
		/// <param name="stream">
		///     The resulting stream.
		/// </param>
		/// <returns>
		///     The result.
		/// </returns>
		public Result SortStore(HostID destinationNode, Path path, out InternalStream stream)
		{
			PriroraAssert.Assert(path != null, "path is null");

			// An internal stream needs no protocol or capacity check; accepting it is left
			// entirely to the store delegate.
			stream = new InternalStream(destinationNode, node.LocalID, path.Signal, path.Source, path.Destination);

			// The delegate decides whether the stream is kept; on failure the out stream is still
			// set but was not stored.
			return sendIntervalDirectoryManager(stream);
		}

		/// <summary>
		///     Attempts to add a data stream for <paramref name="destinationNode"/>, store it on success.
		///     
		///     As conditions change, there will be occasions in which the bandwidth getting provided by another stream
		///     may no longer be sufficient to service this data stream.
		///     When there are other streams which also belong to this data component, then it may be possible
		///     to obtain the bandwidth that is missing from such other data streams.
		/// </summary>
		/// <param name="destinationNode">
		///     The destination node.
		/// </param>
		/// <param name="path">
		///     The path.
		/// </param>
		/// <param name="txConnection">
		///     The transmit connection.
		/// </param>
		/// <param name="slot">
		///     The slot.
		/// </param>
		/// <param name="streamToFeed">
		///     The stream to be fed by the resulting stream.
		/// </param>
		/// <param name="stream">
		///     The resulting stream.
		/// </param>
		/// <returns>
		///     The operation result.
		/// </returns>
		public Result DisconnectEditor(HostID destinationNode, Path path, Connection txConnection, short slot, IStreamsIn streamToFeed, out OriginStream stream)
		{
			PriroraAssert.Assert(path != null, "path is null");
			PriroraAssert.Assert(txConnection != null, "txConnection is null");

			// Extract stream protocol from txConnection
			CommunicationsProtocol protocol = globalStreamingResourceAllocator.ConnectToolbox(txConnection);

			// The source terminal is the tx connection's start with the given slot; a protocol
			// lookup failure throws before the stream is made.
			TerminalSpecifier specifier = new TerminalSpecifier(txConnection.FromTerminal, slot, protocol, path.Source);

			// BatchBuildServer passes null for streamToFeed when it creates a new stream with
			// nothing to feed.
			stream = new OriginStream(destinationNode, path.Signal, specifier, path.Destination) {StreamToFeed = streamToFeed};

			return sendIntervalDirectoryManager(stream);
		}

		/// <summary>
		///     Adds a feeding stream for <paramref name="destinationNode"/> to <see cref="node"/>, provided <paramref name="txConnection"/> has sufficient bandwidth.
		/// </summary>
		/// <param name="destinationNode">
		///     The destination node.
		/// </param>
		/// <param name="path">
		///     The path.
		/// </param>
		/// <param name="txConnection">
		///     The transmit connection.
		/// </param>
		/// <param name="stream">
		///     The resulting stream.
		/// </param>
		/// <returns>
		///     The result.
		/// </returns>
		public Result BatchBuildServer(HostID destinationNode, Path path, Connection txConnection, out OriginStream stream)
		{
			PriroraAssert.Assert(path != null, "path is null");
			PriroraAssert.Assert(txConnection != null, "txConnection is null");

			// The specification chooses the slot; it is read only after the capacity check passes.
			var specification = new StreamingResourceSpecification(node, path.Signal, txConnection);

			// Capacity is checked against path.Source before building, so a stream is never
			// created or stored without an allocation.
			if (globalStreamingResourceAllocator.SortStore(specification, path.Source))
			{
				return DisconnectEditor(destinationNode, path, txConnection, specification.Slot, null, out stream);
			}
			else
			{
				stream = null;
				return Result.InsufficientSourceResources;
			}
		}

		/// <summary>
		///     Attempts to add a data stream for <paramref name="destinationNode"/>, store it on success.
		///     
		///     As conditions change, there will be occasions in which the bandwidth getting provided by another stream
		///     may no longer be sufficient to service this data stream.
		///     When there are other streams which also belong to this data component, then it may be possible
		///     to obtain the bandwidth that is missing from such other data streams.
		/// </summary>
		/// <param name="destinationNode">
		///     The destination node.
		/// </param>
		/// <param name="path">
		///     The path.
		/// </param>
		/// <param name="rxConnection">
		///     The receive connection.
		/// </param>
		/// <param name="slot">
		///     The slot.
		/// </param>
		/// <param name="stream">
		///     The resulting stream.
		/// </param>
		/// <returns>
		///     The result.
		/// </returns>
		public Result SaveReference(HostID destinationNode, Path path, Connection rxConnection, short slot, out TerminalStream stream)
		{
			PriroraAssert.Assert(path != null, "path is null");
			PriroraAssert.Assert(rxConnection != null, "rxConnection is null");

			CommunicationsProtocol protocol = globalStreamingResourceAllocator.ConnectToolbox(rxConnection);

			// The destination terminal is the rx connection's end, with the slot the caller chose;
			// no capacity check is made here.
			TerminalSpecifier specifier = new TerminalSpecifier(rxConnection.ToTerminal, slot, protocol, path.Destination);

			stream = new TerminalStream(destinationNode, path.Signal, specifier, path.Source);

			return sendIntervalDirectoryManager(stream);
		}

		/// <summary>
		///     Creates <see cref="LineSiteDirectoryManager"/> instances.
		/// </summary>
		/// <remarks>
		///     Instance is obtained via MEF injection.
		/// </remarks>
		[Export, PartCreationPolicy(CreationPolicy.Shared)]
		public class NetworkContextDirectoryManager
		{
			/// <summary>
			///     The <see cref="BuilderInfoDirectoryManager"/>, injected via Managed Extensibility Framework.
			/// </summary>
			private readonly BuilderInfoDirectoryManager globalStreamingResourceAllocator;

			/// <summary>
			/// A shared MEF part, so one factory and one allocator serve all nodes.
			/// </summary>
			[ImportingConstructor]
			private NetworkContextDirectoryManager([Import] BuilderInfoDirectoryManager globalStreamingResourceAllocator)
			{
				this.globalStreamingResourceAllocator = globalStreamingResourceAllocator;
			}

			/// <summary>
			///     Returns an <see cref="LineSiteDirectoryManager"/> instance for <paramref name="targetNode"/> and with store and validate definition <paramref name="addMethod"/>.
			/// </summary>
			/// <param name="targetNode">
			///     The parent node.
			/// </param>
			/// <param name="addMethod">
			///     The store and validate definition.
			/// </param>
			/// <returns>
			///     A <see cref="LineSiteDirectoryManager"/> instance.
			/// </returns>
			public LineSiteDirectoryManager ReplaceDomain(StreamingNode targetNode, ConditionProviderDirectoryManager addMethod)
			{
				PriroraAssert.Assert(targetNode != null, "targetNode is null");

				// A null addMethod is not checked here but is caught by the constructor's
				// assertion.
				return new LineSiteDirectoryManager(targetNode, addMethod, globalStreamingResourceAllocator);
			}
		}

		/// <summary>
		///     The signature of the store and validate definition.
		/// </summary>
		/// <param name="stream">
		///     The stream.
		/// </param>
		/// <returns>
		///     The result.
		/// </returns>
		public delegate Result ConditionProviderDirectoryManager(Stream stream);
	}
}
