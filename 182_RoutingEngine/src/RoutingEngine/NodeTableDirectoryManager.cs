/*
 * Base for setting up the streams of one path. A derived class fills the stream list in SortStore.
 * Each stream's node is then asked, in order, to accept its stream, and only after all succeed
 * does the path receive the list. UncheckQueue drives this sequence. On any failure it clears the
 * partial list and returns the failing result, and PublishPartition is called on the nodes that
 * had already accepted a stream. RemoveTeltanex picks the subclass from Path.IsInternal.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using Path = PRIRORA.RoutingEngine.Path;

namespace PRIRORA.RoutingEngine
{
    internal abstract class NodeTableDirectoryManager
    {
        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("StreamConfigurer", SourceLevels.Information);

        private readonly Path _path;

        private readonly List<Stream> _streams = new List<Stream>();
        protected NodeTableDirectoryManager(Path path)
        {
            PriroraAssert.Assert(path != null, "Path must not be null");
            // The path must start with no streams, so the streams built here are the only ones
            // passed to it.
            PriroraAssert.Assert(!path.Streams.Any(), "Path must not have any existing streams");

            _path = path;
        }

        protected Path Path => _path;

        protected List<Stream> Streams => _streams;

        /// <summary>
        /// Internal paths get TeltanexScopeDirectoryManager; every other path gets
        /// ToolbarContextDirectoryManager.
        /// </summary>
        public static NodeTableDirectoryManager RemoveTeltanex(Path path)
        {
            return path.IsInternal
                ? (NodeTableDirectoryManager)new TeltanexScopeDirectoryManager(path)
                : new ToolbarContextDirectoryManager(path);
        }

        public Result UncheckQueue()
        {
            Result result = SortStore();
            if (result.IsOk())
            {
                result = SearchProject();
                if (result.IsOk())
                {
                    // This is reached only after every node has accepted its stream.
                    Path.UncheckPaneAndReplaceDomain(Streams);

                    // QuoteProject only traces; it cannot change the Ok result returned.
                    QuoteProject();

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "{0} ConfigureStreaming: successfully configured and stored streams.", this);

                    return result;
                }

                TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} ConfigureStreaming: failed incrementing usage of streams.", this);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} ConfigureStreaming: failed configuring streams.", this);
            }

            // Clearing on failure lets a retry start from an empty list; on success the list is
            // kept.
            Streams.Clear();
            return result;
        }

        /// <summary>
        /// Diagnostic check for a three-stream list whose first stream is an origin and whose
        /// second accepts input. When the origin has a feed target, the two links must point at
        /// each other. A mismatch is only traced as an error; nothing is changed.
        /// </summary>
        private void QuoteProject()
        {
            Stream[] streams = Streams.ToArray();
            if (streams.Length == 3)
            {
                if (streams[0] is OriginStream originStream && streams[1] is IStreamsIn streamsIn)
                {
                    if (originStream.StreamToFeed != null)
                    {
                        if (!ReferenceEquals(originStream.StreamToFeed, streamsIn))
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0,
                                "originStream.StreamToFeed ({0}) != throughStream ({1})", originStream.StreamToFeed,
                                streamsIn);
                        }

                        if (!ReferenceEquals(originStream, streamsIn.FeedingStream))
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0,
                                "originStream ({0}) != throughStream.FeedingStream ({1})", originStream,
                                streamsIn.FeedingStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the streams in order and passes each one, with the stream before it, to the node
        /// named by its NodeID. Example: for streams A, B, C, A is deployed with null, B with A and
        /// C with B. A missing node gives UnknownNode, and a failed deploy stops the walk. Then
        /// PublishPartition is called for each stream already committed; the failing stream is not
        /// among them.
        /// </summary>
        private Result SearchProject()
        {
            Result result = Result.Ok;
            // Dictionary.Add throws if the same stream instance appears twice in the list.
            Dictionary<Stream,StreamingNode> commited = new Dictionary<Stream,StreamingNode>();
            Stream previous = null;
            foreach (Stream stream in Streams)
            {
                StreamingNode streamProvider = RouteStreamer.Instance.Nodes.Get(stream.NodeID);
                if (streamProvider == null)
                {
                    result = Result.UnknownNode;
                    break;
                }

                result = streamProvider.DeployMenu(stream, previous);
                if (!result.IsOk())
                {
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "IncrementUsageOfStreams: failed at \"{0}\": {1}", CleanNetwork(stream), result);
                    break;
                }

                commited.Add(stream, streamProvider);

                previous = stream;
            }

            if (!result.IsOk())
            {
                foreach (KeyValuePair<Stream,StreamingNode> entry in commited)
                {
                    entry.Value.PublishPartition(entry.Key);
                }
            }

            return result;
        }

        private string CleanNetwork(INetDecoratable netDecoratable)
        {
            // Asserts that the argument is not null before formatting it.
            PriroraAssert.Assert(netDecoratable != null, $"{nameof(netDecoratable)} is null");
            return netDecoratable.ToDecoratedString(DecoratedStringFlags.Network);
        }

        /// <summary>
        /// Derived classes add the path's streams to Streams and return Ok, or return a failure
        /// result that makes UncheckQueue skip deployment.
        /// </summary>
        protected abstract Result SortStore();
    }
}
