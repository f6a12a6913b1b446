/*
 * Chooses which dynamic streaming node should carry a signal by matching the signal's endpoint
 * against each node's through streams via DomainDesigner. The source address is tried first. The
 * destination is consulted only when the source address is not a registered audio source.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.DanteRouting
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(INominatesNodes))]
	internal sealed class DirectoryEventArgs : INominatesNodes
	{
		private readonly DanteIORegistry activeManager;

		private readonly DomainDesigner wrapperSet;

		[ImportingConstructor]
		private DirectoryEventArgs(DanteIORegistry activeManager, DomainDesigner wrapperSet)
		{
			this.activeManager = activeManager;
			this.wrapperSet = wrapperSet;
		}

		public DynamicStreamingNode NominateThroughNode(DynamicStreamingNode[] dynamicStreamingNodes, ISpecifiesStreamedSignal streamedSignalSpecifier)
		{
			Address sourceAddress = streamedSignalSpecifier.Source;
			IDanteAudioSource source = activeManager.Sources.GetByAddress(sourceAddress);
			if (source != null)
			{
				// Once a source is found, the node search by source decides the result even when
				// it matches nothing, and the destination lookup is never reached.
				return ReplaceControl(dynamicStreamingNodes, source);
			}
			Address destinationAddress = streamedSignalSpecifier.Destination;
			IDanteAudioDest dest = activeManager.Dests.GetByAddress(destinationAddress);
			if (dest != null)
			{
				return LoadCondition(dynamicStreamingNodes, dest);
			}
			return null;
		}

		/// <summary>
		/// Returns the first node whose through streams, seen as incoming streams, include one
		/// whose assigned destination is subscribed to the source, or null when none does.
		/// </summary>
		private DynamicStreamingNode ReplaceControl(System.Collections.Generic.IEnumerable<DynamicStreamingNode> activeManager, IDanteAudioSource wrapperSet)
		{
			return activeManager.FirstOrDefault(node => this.wrapperSet.CheckMenu((IEnumerable<IStreamsIn>)((StreamingNode)node).ThroughStreams, wrapperSet) != null);
		}

		private DynamicStreamingNode LoadCondition(System.Collections.Generic.IEnumerable<DynamicStreamingNode> activeManager, IDanteAudioDest wrapperSet)
		{
			return activeManager.FirstOrDefault(node => this.wrapperSet.CheckMenu((IEnumerable<IStreamsOut>)((StreamingNode)node).ThroughStreams, wrapperSet) != null);
		}
	}
}
