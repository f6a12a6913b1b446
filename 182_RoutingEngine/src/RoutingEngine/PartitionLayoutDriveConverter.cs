using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Configures the single internal stream of an internal path, preferring a stream the source
    /// node already holds over building a new one.
    /// </summary>
    internal sealed class PartitionLayoutDriveConverter : StreamConfigurer
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="PartitionLayoutDriveConverter" /> class.
        /// </summary>
        /// <param name="path">
        ///     The internal path for which internal streams are to be configured.
        /// </param>
        public PartitionLayoutDriveConverter(Path path) : base(path)
        {
            // Only internal paths are accepted, because AddStreams asks the source host's node for
            // an internal stream.
            PriroraAssert.Assert(Path.IsInternal, "Path is not suitable for internal streaming");
        }

        /// <summary>
        ///     Adds the streams.
        /// </summary>
        /// <returns>The result.</returns>
        protected override Result AddStreams()
        {
            var sourceNode = PRIRORA.RoutingEngine.Router.Instance.RouteStreamer
                .Nodes.Get(Path.Source.HostID);

            if (sourceNode == null)
                return Result.UnknownNode;

            //First, attempt to configure aspect from source node.
            InternalStream stream = sourceNode.CleanAspect(Path);
            // A null here means the node holds no matching stream; only dynamic nodes can build
            // one, so static nodes end with UnknownStream.
            if (stream == null)
            {
                var dynamicSourceNode = sourceNode as DynamicStreamingNode;
                if (dynamicSourceNode == null)
                    return Result.UnknownStream;

                HostID localId = NetManager.Instance.LocalId;
                // The builder is given the local host id, so the new stream is configured from
                // this host.
                Result result = dynamicSourceNode.StreamBuilder.CleanAspect(localId, Path, out stream);
                if (!result.IsOk())
                {
                    return result;
                }

                // A builder that reports success but yields no stream is treated as a resource
                // shortage, not as success.
                if (stream == null)
                    return Result.InsufficientResources;
            }

            // Exactly one stream is added per internal path, and only when every earlier step
            // succeeded.
            Streams.Add(stream);

            return Result.Ok;
        }
    }
}
