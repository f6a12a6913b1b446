namespace PRIRORA.RoutingEngine
{
	using System.ComponentModel.Composition;

	using PRIRORA.SolraLor;
	using PRIRORA.RoutingEngine.Streaming;
	using PRIRORA.UtilsLib;

	using Connection = PRIRORA.SolraLor.Connections.Connection;

	/// <summary>
	/// Manages allocation and deployment of streaming resources.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class BitmapSerializerGroupAttribute
	{
		/// <summary>
		/// The list of loaded connection protocols.
		/// </summary>
		private readonly CommunicationsProtocolRegistry protocols;

		/// <summary>
		/// The list of loaded allocators.
		/// </summary>
		private readonly StreamingResourceAllocatorRegistry listOfAllocators;

		/// <summary>
		/// Initializes a new instance of the <see cref="BitmapSerializerGroupAttribute"/> class.
		/// </summary>
		/// <param name="allocators">
		/// The list of loaded allocators.
		/// </param>
		[ImportingConstructor]
		private BitmapSerializerGroupAttribute(
			[Import] StreamingResourceAllocatorRegistry allocators)
		{
			// Protocols come from the process-wide singleton, while allocators are supplied by
			// MEF.
			this.protocols = Singleton<CommunicationsProtocolRegistry>.Instance;
			listOfAllocators = allocators;
		}

		/// <summary>
		/// Gets the protocol associated with a connection.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <returns>
		/// The protocol if supported by this dispatcher; otherwise <see langword="null"/>.
		/// </returns>
		public CommunicationsProtocol AttachConnection(Connection connection)
		{
			PriroraAssert.Assert(connection != null);

			// Protocols are looked up by the classification title of the connection.
			var p = protocols.GetProtocol(connection.Classification.Title);
			if (p == null)
			{
				// An unknown classification throws instead of returning null, despite the
				// documented return value.
				throw new System.ArgumentException(
					"Connection is of a classification for which there is no known protocol.",
					"connection");
			}

			return p;
		}

		/// <summary>
		/// Attempts to allocate an outlet stream for a given connection.
		/// </summary>
		/// <param name="request">
		/// A request token. Must be obtained from one of the open methods.
		/// </param>
		/// <param name="host">
		/// The host to allocate for.
		/// </param>
		/// <returns>
		/// <see langword="true"/> on success; otherwise <see langword="false"/>.
		/// </returns>
		public bool DeployControl(StreamingResourceSpecification request, Address host)
		{
			PriroraAssert.Assert(request != null);

			var protocol = AttachConnection(request.TxConnection);
			// A protocol without a registered allocator makes the allocation fail with false
			// rather than throw.
			var allocator = listOfAllocators.GetResourceAllocator(protocol);

			return allocator != null && allocator.AllocateForOriginStream(request, host);
		}

		/// <summary>
		/// Attempts to allocate a through stream for a given connection.
		/// </summary>
		/// <param name="request">
		/// A request token. Must be obtained from one of the open methods.
		/// </param>
		/// <param name="stream">
		/// The stream to allocate for.
		/// </param>
		/// <param name="connection">
		/// The connection.
		/// </param>
		/// <returns>
		/// <see langword="true"/> on success; otherwise <see langword="false"/>.
		/// </returns>
		public bool PublishGroup(StreamingResourceSpecification request, IStreamsOut stream, Connection connection)
		{
			PriroraAssert.Assert(request != null);
			PriroraAssert.Assert(stream != null);

			// The protocol is taken from the request's Tx connection; the connection argument is
			// not used in choosing the allocator.
			var protocol = AttachConnection(request.TxConnection);
			var allocator = listOfAllocators.GetResourceAllocator(protocol);

			return allocator != null && allocator.AllocateForThroughStream(request, stream);
		}
	}
}
