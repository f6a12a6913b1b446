/*
 * Chooses the dynamic streaming node that a routing path should pass through, by testing each
 * node's through streams with DanteAudioSignalStreamsNominator. NominateThroughNode classifies the
 * path by its source address as Dante or RENSAVIA67, or else by its destination address, and sends
 * it to the matching helper. Each helper returns the first node for which the stream nominator
 * returns a non-null stream. The class is exported through MEF as one shared INominatesNodes part.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// A dependency injectable class suitable for automatic MEF import/export.
	/// </summary>
	[Export(typeof(INominatesNodes))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class StreamingNodesNominator : INominatesNodes
	{
		/// <summary>
		/// Both fields read their singleton instances once, when the part is constructed. Later
		/// nominations reuse those same instances.
		/// </summary>
		readonly DanteIoRegistry _ioRegistry = DanteIoRegistry.Instance;
		readonly DanteAudioSignalStreamsNominator _audioSignalStreamsNominator = Singleton<DanteAudioSignalStreamsNominator>.Instance;

		static readonly SeverityTraceSource Trace = new SeverityTraceSource("StreamingNodesNominator", SourceLevels.Information);

		/// <summary>
		/// Order matters: a Dante source address is tried first, then an RENSAVIA67 source, and only
		/// then the destination. The first kind that matches decides the result, even when no node
		/// is found for it.
		/// </summary>
		public DynamicStreamingNode NominateThroughNode(DynamicStreamingNode[] dynamicStreamingNodes, Path path)
		{
			Trace.TraceEvent(TraceEventType.Verbose, "Nominating DynamicStreamingNode for path {0}", path);

			var source = path.Source;
			var sourceAsDanteAudioSource = _ioRegistry.Sources.GetByAddress(source);
			if (sourceAsDanteAudioSource != null)
			{
				return NominateNodeForSource(dynamicStreamingNodes, sourceAsDanteAudioSource);
			}

			Rensavia67AudioSource sourceAsRensavia67AudioSource;
			if (Rensavia67IORegistry.TryGetRensavia67AudioSource(source, out sourceAsRensavia67AudioSource))
			{
				return NominateNodeForSource(dynamicStreamingNodes, sourceAsRensavia67AudioSource);
			}

			var dest = path.Destination;
			var destAsDanteAddressablePort = _ioRegistry.Dests.GetByAddress(dest);
			if (destAsDanteAddressablePort != null)
			{
				return NominateNodeForDest(dynamicStreamingNodes, destAsDanteAddressablePort);
			}

			// Reached only when neither the source nor the destination address is known to the
			// registries, so no through node is nominated.
			return null;
		}

		/// <summary>
		/// Node order breaks ties. The first node with any through stream nominated for the source
		/// is returned, and later nodes are not examined.
		/// </summary>
		DynamicStreamingNode NominateNodeForSource
			(IEnumerable<DynamicStreamingNode> candidateNodes,
				IDanteAudioSource audioSource) {
			Trace.TraceEvent(TraceEventType.Verbose, "Nominating DynamicStreamingNode for Dante audio source {0}", audioSource);

			foreach (var candidateNode in candidateNodes) {
				var nominatedStream = _audioSignalStreamsNominator.NominateStream(candidateNode.ThroughStreams, audioSource);
				if (nominatedStream != null) {
					Trace.TraceEvent(TraceEventType.Verbose, "Found DynamicStreamingNode {0}", candidateNode);
					return candidateNode;
				}
			}

			return null;
		}

		/// <summary>
		/// Applies the same first-match rule, but calls the stream nominator's RENSAVIA67 overload,
		/// so matching runs through ConnectToolbox with the RENSAVIA67 source.
		/// </summary>
		DynamicStreamingNode NominateNodeForSource
			(IEnumerable<DynamicStreamingNode> candidateNodes,
				Rensavia67AudioSource audioSource)
		{
			Trace.TraceEvent(TraceEventType.Verbose, "Nominating DynamicStreamingNode for RENSAVIA67 audio source {0}", audioSource);

			foreach (var candidateNode in candidateNodes)
			{
				var nominatedStream = _audioSignalStreamsNominator.NominateStream(candidateNode.ThroughStreams, audioSource);
				if (nominatedStream != null)
				{
					Trace.TraceEvent(TraceEventType.Verbose, "Found DynamicStreamingNode {0}", candidateNode);
					return candidateNode;
				}
			}

			return null;
		}

        /// <summary>
        /// Calls the overload that takes a dest. A node therefore matches when one of its through
        /// streams carries the dest's current subscription source.
        /// </summary>
        DynamicStreamingNode NominateNodeForDest
			
			(IEnumerable<DynamicStreamingNode> candidateNodes,
				IDanteAudioDest dest)
		{
			Trace.TraceEvent(TraceEventType.Verbose, "Nominating DynamicStreamingNode for dest {0}", dest);

			foreach (var candidateNode in candidateNodes)
			{
				var nominatedStream = _audioSignalStreamsNominator.NominateStream(candidateNode.ThroughStreams, dest);
				if (nominatedStream != null)
				{
					Trace.TraceEvent(TraceEventType.Verbose, "Found DynamicStreamingNode {0}", candidateNode);
					return candidateNode;
				}
			}
			return null;
		}
	}
}
