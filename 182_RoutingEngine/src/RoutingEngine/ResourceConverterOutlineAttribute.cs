/*
 * Implements the console command "Streams", which shows streams from the router's streaming nodes.
 * Execute tries three stages in order: one stream by ID, one node by name, then all nodes. Each
 * Try method returns true once its argument is present, even when the lookup fails, so a later
 * stage runs only when the earlier argument is absent. For nodes, the stream-set switches and the
 * terminal filter choose what to show. Printing goes to an AspectStackOutlineAttribute:
 * OpenCondition takes a sequence of streams or one pathway, and RegisterTreeNode takes a node with
 * its chosen streams.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
namespace PRIRORA.RoutingEngine
{
	internal sealed class ResourceConverterOutlineAttribute
	{
		private readonly Router router;
		private readonly AspectStackOutlineAttribute streamPrinter;
		private const string StreamIdArgument = "streamId";
		private const string PathArgument = "path";
		private const string NodeNameArgument = "nodeName";
		private const string TerminalNumberArgument = "terminalNumber";
		private const string InternalArgument = "internal";
		private const string OriginatingArgument = "originating";
		private const string ThroughArgument = "through";
		private const string TerminatingArgument = "terminating";
		public Cmd ReduceOptions => new Cmd("Streams", "Query streams; provide no switches to show all streams at node(s) of interest.", Execute, new Argument[8]
		{
			new OptionalArgument(StreamIdArgument, "Runtime ID of any particular stream to display."),
			new SwitchArgument('p', PathArgument, "Show all streams involved in streaming pathways."),
			new SwitchValueArgument('n', NodeNameArgument, "Name of a streaming node host to filter by."),
			new SwitchValueArgument('t', TerminalNumberArgument, "Number of a node's terminal to filter by."),
			new SwitchArgument('i', InternalArgument, "Show streams that are internal to a node."),
			new SwitchArgument('o', OriginatingArgument, "Show streams for which the streamed signal originates at a node."),
			new SwitchArgument('h', ThroughArgument, "Show streams that pass through a node."),
			new SwitchArgument('e', TerminatingArgument, "Show streams for which the streamed signal terminates at a node.")
		});
		public ResourceConverterOutlineAttribute(Router router)
		{
			this.router = router;
			streamPrinter = new AspectStackOutlineAttribute(router);
		}
		/// <summary>
		/// Without -t the input comes back unchanged. Otherwise a stream is kept if either its
		/// receive or its transmit terminal has that port, e.g. -t 3 keeps a stream received on
		/// port 3 and sent on port 5. A stream that implements neither interface is dropped.
		/// </summary>
		private static IEnumerable<Stream> FilterByTerminal(UserArgumentValues args, IEnumerable<Stream> streams)
		{
			if (!args.GetInt32ValueForArgument(TerminalNumberArgument, out int terminalNumber))
			{
				return streams;
			}
			return System.Linq.Enumerable.Where(streams, (Stream stream) => (stream is IStreamsIn streamsIn && streamsIn.Rx.Terminal.Port == terminalNumber) || (stream is IStreamsOut streamsOut && streamsOut.Tx.Terminal.Port == terminalNumber));
		}
		/// <summary>
		/// Sets are yielded in a fixed order: internal, originating, through, terminating. Each
		/// switch present adds its set, so several switches are joined with no removal of
		/// duplicates.
		/// </summary>
		private static IEnumerable<IEnumerable<Stream>> GetSelectedStreamSets(StreamingNode node, UserArgumentValues args)
		{
			if (args.ArgumentIsPresent(InternalArgument))
			{
				yield return node.InternalStreams;
			}
			if (args.ArgumentIsPresent(OriginatingArgument))
			{
				yield return node.OriginStreams;
			}
			if (args.ArgumentIsPresent(ThroughArgument))
			{
				yield return node.ThroughStreams;
			}
			if (args.ArgumentIsPresent(TerminatingArgument))
			{
				yield return node.TerminalStreams;
			}
		}
		private static IEnumerable<Stream> GetStreamsToShow(StreamingNode node, UserArgumentValues args)
		{
			// The lazy iterator is made into an array so its length can be checked without running
			// it again; with no set switches every stream of the node is used instead.
			IEnumerable<Stream>[] array = System.Linq.Enumerable.ToArray(GetSelectedStreamSets(node, args));
			IEnumerable<Stream> streams = ((array.Length != 0) ? System.Linq.Enumerable.SelectMany(array, (IEnumerable<Stream> streamSet) => System.Linq.Enumerable.ToArray(streamSet)) : node.GetAllStreams());
			return FilterByTerminal(args, streams);
		}
		private void Execute(UserArgumentValues args)
		{
			if (!TryShowStream(args))
			{
				if (!TryShowNode(args))
				{
					ShowAllNodes(args);
				}
			}
		}
		private bool TryShowStream(UserArgumentValues args)
		{
			if (!args.GetInt32ValueForArgument(StreamIdArgument, out int streamId))
			{
				return false;
			}
			// A missing stream still returns true, so giving an ID never falls through to the node
			// or all-nodes output.
			Stream stream = RouterStreamExtensions.FindStream(router, (uint)streamId);
			if (stream == null)
			{
				Console.WriteLine("Failed to find any stream with ID {0}.", streamId);
				return true;
			}
			// With -p, only a stream that implements IStreamsOut can be traced, and each pathway
			// found is printed as its own sequence.
			if (args.ArgumentIsPresent(PathArgument))
			{
				if (!(stream is IStreamsOut streamsOut))
				{
					Console.WriteLine("Specified stream is not valid for tracing onward pathways.");
					return true;
				}
				IEnumerable<Stream>[] pathways = System.Linq.Enumerable.ToArray(RouterStreamExtensions.GetStreamPaths(router, streamsOut));
				if (pathways.Length == 0)
				{
					Console.WriteLine("No pathways from stream {0}.", streamId);
					return true;
				}
				foreach (IEnumerable<Stream> pathway in pathways)
				{
					streamPrinter.OpenCondition(pathway);
				}
			}
			else
			{
				streamPrinter.OpenCondition(new Stream[1] { stream });
			}
			return true;
		}
		private bool TryShowNode(UserArgumentValues args)
		{
			if (!args.GetValueForArgument(NodeNameArgument, out string nodeName))
			{
				return false;
			}
			Address address = NetManager.Instance.Domains.Resolve(nodeName);
			// The name must resolve to an address that is a host ID, since the node is looked up
			// by that host ID.
			if (!address.IsHostID)
			{
				Console.WriteLine("Failed to resolve a host from {0}.", nodeName);
				return true;
			}
			StreamingNode streamingNode = router.RouteStreamer.Nodes.Get(address.HostID);
			if (streamingNode == null)
			{
				Console.WriteLine("Failed to find a node at host {0}.", nodeName);
				return true;
			}
			// The set switches and -t apply here just as they do for all nodes.
			streamPrinter.RegisterTreeNode(streamingNode, GetStreamsToShow(streamingNode, args));
			return true;
		}
		private void ShowAllNodes(UserArgumentValues args)
		{
			// Reached only when neither a stream ID nor -n was given; each node gets the same
			// switch and terminal filtering.
			foreach (StreamingNode streamingNode in RouterStreamExtensions.GetStreamingNodes(router))
			{
				streamPrinter.RegisterTreeNode(streamingNode, GetStreamsToShow(streamingNode, args));
			}
		}
	}
}
