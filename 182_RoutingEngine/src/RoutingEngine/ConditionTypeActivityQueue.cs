using System;
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Shared part, so the protocol registry and allocator registry are common to all importers.
    /// </summary>
    [Export]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class ConditionTypeActivityQueue
    {
        #region Fields

        // provides global registry of protocols
        readonly CommunicationsProtocolRegistry protocols;

        // provides allocators of streaming resources
        readonly StreamingResourceAllocatorRegistry allocators;

        #endregion

        #region Construction

        [ImportingConstructor]
        private ConditionTypeActivityQueue (
            [Import] StreamingResourceAllocatorRegistry allocators)
        {
            // initialise the global protocols registry
            protocols = Singleton<CommunicationsProtocolRegistry>.Instance;

            this.allocators = allocators;
        }

        #endregion

        #region Services
        // obtains the protocol for the specified txConnection
        public CommunicationsProtocol BuildAssistant (Connection connection)
        {
            PriroraAssert.Assert(connection != null);

            // Protocols are looked up by the classification title of the connection.
            CommunicationsProtocol protocol = protocols.GetProtocol (connection.
                Classification.Title);
            if (protocol == null)
                throw new ArgumentException (
                    "Connection is of a classification for which there is no known protocol.",
                    "connection");
            return protocol;
        }
        #endregion

        #region Allocation

        // allocates for the specified origin stream and destination with the specified streaming
        // control
        public bool FreeCondition (StreamingResourceSpecification specification, Address
            destination)
        {
            PriroraAssert.Assert(specification != null);

            // obtain the protocol for the txConnection
            CommunicationsProtocol protocol = BuildAssistant (specification.TxConnection);
            // find the allocator of streaming resources for the protocol
            IAllocatesStreamingResources allocator = allocators.GetResourceAllocator (protocol);
            // A protocol with no registered allocator means no allocation, reported as false and
            // not as an exception.
            return allocator != null && allocator.AllocateForOriginStream (specification, destination);
        }

        // allocates for the specified through stream and ongoing status destination with the
        // specified streaming control (for the duration of the connection using a control
        // stream)
        public bool ConnectEmulator (StreamingResourceSpecification specification, IStreamsOut
            feedingStream, Connection connection)
        {
            PriroraAssert.Assert(specification != null);
            PriroraAssert.Assert(feedingStream != null);

            // obtain the protocol for the txConnection
            CommunicationsProtocol protocol = BuildAssistant (specification.TxConnection);
            // find the allocator of streaming resources for the protocol
            IAllocatesStreamingResources allocator = allocators.GetResourceAllocator (protocol);
            // Same rule as origin allocation: a missing allocator gives false.
            return allocator != null && allocator.AllocateForThroughStream (specification, feedingStream);
        }

        #endregion
    }
}
