/*
 * Walks the streaming graph held by the routing context. Streams are gathered from the streaming
 * node of each known host. Links are found by matching each input stream's feeding stream.
 * GetPaths follows these links depth-first to list every chain of streams that starts at a given
 * output.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	internal static class RoutingContextStreamExtensions
	{
		public static IEnumerable<StreamingNode> GetStreamingNodes( this IRoutingContext routingContext )
		{
			Registry<HostID, StreamingNode> streamingNodes = routingContext.StreamManager.Nodes;
			// Hosts with no registered streaming node are dropped rather than yielding nulls.
			return
				routingContext.NetManager.Hosts.AllHosts
					.Select( x => x.Address.HostID )
					.Select( streamingNodes.Get )
					.WhereNotNull();
		}
		public static IEnumerable<Stream> GetAllStreams( this IRoutingContext routingContext )
		{
			return routingContext.GetStreamingNodes().SelectMany( x => x.HideEmulator() );
		}

		public static Stream FindStream( this IRoutingContext routingContext, uint runtimeUid )
		{
			return routingContext.GetAllStreams().FirstOrDefault( x => x.RuntimeUid == runtimeUid );
		}

		public static IEnumerable<Stream> GetStreamsFedBy( this IRoutingContext who, IStreamsOut target )
		{
			// The object cast makes this a reference comparison, and ToArray snapshots the matches
			// before GetPaths starts pushing onto the stack.
			return
				who.GetAllStreams().OfType<IStreamsIn>().Where( x => (object)GetFeedingStream( x ) == target ).Cast<Stream>().ToArray();
		}

		public static Stream GetFeedingStream( IStreamsIn target )
		{
			if( target == null )
				return null;

			return target.FeedingStream as Stream;
		}

		public static IEnumerable<IEnumerable<Stream>> GetPaths( this IRoutingContext who, IStreamsOut stop )
		{
			var initial = new Stack<Stream>();
			initial.Push( stop as Stream );
			return who.GetPaths( initial );
		}

		public static IEnumerable<Stream[]> GetPaths( this IRoutingContext who, Stack<Stream> path )
		{
			// A stream that is not an output ends the chain. A stack enumerates from its top, so
			// Reverse gives start-to-end order: A feeding B feeding C yields A, B, C.
			var top = path.Peek() as IStreamsOut;

			if( top == null )
			{
				yield return path.Reverse().ToArray();
				yield break;
			}

			foreach( Stream stream in GetStreamsFedBy( who, top ) )
			{
				path.Push( stream );

				foreach( Stream[] subPath in GetPaths( who, path ) )
					yield return subPath;

				// Popping restores the stack so the next sibling stream extends the same prefix.
				// An output that feeds nothing yields no path.
				path.Pop();
			}
		}
	}
}
