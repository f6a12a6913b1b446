/*
 * Extension methods that query the streams reachable through an IRoutingContext. Streams are
 * gathered host by host from the StreamManager's nodes. Feeding relations are found by scanning
 * every stream for those whose FeedingStream is a given feeder. GetStreamChains walks these
 * relations depth-first from a starting stream, keeping the current path on one shared stack, and
 * yields a snapshot of the path each time it reaches a stream that does not stream out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal static class StreamManagerExtensions
    {
        public static IEnumerable<StreamingNode> GetStreamingNodes(
            this IRoutingContext context)
        {
            // Only hosts listed by the NetManager are looked up, and null results for hosts
            // without a node are dropped.
            Registry<HostID, StreamingNode> streamingNodes = context.StreamManager.Nodes;

            return context
                .NetManager
                .Hosts
                .AllHosts
                .Select(h => h.Address.HostID)
                .Select(streamingNodes.Get)
                .WhereNotNull();
        }

        public static IEnumerable<Stream> GetAllStreams(
            this IRoutingContext context)
        {
            return context
                .GetStreamingNodes()
                .SelectMany(n => n.GetAllStreams());
        }

        public static Stream FindStream(this IRoutingContext context, uint runtimeUid)
        {
            return context.GetAllStreams().FirstOrDefault(
                stream => stream.RuntimeUid == runtimeUid);
        }

        public static IEnumerable<Stream> GetStreamsFedBy(
            this IRoutingContext context,
            IStreamsOut feeder)
        {
            // The comparison is by reference after casting to object, so only that exact feeder
            // instance matches. Each call scans every stream on every node.
            return context
                .GetAllStreams()
                .OfType<IStreamsIn>()
                .Where(x => (object)GetFeedingStream(x) == feeder)
                .Cast<Stream>()
                .ToArray();
        }

        public static Stream GetFeedingStream(IStreamsIn stream)
        {
            return stream?.FeedingStream as Stream;
        }

        public static IEnumerable<IEnumerable<Stream>> GetStreamChains(
            this IRoutingContext context,
            IStreamsOut sink)
        {
            var checkStack = new Stack<Stream>();
            checkStack.Push(sink as Stream);
            return context.GetStreamChains(checkStack);
        }

        public static IEnumerable<Stream[]> GetStreamChains(
            this IRoutingContext context,
            Stack<Stream> chain)
        {
            // A stream that does not stream out ends a path. A stream that does stream out but
            // feeds nothing produces no chain at all.
            IStreamsOut primarySink = chain.Peek() as IStreamsOut;

            if (primarySink == null)
            {
                // Reversing the stack puts the starting stream first: pushing A, then B, then C
                // yields [A, B, C]. ToArray snapshots the path before the stack is changed again.
                yield return chain.Reverse().ToArray();
                yield break;
            }

            foreach (var source in context.GetStreamsFedBy(primarySink))
            {
                chain.Push(source);

                foreach (Stream[] result in context.GetStreamChains(chain))
                {
                    yield return result;
                }

                // Popping after each branch restores the stack, so the next stream fed by the same
                // parent extends the same prefix.
                chain.Pop();
            }
        }
    }
}
