/*
 * Turns a path into a chain of streams and brings that chain into use. A subclass picked by
 * CreateStreamConfigurer fills the Streams list through AddStreams. ConfigureStreaming then raises
 * each stream's usage on its node, in list order, so that each stream is fed by the one before it.
 * It then hands the list to the path and checks the links of a three-stream chain. A failure at
 * any step undoes the usage already taken and empties the list, so the configurer does not keep a
 * partial chain.
 */
namespace PRIRORA.RoutingEngine.Streaming
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using SolraLor;
    using Severity;
    using UtilsLib;

    public abstract class StreamConfigurer
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("StreamConfigurer", SourceLevels.Information);

        private readonly Path path;

        private readonly List<Stream> streams = new List<Stream>();

        /// <summary>
        /// The path must be non-null and must have no streams yet, because this configurer builds
        /// its whole stream set from nothing.
        /// </summary>
        protected StreamConfigurer(Path path)
        {
            PriroraAssert.Assert(path != null, "Path must not be null");
            PriroraAssert.Assert(!path.Streams.Any(), "Path must not have any existing streams");

            this.path = path;
        }

        protected Path Path
        {
            get { return this.path; }
        }

        protected List<Stream> Streams
        {
            get { return this.streams; }
        }

        /// <summary>
        /// Internal paths get the configurer from the parent namespace and all other paths get the
        /// external one, so callers never name a subclass.
        /// </summary>
        public static StreamConfigurer CreateStreamConfigurer(Path path)
        {
            if (path.IsInternal)
            {
                return new global::PRIRORA.RoutingEngine.InternalStreamConfigurer(path);
            }

            return new ExternalStreamConfigurer(path);
        }

        public Result ConfigureStreaming()
        {
            // The steps run strictly in order: streams are added, then their usage is raised, and
            // the path is allocated only after both succeed.
            var result = this.AddStreams();

            if (result.IsOk())
            {
                result = this.IncrementUsageOfStreams();

                if (result.IsOk())
                {
                    this.Path.AllocatePath(this.Streams);

                    // This check only writes trace errors; it never changes the result that is
                    // returned.
                    this.CheckStreamChain();

                    Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ConfigureStreaming: successfully configured and stored streams.", this);
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ConfigureStreaming: failed incrementing usage of streams.", this);
                }
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ConfigureStreaming: failed configuring streams.", this);
            }

            // Any failure, whether from adding streams or from raising usage, empties the list so
            // the path is never given a partial chain.
            if (!result.IsOk())
            {
                // Clean up as best as possible.
                this.Streams.Clear();
            }

            return result;
        }

        /// <summary>
        /// Fills Streams in feeding order: each stream after the first is fed by the one before it
        /// when usage is raised.
        /// </summary>
        protected abstract Result AddStreams();

        /// <summary>
        /// Applies only to a chain of exactly three streams whose first stream is an OriginStream
        /// and whose second is an IStreamsIn. When the origin has a StreamToFeed, the link must
        /// match in both directions: the origin feeds the second stream, and the second stream's
        /// FeedingStream is the origin.
        /// </summary>
        private void CheckStreamChain()
        {
            var streamArray = this.Streams.ToArray();

            if (streamArray.Length == 3)
            {
                var originStream = streamArray[0] as OriginStream;
                var throughStream = streamArray[1] as IStreamsIn;

                if ((originStream != null) && (throughStream != null))
                {
                    if (originStream.StreamToFeed != null)
                    {
                        if (originStream.StreamToFeed != throughStream)
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, "originStream.StreamToFeed ({0}) != throughStream ({1})", originStream.StreamToFeed, throughStream);
                        }

                        if (originStream != throughStream.FeedingStream)
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, "originStream ({0}) != throughStream.FeedingStream ({1})", originStream, throughStream.FeedingStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks Streams in order and passes the previous stream as the feeder of the current one.
        /// If a node lookup or an increment fails, only the streams already done are decremented.
        /// For example, with streams A, B and C where B fails, only A is rolled back, and C is
        /// never touched.
        /// </summary>
        private Result IncrementUsageOfStreams()
        {
            var result = Result.Ok;
            var successfulStreams = new Dictionary<Stream, StreamingNode>();
            Stream lastFeedingStream = null;

            foreach (var stream in this.Streams)
            {
                // A stream whose node is not registered ends the walk with UnknownNode, and the
                // rollback below then runs.
                var node = Router.Instance.RouteStreamer.Nodes.Get(stream.NodeID);

                if (node == null)
                {
                    result = Result.UnknownNode;

                    break;
                }

                result = node.IncrementStreamUsage(stream, lastFeedingStream);

                if (!result.IsOk())
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "IncrementUsageOfStreams: failed at \"{0}\": {1}", this.GetBriefString(stream), result);

                    break;
                }

                // The node is recorded with its stream so the rollback can decrement on the same
                // node that was incremented.
                successfulStreams.Add(stream, node);
                lastFeedingStream = stream;
            }

            if (!result.IsOk())
            {
                // Failed to increment usage of all streams. Clean up as best as possible.
                foreach (var kvp in successfulStreams)
                {
                    kvp.Value.DecrementStreamUsage(kvp.Key);
                }
            }

            return result;
        }

        private string GetBriefString(INetDecoratable netDecoratable)
        {
            PriroraAssert.Assert(netDecoratable != null, "netDecoratable is null");

            return netDecoratable.ToDecoratedString(DecoratedStringFlags.Short);
        }
    }
}
