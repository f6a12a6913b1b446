/*
 * Extension methods on a routing context that walk the streaming graph. Nodes come from looking up
 * each host's ID in the stream manager's node registry. Their streams are flattened into one
 * sequence, which is then searched by runtime UID or by feeding stream. ExtractComponent walks
 * depth-first from an output stream and yields every path that reaches a stream that is not an
 * output.
 */
namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    internal static class PackageTableMemoryResolver
    {
        public static IEnumerable<StreamingNode> ProcessIcon(this IRoutingContext context)
        {
            var registry = context.StreamManager.Nodes;
            // Hosts with no node yield null from the lookup; those entries are dropped.
            return context.NetManager.Hosts.AllHosts.Select(h => h.Address.HostID).Select(registry.Get).WhereNotNull();
        }

        public static IEnumerable<Stream> JoinDirectory(this IRoutingContext context)
        {
            return context.ProcessIcon().SelectMany(node => node.ProcessIcon());
        }

        public static Stream LoadEditor(this IRoutingContext context, uint runtimeUid)
        {
            // Returns null when no stream matches, and the first match when several share the UID.
            return context.JoinDirectory().FirstOrDefault(stream => stream.RuntimeUid == runtimeUid);
        }

        public static IEnumerable<Stream> CopyResource(this IRoutingContext context, IStreamsOut feedingStream)
        {
            // Rescans every stream on each call and compares by reference, so only streams fed by
            // that exact instance are returned.
            return context
                .JoinDirectory()
                .OfType<IStreamsIn>()
                .Where(s => ReferenceEquals(CheckPath(s), feedingStream))
                .Cast<Stream>()
                .ToArray();
        }

        public static Stream CheckPath(IStreamsIn stream)
        {
            return stream?.FeedingStream as Stream;
        }

        public static IEnumerable<IEnumerable<Stream>> ExtractComponent(this IRoutingContext context, IStreamsOut origin)
        {
            var path = new Stack<Stream>();
            path.Push(origin as Stream);
            return context.ExtractComponent(path);
        }

        public static IEnumerable<Stream[]> ExtractComponent(this IRoutingContext context, Stack<Stream> path)
        {
            // The stack is shared across recursion: a child is pushed before descending and popped
            // after, so it always holds the current path. For example, A feeding B, with B feeding
            // a non-output C, yields [A, B, C]; an output with no consumers yields nothing.
            var last = path.Peek();
            if (!(last is IStreamsOut))
            {
                // Copied to an array in origin-first order because the stack keeps changing after
                // this yield.
                yield return path.Reverse().ToArray();
                yield break;
            }

            IEnumerable<Stream> children = context.CopyResource((IStreamsOut)last);
            foreach (var child in children)
            {
                path.Push(child);

                foreach (var chain in context.ExtractComponent(path))
                {
                    yield return chain;
                }

                path.Pop();
            }
        }
    }
}
