/*
 * Collects the streams of every host's streaming node and follows the feed links between them.
 * Chains are built by repeatedly finding the streams whose feeding stream is the last stream in
 * the chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
  internal static class StreamLookupExtensions {
    public static IEnumerable<StreamingNode> GetStreamingNodes(this IRoutingContext context)
    {
      var nodes = context.StreamManager.Nodes;
      // Null results from Get are dropped, so hosts without a streaming node add nothing.
      return context.NetManager.Hosts.AllHosts.Select(h => h.Address.HostID).Select(nodes.Get).WhereNotNull();
    }

    public static IEnumerable<Stream> GetStreams(this IRoutingContext context) {
      return GetStreamingNodes(context).SelectMany(n => n.CloseActivator());
    }

    public static Stream FindStream(this IRoutingContext context, uint runtimeUid) {
      return context.GetStreams().FirstOrDefault(s => s.RuntimeUid == runtimeUid);
    }

    public static IEnumerable<Stream> GetStreamsFedBy(this IRoutingContext context, IStreamsOut source) {
      return context.GetStreams().OfType<IStreamsIn>().Where(i => GetFeedingStream(i) == source).Cast<Stream>().ToArray();
    }

    public static Stream GetFeedingStream(IStreamsIn input) {
      return input?.FeedingStream as Stream;
    }

    public static IEnumerable<IEnumerable<Stream>> GetStreamChains(this IRoutingContext context, IStreamsOut source) {
      var chain = new Stack<Stream>();
      chain.Push(source as Stream);
      return context.GetStreamChains(chain);
    }

    /// <summary>
    /// Depth-first walk over one shared stack. A stream that is not IStreamsOut ends a chain, and
    /// the chain is yielded as an array copy ordered from source to end. Pop restores the stack
    /// before the next sibling is tried. A stream that is IStreamsOut but feeds nothing yields no
    /// chain.
    /// </summary>
    public static IEnumerable<Stream[]> GetStreamChains(this IRoutingContext context, Stack<Stream> chain) {
      var last = chain.Peek() as IStreamsOut;
      if (last == null)
        yield return chain.Reverse().ToArray();
      else {
        foreach (var s in context.GetStreamsFedBy(last)) {
          chain.Push(s);
          foreach (var l in context.GetStreamChains(chain))
            yield return l;

          chain.Pop();
        }
      }
    }
  }
}
