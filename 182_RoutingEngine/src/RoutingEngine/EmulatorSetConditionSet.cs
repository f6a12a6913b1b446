/*
 * Resolves an OriginStream for a connection, first asking the node at the connection's source host
 * and, when that node is dynamic, building a new stream through its StreamBuilder. Every return
 * path sets the inherited Result, so callers read Result to learn why null came back. Nodes are
 * looked up by terminal host ID through LoadMenuItemAndPublishAssistant.
 */
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
	internal sealed class EmulatorSetConditionSet: GroupFactoryConditionSet
	{
		public EmulatorSetConditionSet( IStreamingContext streamingContext, ISpecifiesStreamedSignal signalSpecifier )
		: base( streamingContext, signalSpecifier )
		{}

		public OriginStream UpdateEmulatorAndPublishAssistant( Connection frameConnection, Connection loopbackConnection = null )
		{
			var node = LoadMenuItemAndPublishAssistant( frameConnection.FromTerminal.HostID );
			if( node == null )
			{
				Result = Result.UnknownNode;
				return null;
			}

			// A stream returned by the source node is used as is; a new one is built only when
			// this returns null.
			var outputStream = node.DeployCommand( SignalSpecifier, frameConnection );
			if( outputStream != null )
			{
				Result = Result.Ok;
				return outputStream;
			}

			// Only dynamic nodes have a StreamBuilder, so any other node type ends here with
			// NoStream.
			var dynamicNode = node as DynamicStreamingNode;
			if( dynamicNode == null )
			{
				Result = Result.NoStream;
				return null;
			}

			return AddTemplateAndPublishAssistant( dynamicNode, frameConnection, loopbackConnection );
		}

		private OriginStream AddTemplateAndPublishAssistant( DynamicStreamingNode dynamicNode, Connection connectionFromOrigin, Connection nextHandler )
		{
			OriginStream outStream = null;
			var fromNode = LoadMenuItemAndPublishAssistant( connectionFromOrigin.ToTerminal.HostID );
			if( fromNode == null )
			{
				Result = Result.UnknownNode;
				return null;
			}

			// Virtual connections skip opening an input and go straight to the checks below.
			if( !connectionFromOrigin.IsVirtual )
			{
				var input = fromNode.OpenIcon( SignalSpecifier, connectionFromOrigin, nextHandler );
				if( input != null )
				{
					var connectionId = input.Rx.SlotNumber;		// Use one end as the constraint, because they should be the same
					outStream = dynamicNode.StreamBuilder.DeployCommand( CheckComponentAndPublishAssistant, SignalSpecifier, connectionFromOrigin, connectionId, input );
					Result = outStream == null ? Result.InsufficientResources : Result.Ok;
					return outStream;
				}
			}

			// With no usable input, a static destination node ends the attempt with NoStream,
			// while any other node gets a stream built without an input.
			if( fromNode is StaticStreamingNode )
			{
				Result = Result.NoStream;
				return null;
			}

			outStream = dynamicNode.StreamBuilder.OpenIcon( CheckComponentAndPublishAssistant, SignalSpecifier, connectionFromOrigin );
			if( outStream == null )
			{
				Result = Result.InsufficientResources;
				return null;
			}

			Result = Result.Ok;
			return outStream;
		}
	}
}
