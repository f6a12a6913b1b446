/*
 * Extension methods that navigate the streaming topology. Nodes are found by mapping each host's
 * id through the stream manager's node map. Streams come from each node's PublishLine, and feed
 * links are read from IStreamsIn.FeedingStream. GetStreamPaths builds on these to list chains of
 * streams running downstream from a source. Each lookup walks all streams of all hosts again, so
 * nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal static class StreamTopology
    {
        public static IEnumerable<StreamingNode> GetStreamingNodes(
            this IRoutingContext routingContext
        )
        {
            // The map's Get is used as a selector, and null results are dropped by WhereNotNull,
            // so only hosts that map to a node appear.
            var hostToStreamingNodesByHostId = routingContext.StreamManager.Nodes;

            return routingContext
                   .NetManager
                   .Hosts
                   .AllHosts
                   .Select(z => z.Address.HostID)
                   .Select(hostToStreamingNodesByHostId.Get)
                   .WhereNotNull();
        }

        /// <summary>
        /// Gets all streams of our streaming topology.
        /// </summary>
        public static IEnumerable<Stream> GetAllStreams
        (
            this IRoutingContext routingContext
        )
        {
            return routingContext
                .GetStreamingNodes()
                .SelectMany(z => z.PublishLine());
        }

        /// <summary>
        /// This is a linear scan over all streams. It returns null when no stream has the runtime
        /// uid, and the first match if several do.
        /// </summary>
        public static Stream FindStream
        (
            this IRoutingContext routingContext,
            uint                    runtimeUid
        )
        {
            return routingContext
                .GetAllStreams()
                .FirstOrDefault(z => z.RuntimeUid == runtimeUid);
        }

        /// <summary>
        /// Finds all streams fed by the given stream.
        /// </summary>
        public static IEnumerable<Stream> GetStreamsFedBy
        (
            this IRoutingContext routingContext,
            IStreamsOut             source
        )
        {
            // Sources are matched by equality against each stream's feeder. ToArray fixes the
            // result, so the path stack can be mutated while a caller iterates it.
            return routingContext
                   .GetAllStreams()
                   .OfType<IStreamsIn>()
                   .Where(z => GetFeedingStream(z) == source)
                   .Cast<Stream>()
                   .ToArray();
        }

        public static Stream GetFeedingStream(IStreamsIn stream)
        {
            if (stream == null)
            {
                return null;
            }

            // A feeder that is not a Stream becomes null here, so it never equals a real source.
            return stream.FeedingStream as Stream;
        }

        public static IEnumerable<IEnumerable<Stream>> GetStreamPaths
        (
            this IRoutingContext routingContext,
            IStreamsOut             source
        )
        {
            var stack = new Stack<Stream>();

            // The source sits at the bottom of the stack, so a reversed stack lists a path from
            // the source outward.
            stack.Push(source as Stream);

            return routingContext.GetStreamPaths(stack);
        }

        public static IEnumerable<Stream[]> GetStreamPaths
        (
            this IRoutingContext routingContext,
            Stack<Stream>           path
        )
        {
            // A stream that has no output ends the path. Reversing the stack yields the streams
            // from the source to this end.
            var peek = path.Peek() as IStreamsOut;

            if (peek == null)
            {
                yield return path.Reverse().ToArray();
                yield break;
            }

            // The search is depth-first: each fed stream is pushed, its paths are yielded, then it
            // is popped so the stack matches the caller's path before the next sibling. Example:
            // if A feeds B and C, and neither has outputs, the paths are [A,B] then [A,C].
            foreach (var feedingStream in routingContext.GetStreamsFedBy(peek))
            {
                path.Push(feedingStream);

                foreach (var forward in routingContext.GetStreamPaths(path))
                {
                    yield return forward;
                }

                path.Pop();
            }
        }
    }
}
