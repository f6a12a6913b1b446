/*
 * Picks one stream out of a set of candidates by matching it against an existing Dante
 * subscription. For readables, the writable is turned into its audio source through the slot
 * assignment registry. The method then returns the first readable whose assigned dest
 * SubscribedDestsFinder reports as subscribed to that source. For writables, the address is turned
 * into a dest through the IO registry, and PaneLoader.QuoteOptions supplies the source taken as
 * the dest's subscription. The method then returns the first writable whose Tx terminal and slot
 * are assigned to that source. The explicit interface members only do the lookup and delegate to
 * the public overloads. A failed lookup or no match gives null.
 */
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.DanteRouting {
	/// <summary>
	/// Nominates a stream according to an existing subscription.
	/// </summary>
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	sealed class DanteAudioSignalStreamsNominator : INominatesStreams {
		static readonly TraceSource Trace = new PRIRORA.Severity.SeverityTraceSource("DanteRouting.Streaming.DanteAudioSignalStreamsNominator");
		readonly DanteAudioSlotAssignmentRegistry ioRegistry;
		readonly DanteIORegistry credentials;
		readonly StubStream refreshTimer;

		#region Constructor

		[ImportingConstructor]
		DanteAudioSignalStreamsNominator(
			DanteAudioSlotAssignmentRegistry ioRegistry,
			DanteIORegistry credentials,
			StubStream refreshTimer) {

			this.ioRegistry = ioRegistry;
			this.credentials = credentials;
			this.refreshTimer = refreshTimer;
		}

		#endregion // Constructor

		public IStreamsIn NominateStream(IEnumerable<IStreamsIn> readables, IDanteAudioSource source) {
			var destsOfSlots = ioRegistry.Dests;
			// GetStreamedAudioDest gives null for streams with no assigned dest, and the next
			// filter drops those; candidate order decides which match wins.
			var panesReadableDestSource = readables.Select(stream => new PaneScope<IStreamsIn, IDanteAudioDest>(stream, destsOfSlots.GetStreamedAudioDest(stream)));


			var panesReadableDestSourceWithDestsSubscribedToSource = panesReadableDestSource.Where(panedReadableDestSource => panedReadableDestSource.audioDest != null);

			// The Where and Select chains are deferred, so FirstOrDefault inside this block is
			// what actually runs them; enumerating after the block ends would call the finder
			// after it is disposed.
			using (var economyTracker = new SubscribedDestsFinder(source))
			{
				var panesReadableDestSourceWithDestsSubscribedToSource2 = panesReadableDestSourceWithDestsSubscribedToSource.Where(
					panedReadableDestSource => economyTracker.DestIsSubscribedToSource(panedReadableDestSource.audioDest));
				
				var panesReadableDestSubscribedToSource = panesReadableDestSourceWithDestsSubscribedToSource2.Select(panedReadableDestSource => panedReadableDestSource.stream);
				
				return panesReadableDestSubscribedToSource.FirstOrDefault();
			}
		}

		public IStreamsOut NominateStream(IEnumerable<IStreamsOut> writables, IDanteAudioDest dest) {
			// A null here means the dest has no usable subscription, so no writable can match.
			var sourceOfLoopbackTxIfWeAreLoopbackRxDest = PaneLoader.QuoteOptions(dest, refreshTimer, Trace);
			if(sourceOfLoopbackTxIfWeAreLoopbackRxDest == null) return null;

			var registryOfDestsOfSubscriptions = ioRegistry.Sources;
			// Example: writable A on slot 1 is assigned to source S1 and writable B on slot 2 to
			// S2; if the subscribed source is S2, A fails the comparison and B is returned.
			var result = writables.FirstOrDefault(writable => {
				var slotPair = new TerminalSlot(writable.Tx.Terminal, writable.Tx.SlotNumber);
				var sourcesWritableSlot = registryOfDestsOfSubscriptions.GetAssignment(slotPair);
				var writableIsSourceOfSubscription = sourcesWritableSlot == sourceOfLoopbackTxIfWeAreLoopbackRxDest;
				return writableIsSourceOfSubscription;
			});
			
			return result;
			
		}

		IStreamsIn INominatesStreams.NominateStream(IEnumerable<IStreamsIn> readables, IStreamsOut writable) {
			// Source lookup goes through the slot assignment registry, not the IO registry used
			// for addresses below.
			var source = ioRegistry.Sources.GetStreamedAudioSource(writable);
			if (source == null)
				return null;
			return NominateStream(readables, source);
		}

		IStreamsOut INominatesStreams.NominateStream(IEnumerable<IStreamsOut> writables, Address address) {
			var dest = credentials.Dests.GetByAddress(address);
			if(dest == null) return null;
			return NominateStream(writables, dest);
		}
	}
}
