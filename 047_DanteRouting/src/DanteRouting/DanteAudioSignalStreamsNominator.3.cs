/*
 * Picks, from a set of candidate streams, the first one that links to a given Dante or RENSAVIA67
 * audio source or to a Dante destination. For incoming streams, each stream's slot-assigned dest
 * is looked up and passed with the source to ActionOptionsDirectoryManager.ConnectToolbox. For
 * outgoing streams, the destination's subscription source is found once and compared with each
 * stream's source. The two explicit interface methods first turn a preceding stream or a
 * destination address into one of those objects, then delegate to the public overloads. Every path
 * returns null when nothing matches, and candidates are tried only in the order they are given.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// The only field is the static trace source, so the one shared Singleton instance keeps no
	/// per-call state between nominations.
	/// </summary>
	sealed class DanteAudioSignalStreamsNominator : Singleton<DanteAudioSignalStreamsNominator>, INominatesStreams
	{
		static readonly SeverityTraceSource Trace = new SeverityTraceSource("DanteAudioSignalStreamsNominator", SourceLevels.Information);

		/// <summary>
		/// The first candidate in enumeration order wins. Streams with no slot-assigned dest are
		/// skipped rather than failing the scan, and an empty sequence gives null.
		/// </summary>
		public IStreamsIn NominateStream(IEnumerable<IStreamsIn> candidateStreams, IDanteAudioSource danteAudioSource) {
			PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
			PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource is null");

			Trace.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for Dante audio source {0}", danteAudioSource);

			foreach (var candidateStream in candidateStreams)
			{
				var dest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(candidateStream);
				if (dest != null && ActionOptionsDirectoryManager.ConnectToolbox(dest, danteAudioSource))
				{
					Trace.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscribed dest {1}", candidateStream, dest);
					return candidateStream;
				}
			}

			return null;
		}

		/// <summary>
		/// Uses the same first-match scan as the Dante overload. Only the source type handed to
		/// ConnectToolbox differs.
		/// </summary>
		public IStreamsIn NominateStream
			(IEnumerable<IStreamsIn> candidateStreams,
				Rensavia67AudioSource rensavia67AudioSource) {
			PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
			PriroraAssert.Assert(rensavia67AudioSource != (Rensavia67AudioSource) null, "rensavia67AudioSource is null");

			Trace.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for RENSAVIA67 audio source {0}", rensavia67AudioSource);

			foreach (var candidateStream in candidateStreams)
			{
				var dest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(candidateStream);
				if (dest != null && ActionOptionsDirectoryManager.ConnectToolbox(dest, rensavia67AudioSource))
				{
					Trace.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscribed dest {1}", candidateStream, dest);
					return candidateStream;
				}
			}

			return null;
		}

		/// <summary>
		/// A stream matches when its slot-assigned source equals the dest's subscription source.
		/// The dest is resolved once, before the loop, so every candidate is compared against the
		/// same subscription.
		/// </summary>
		public IStreamsOut NominateStream(IEnumerable<IStreamsOut> candidateStreams, IDanteAudioDest danteAudioDest) {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
			PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest is null");
			
			Trace.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsOut for dest {0}", danteAudioDest);

			// The Dante source lookup is tried first. When it finds one, the RENSAVIA67 lookup is never
			// reached, even if no stream matches.
			var subscriptionAudioSource = ActionOptionsDirectoryManager.DisconnectEditor(danteAudioDest, Trace);

			if (subscriptionAudioSource != null)
			{
				foreach (var candidateStream in candidateStreams)
				{
					var source = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(candidateStream);
					// The comparison uses Equals rather than reference identity, so a registry
					// source object that is distinct from the subscription source, but equal to
					// it, still matches.
					if (source != null && source.Equals(subscriptionAudioSource))
					{
						Trace.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscription source {1}", candidateStream, subscriptionAudioSource);
						return candidateStream;
					}
				}
				return null;
			}

			var subscriptionRensavia67AudioSource = ActionOptionsDirectoryManager.BatchBuildServer(danteAudioDest, Trace);

			if (subscriptionRensavia67AudioSource != null)
			{
				foreach (var candidateStream in candidateStreams)
				{
					Rensavia67AudioSource rensavia67AudioSource;
					// Outgoing RENSAVIA67 streams are matched by their TX address, not through the slot
					// assignment registry.
					if (Rensavia67IORegistry.TryGetRensavia67AudioSource(candidateStream.Tx.Address, out rensavia67AudioSource) &&
					    rensavia67AudioSource.Equals(subscriptionRensavia67AudioSource))
					{
						Trace.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscription source {1}", candidateStream, subscriptionRensavia67AudioSource);
						return candidateStream;
					}
				}
				return null;
			}

			// Reached only when the dest has neither a Dante nor a RENSAVIA67 subscription source.
			// Candidates are not scanned in that case.
			Trace.TraceEvent(TraceEventType.Verbose, "No subscription audio source found.");
			return null;
		}

		/// <summary>
		/// The source is found from the preceding stream's slot assignment first, then from its TX
		/// address as RENSAVIA67; otherwise null.
		/// </summary>
		IStreamsIn
			INominatesStreams.NominateStream
			(IEnumerable<IStreamsIn> candidateStreams,
			 IStreamsOut precedingStream) {
			Trace.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for preceding stream {0}", precedingStream);

			var danteAudioSource = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(precedingStream);

			// For example, if the preceding stream has a slot-assigned Dante source, only that
			// source is tried. The TX-address lookup is skipped even when the Dante scan returns
			// null.
			if (danteAudioSource != null) return NominateStream(candidateStreams, danteAudioSource);

			Rensavia67AudioSource rensavia67AudioSource;
			if (Rensavia67IORegistry.TryGetRensavia67AudioSource(precedingStream.Tx.Address, out rensavia67AudioSource))
				return NominateStream(candidateStreams, rensavia67AudioSource);

			return null;
		}

        IStreamsOut INominatesStreams.NominateStream(IEnumerable<IStreamsOut> candidateStreams, Address address) {
			Trace.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsOut for destination {0}", address);

			// An address with no registered Dante dest gives null without enumerating the
			// candidates.
			var dest = DanteIoRegistry.Instance.Dests.GetByAddress(address);
			return dest == null ? null : NominateStream(candidateStreams, dest);
		}
	}
}
