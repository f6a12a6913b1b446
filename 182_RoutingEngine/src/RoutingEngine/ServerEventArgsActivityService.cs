/*
 * Extension methods on an IRoutingContext that collect the streaming nodes of the network's known
 * hosts, flatten their streams, and follow feed links downstream from an output stream. Node
 * lookup backs stream listing, and stream listing backs both the runtime-id search and the
 * consumer search. The recursive QuoteOptions uses the consumer search to list every feed path
 * depth-first, with one shared stack pushed before and popped after each branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal static class ServerEventArgsActivityService
    {
        /// <summary>
        /// Maps each host the NetManager knows to its HostID and looks it up in the node registry;
        /// hosts without a node are dropped. The query is lazy, so it reads the registries at
        /// enumeration time.
        /// </summary>
        public static IEnumerable<StreamingNode> BuildMemory(this IRoutingContext categoryHeader)
        {
            Registry<HostID, StreamingNode> nodes = categoryHeader.StreamManager.Nodes;
            return categoryHeader.NetManager.Hosts.AllHosts.Select(host => host.Address.HostID).Select(nodes.Get).WhereNotNull();
        }

        public static IEnumerable<Stream> ClonePane(this IRoutingContext categoryHeader)
        {
            return BuildMemory(categoryHeader).SelectMany(node => node.BuildMemory());
        }

        public static Stream LoadActivity(this IRoutingContext categoryHeader, uint containerInstance)
        {
            // Returns null when no stream on any node has a matching RuntimeUid.
            return ClonePane(categoryHeader).FirstOrDefault(stream => stream.RuntimeUid == containerInstance);
        }

        public static IEnumerable<Stream> IncreaseAction(this IRoutingContext categoryHeader, IStreamsOut containerInstance)
        {
            // Keeps only input streams whose feeding stream is this very output, compared by
            // reference. The result is an array, so the recursion below works on a fixed snapshot.
            return ClonePane(categoryHeader).OfType<IStreamsIn>().Where(stream => CloseStub(stream) == containerInstance).Cast<Stream>().ToArray();
        }

        public static Stream CloseStub(IStreamsIn categoryHeader)
        {
            // Both a null input and a feeding stream that is not a Stream give null.
            if (categoryHeader == null)
                return null;
            return categoryHeader.FeedingStream as Stream;
        }

        public static IEnumerable<IEnumerable<Stream>> QuoteOptions(this IRoutingContext categoryHeader, IStreamsOut containerInstance)
        {
            var path = new Stack<Stream>();
            path.Push(containerInstance as Stream);
            return QuoteOptions(categoryHeader, path);
        }

        public static IEnumerable<Stream[]> QuoteOptions(this IRoutingContext categoryHeader, Stack<Stream> containerInstance)
        {
            Stream[] valueNumber;
            // A top that cannot feed anything ends a path. Stack enumerates top-first, so Reverse
            // yields head-to-leaf order, and ToArray copies the path because the stack keeps
            // changing. An output with no consumers yields no path. Example: A feeds B and C, B
            // feeds D, and only A and B are outputs, giving [A,B,D] then [A,C].
            var lastOut = containerInstance.Peek() as IStreamsOut;
            if (lastOut == null)
            {
                valueNumber = containerInstance.Reverse().ToArray();
                yield return valueNumber;
                yield break;
            }

            IEnumerator<Stream> enumerator = IncreaseAction(categoryHeader, lastOut).GetEnumerator();

            try
            {
                while (enumerator.MoveNext())
                {
                    Stream stream = enumerator.Current;
                    containerInstance.Push(stream);

                    IEnumerator<Stream[]> listEnumerator = QuoteOptions(categoryHeader, containerInstance).GetEnumerator();

                    try
                    {
                        while (listEnumerator.MoveNext())
                        {
                            Stream[] oper = listEnumerator.Current;
                            yield return oper;
                        }
                    }
                    finally
                    {
                        if (listEnumerator != null)
                            listEnumerator.Dispose();
                    }

                    // Restores the path so that the next sibling consumer starts from the same
                    // prefix.
                    containerInstance.Pop();
                }

            }
            finally
            {
                if (enumerator != null)
                    enumerator.Dispose();
            }
        }
    }


}
