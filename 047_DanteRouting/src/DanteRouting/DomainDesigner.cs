/*
 * Nominates which stream should carry an audio signal, using the slot assignment registry to tie
 * streams to sources and destinations and subscription state to tie destinations to sources. An
 * incoming stream is chosen when its assigned destination subscribes to the wanted source. An
 * outgoing stream is chosen by first finding the destination's current source, then the stream
 * whose transmit slot carries it. The explicit interface methods resolve their endpoint first and
 * return null when it is not registered.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DomainDesigner : INominatesStreams
	{
		private static readonly TraceSource activeManager = new SeverityTraceSource("DanteRouting.Streaming.DanteAudioSignalStreamsNominator");

		private readonly DanteAudioSlotAssignmentRegistry wrapperSet;

		private readonly DanteIORegistry outputDisposed;

		private readonly PaneSite optionsCollection;

		[ImportingConstructor]
		private DomainDesigner(DanteAudioSlotAssignmentRegistry activeManager, DanteIORegistry wrapperSet, PaneSite outputDisposed)
		{
			this.wrapperSet = activeManager;
			this.outputDisposed = wrapperSet;
			optionsCollection = outputDisposed;
		}

		public IStreamsIn CheckMenu(System.Collections.Generic.IEnumerable<IStreamsIn> activeManager, IDanteAudioSource wrapperSet)
		{
			DanteAudioSlotAssignmentRegistry.DestToTerminalSlotAssignmentRegistry destAssignments = this.wrapperSet.Dests;
			using (SubscribedDestsFinder finder = new SubscribedDestsFinder(wrapperSet))
			{
				// FirstOrDefault runs the whole query inside the using block, so the finder is
				// still live for every subscription check. Streams with no assigned destination
				// are skipped before that check.
				return activeManager
					.Select(stream => new { stream, audioDest = destAssignments.GetStreamedAudioDest(stream) })
					.Where(pair => pair.audioDest != null)
					.Where(pair => finder.DestIsSubscribedToSource(pair.audioDest))
					.Select(pair => pair.stream)
					.FirstOrDefault();
			}
		}

		public IStreamsOut CheckMenu(System.Collections.Generic.IEnumerable<IStreamsOut> activeManager, IDanteAudioDest wrapperSet)
		{
			// The destination's current source comes from the PathList-based extension; without
			// one no stream can match, so null is returned early.
			IDanteAudioSource source = wrapperSet.CheckMenu(optionsCollection, DomainDesigner.activeManager);
			if (source == null)
			{
				return null;
			}
			DanteAudioSlotAssignmentRegistry.SourceToTerminalSlotAssignmentRegistry sourceAssignments = this.wrapperSet.Sources;
			// Compares the assignment at the stream's TX terminal and slot with the source by
			// reference.
			return activeManager.FirstOrDefault(stream => sourceAssignments.GetAssignment(new TerminalSlot(stream.Tx.Terminal, stream.Tx.SlotNumber)) == source);
		}

		IStreamsIn INominatesStreams.NominateStream(System.Collections.Generic.IEnumerable<IStreamsIn> activeManager, IStreamsOut wrapperSet)
		{
			IDanteAudioSource source = this.wrapperSet.Sources.GetStreamedAudioSource(wrapperSet);
			if (source == null)
			{
				return null;
			}
			return CheckMenu(activeManager, source);
		}

		IStreamsOut INominatesStreams.NominateStream(System.Collections.Generic.IEnumerable<IStreamsOut> activeManager, Address wrapperSet)
		{
			IDanteAudioDest dest = outputDisposed.Dests.GetByAddress(wrapperSet);
			if (dest == null)
			{
				return null;
			}
			return CheckMenu(activeManager, dest);
		}
	}
}
