namespace PRIRORA.RoutingEngine
{
	using System.ComponentModel.Composition;
	using SolraLor;
	using SolraLor.Connections;
	using Streaming;
	using UtilsLib;

	/// <summary>
	///     A BuilderInfoDirectoryManager maintains the availability of plane drawing for a collection of network connections.
	/// </summary>
	/// <remarks>
	///     Instance is obtained via MEF injection.
	/// </remarks>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class BuilderInfoDirectoryManager
	{
		/// <summary>
		///     The underlying communication protocol registry.
		/// </summary>
		private readonly CommunicationsProtocolRegistry registry;

        /// <summary>
        ///     The underlying streaming resource allocator registry.
        /// </summary>
        private readonly StreamingResourceAllocatorRegistry streamingResourceAllocatorRegistry;

        [ImportingConstructor]
		private BuilderInfoDirectoryManager([Import] StreamingResourceAllocatorRegistry streamingResourceAllocatorRegistry)
		{
			// The protocol registry comes from the singleton; only the allocator registry is
			// injected.
			registry = Singleton<CommunicationsProtocolRegistry>.Instance;

			this.streamingResourceAllocatorRegistry = streamingResourceAllocatorRegistry;
		}

		/// <summary>
		///     Gets the communication protocol of the (network) connection associated with the specified <paramref name="rxConnection"/>.
		/// </summary>
		/// <param name="rxConnection">
		///     The connection.
		/// </param>
		/// <returns>
		///     The associated communication protocol.
		/// </returns>
		public CommunicationsProtocol ConnectToolbox(Connection rxConnection)
		{
			PriroraAssert.Assert(rxConnection != null);

			// The protocol is resolved by the title of the connection's classification.
			CommunicationsProtocol communicationsProtocol = registry.GetProtocol(rxConnection.Classification.Title);

			if (communicationsProtocol == null)
			{
				// An unknown classification throws instead of returning null, so callers never
				// handle a null protocol.
				throw new System.ArgumentException("Connection is of a classification for which there is no known protocol.", "connection");
			}

			return communicationsProtocol;
		}

		/// <summary>
		///     Whether the capacity specified by <paramref name="specification"/> can be consumed by an origin stream for attachment  <paramref name="attachment"/>.
		/// </summary>
		/// <param name="specification">
		///     The streaming resource specification.
		/// </param>
		/// <param name="attachment">
		///     The origin stream.
		/// </param>
		/// <returns>
		///     <b>true</b> on success; otherwise, <b>false</b>.
		/// </returns>
		public bool SortStore(StreamingResourceSpecification specification, Address attachment)
		{
			PriroraAssert.Assert(specification != null);

			// Protocol lookup uses TxConnection and may throw for an unknown classification.
			CommunicationsProtocol communicationsProtocol = ConnectToolbox(specification.TxConnection);

			IAllocatesStreamingResources resourceAllocator = streamingResourceAllocatorRegistry.GetResourceAllocator(communicationsProtocol);

			// A protocol with no registered allocator counts as no capacity, not as an error.
			return resourceAllocator != null && resourceAllocator.AllocateForOriginStream(specification, attachment);
		}

		/// <summary>
		///     Whether the capacity specified by <paramref name="specification"/> can be supported by <paramref name="existingStream"/>.
		/// </summary>
		/// <param name="specification">
		///     The streaming resource specification.
		/// </param>
		/// <param name="existingStream">
		///     The existing data stream.
		/// </param>
		/// <param name="connection">
		///     The connection.
		/// </param>
		/// <returns>
		///     <b>true</b> on success; otherwise, <b>false</b>.
		/// </returns>
		public bool DisconnectEditor(StreamingResourceSpecification specification, IStreamsOut existingStream, Connection connection)
		{
			PriroraAssert.Assert(specification != null);
			PriroraAssert.Assert(existingStream != null);
			
			CommunicationsProtocol communicationsProtocol = ConnectToolbox(specification.TxConnection);

			IAllocatesStreamingResources resourceAllocator = streamingResourceAllocatorRegistry.GetResourceAllocator(communicationsProtocol);

			// The connection parameter is not read; the protocol comes from
			// specification.TxConnection.
			return resourceAllocator != null && resourceAllocator.AllocateForThroughStream(specification, existingStream);
		}
	}
}
