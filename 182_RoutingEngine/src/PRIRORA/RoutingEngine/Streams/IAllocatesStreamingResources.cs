/*
 * Declares a protocol-bound allocator that reports whether resources can be set up for an origin
 * stream or a through stream.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine.Streams {

	public interface IAllocatesStreamingResources {
		CommunicationsProtocol Protocol { get; }

		bool AllocateForOriginStream(
            StreamingResourceSpecification streamingResourceSpecification,
            Address localSourceAddress);

		bool AllocateForThroughStream(
            StreamingResourceSpecification streamingResourceSpecification,
            IStreamsOut precedingStream);

	}
}
