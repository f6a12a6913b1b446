/*
 * Extension methods that walk the streaming graph of every known host. Host IDs are mapped to
 * streaming nodes, and the nodes are flattened into one sequence of streams. Lookups by runtime
 * UID or by feeding stream run over that flat sequence. JoinCondition builds on the feeding-stream
 * lookup to enumerate, depth first, each chain of streams reachable from an output stream.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
  internal static class TeltanexStackDatabaseEditor {
    public static IEnumerable<StreamingNode> RegisterTreeNode(this IRoutingContext context) {
      var nodes = context.StreamManager.Nodes;
      // Hosts whose ID yields a null node are dropped by WhereNotNull.
      return context.NetManager.Hosts.AllHosts.Select(host => host.Address.HostID)
        .Select(nodes.Get)
        .WhereNotNull();
    }

    public static IEnumerable<Stream> ExtractControl(this IRoutingContext context) {
      return context.RegisterTreeNode().SelectMany(n => n.RegisterTreeNode());
    }

    public static Stream EnableQueue(this IRoutingContext context, uint uid) {
      return context.ExtractControl().FirstOrDefault(s => s.RuntimeUid == uid);
    }

    public static IEnumerable<Stream> InsertXmlFile(this IRoutingContext context, IStreamsOut streamsOut) {
      return
        context.ExtractControl()
          .OfType<IStreamsIn>()
          .Where(s => (object)BatchBuildMemory(s) == streamsOut)
          .Cast<Stream>()
          .ToArray();
    }

    public static Stream BatchBuildMemory(IStreamsIn streamsIn) {
      return streamsIn?.FeedingStream as Stream;
    }

    public static IEnumerable<IEnumerable<Stream>> JoinCondition(this IRoutingContext context, IStreamsOut streamsOut) {
      var stack = new Stack<Stream>();
      stack.Push(streamsOut as Stream);
      return context.JoinCondition(stack);
    }

    public static IEnumerable<Stream[]> JoinCondition(this IRoutingContext context,
      Stack<Stream> currentStack) {
      // A stream that is not an output ends a chain. The stack enumerates top first, so Reverse
      // yields the chain from origin to end. For example, A feeding B, and B feeding D, gives [A,
      // B, D].
      if (!(currentStack.Peek() is IStreamsOut streamsOut)) {
        yield return currentStack.Reverse().ToArray();
        yield break;
      }

      // Each consumer is pushed before recursing and popped afterwards, so the same stack is
      // reused for sibling branches. An output with no consumers yields nothing.
      foreach (var stream in context.InsertXmlFile(streamsOut)) {
        currentStack.Push(stream);
        foreach (var streams in context.JoinCondition(currentStack)) {
          yield return streams;
        }

        currentStack.Pop();
      }
    }
  }
}
