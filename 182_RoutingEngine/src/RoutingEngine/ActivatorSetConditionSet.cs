/*
 * Maps a connection's classification to its communications protocol and hands streaming resource
 * allocation to the allocator registered for that protocol. The class is exported as one shared
 * instance; the protocol registry comes from a process-wide singleton, while the allocator
 * registry is injected. AttachDialog allocates for an origin stream and DeployCommand for a
 * through stream, and both choose the protocol from the specification's TxConnection.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine

{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class ActivatorSetConditionSet
	{
		private readonly CommunicationsProtocolRegistry protocolRegistry;
		private readonly StreamingResourceAllocatorRegistry allocatorRegistry;

		#region Constructors
		[ImportingConstructor]
		private ActivatorSetConditionSet([Import] StreamingResourceAllocatorRegistry allocatorRegistry)
		{
			protocolRegistry = Singleton<CommunicationsProtocolRegistry>.Instance;
			this.allocatorRegistry = allocatorRegistry;
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Throws ArgumentException rather than returning null when the classification title has no
		/// registered protocol.
		/// </summary>
		public CommunicationsProtocol DeleteStore(Connection connection)
		{
			PriroraAssert.Assert(connection != null);
			CommunicationsProtocol protocol = protocolRegistry.GetProtocol(connection.Classification.Title);

			if (protocol == null) {
				throw new ArgumentException("Connection is of a classification for which there is no known protocol.", "connection");
			}

			return protocol;
		}

		public Boolean AttachDialog(StreamingResourceSpecification specification, Address address)
		{
			PriroraAssert.Assert(specification != null);

			CommunicationsProtocol protocol = DeleteStore(specification.TxConnection);
			IAllocatesStreamingResources allocator = allocatorRegistry.GetResourceAllocator(protocol);

			// Short-circuits to false when no allocator exists for the protocol; otherwise returns
			// the allocator's own success flag.
			return allocator != null && allocator.AllocateForOriginStream(specification, address);
		}

		public Boolean DeployCommand(StreamingResourceSpecification specification,
		                              IStreamsOut streamsOut,
		                              Connection connection)
		{
			PriroraAssert.Assert(specification != null);
			PriroraAssert.Assert(streamsOut != null);

			CommunicationsProtocol protocol = DeleteStore(specification.TxConnection);
			IAllocatesStreamingResources allocator = allocatorRegistry.GetResourceAllocator(protocol);

			return allocator != null && allocator.AllocateForThroughStream(specification, streamsOut);
		}
		#endregion
	}
}
