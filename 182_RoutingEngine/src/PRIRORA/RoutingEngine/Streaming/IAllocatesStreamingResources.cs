namespace PRIRORA.RoutingEngine.Streaming
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;

    /// <summary>
    /// Denotes an implementing type allocates streaming resources.
    /// </summary>
    public interface IAllocatesStreamingResources
    {
        /// <summary>
        /// Gets a <see cref="PRIRORA.SolraLor.CommunicationsProtocol"/> value denoting the protocol with which this implementation is associated.
        /// </summary>
        CommunicationsProtocol Protocol { get; }

        /// <summary>
        /// Simulates whether streaming resources could be allocated for the stream of
        /// data that will originate from the current implementation.
        /// </summary>
        /// <param name="streamingResourceSpecification">Streaming capabilities that are required.</param>
        /// <param name="localSourceAddress">Local destination/device address.</param>
        /// <returns>Returns a value indicating whether streaming resources were allocated to accommodate requirements.</returns>
        bool AllocateForOriginStream(StreamingResourceSpecification streamingResourceSpecification, Address localSourceAddress);

        /// <summary>
        /// Simulates whether streaming resources could be allocated for the stream of
        /// data that will pass through the current implementation.
        /// </summary>
        /// <param name="streamingResourceSpecification">Streaming capabilities that are required.</param>
        /// <param name="precedingStream">Incoming stream (that takes priority/determines compatibility).</param>
        /// <returns>Returns a value indicating whether streaming resources were allocated to accommodate requirements.</returns>
        bool AllocateForThroughStream(StreamingResourceSpecification streamingResourceSpecification, IStreamsOut precedingStream);
    }
}
