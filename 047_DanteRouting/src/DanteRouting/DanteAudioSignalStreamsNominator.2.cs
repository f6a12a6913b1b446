/*
 * Chooses, from candidate streams offered by the routing engine, the one that already carries a
 * given Dante or RENSAVIA67 signal. An input stream matches when the Dante dest slot-assigned to
 * it is subscribed to the source. An output stream matches when its slot-assigned Dante source, or
 * for RENSAVIA67 the source registered at its TX address, equals the destination's current
 * subscription source. The explicit interface methods turn a preceding stream or a destination
 * address into these typed searches. Each search returns the first match in enumeration order, or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	internal sealed class DanteAudioSignalStreamsNominator : Singleton<DanteAudioSignalStreamsNominator>, INominatesStreams
	{
		public DanteAudioSignalStreamsNominator()
		{
		}

		public IStreamsIn NominateStream(IEnumerable<IStreamsIn> candidateStreams, IDanteAudioSource danteAudioSource)
		{
			// The asserts state that neither argument may be null.
			PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
			PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource is null");
			Log.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for Dante audio source {0}", danteAudioSource);
			// The loop stops at the first match, so when two candidates match, the earlier one in
			// the sequence is returned.
			foreach (IStreamsIn current in candidateStreams)
			{
				// Streams with no slot-assigned Dante dest are skipped rather than treated as
				// errors.
				IDanteAudioDest audioDest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(current);
				if (audioDest != null && audioDest.IsSubscribedToSource(danteAudioSource))
				{
					Log.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscribed dest {1}", current, audioDest);
					return current;
				}
			}
			return null;
		}

		/// <summary>
		/// This is the same first-match search as the Dante overload, asking each dest about its
		/// RENSAVIA67 subscription instead.
		/// </summary>
		public IStreamsIn NominateStream(IEnumerable<IStreamsIn> candidateStreams, Rensavia67AudioSource rensavia67AudioSource)
		{
			PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
			PriroraAssert.Assert(rensavia67AudioSource != null, "rensavia67AudioSource is null");
			Log.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for RENSAVIA67 audio source {0}", rensavia67AudioSource);
			foreach (IStreamsIn current in candidateStreams)
			{
				IDanteAudioDest audioDest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(current);
				if (audioDest != null && audioDest.IsSubscribedToSource(rensavia67AudioSource))
				{
					Log.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscribed dest {1}", current, audioDest);
					return current;
				}
			}
			return null;
		}

		public IStreamsOut NominateStream(IEnumerable<IStreamsOut> candidateStreams, IDanteAudioDest danteAudioDest)
		{
			PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
			PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest is null");
			Log.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsOut for dest {0}", danteAudioDest);
			// The Dante subscription is checked first. The RENSAVIA67 subscription is consulted only
			// when no Dante source is found.
			IDanteAudioSource subscriptionDanteAudioSource = danteAudioDest.GetSubscriptionDanteAudioSource(Log);
			if (subscriptionDanteAudioSource == null)
			{
				Rensavia67AudioSource subscriptionRensavia67AudioSource = danteAudioDest.GetSubscriptionRensavia67AudioSource(Log);
				if (subscriptionRensavia67AudioSource == null)
				{
					Log.TraceEvent(TraceEventType.Verbose, "No subscription audio source found.");
					return null;
				}
				// The using block disposes the enumerator on every exit, including the early
				// return of a match.
				using (IEnumerator<IStreamsOut> enumerator = candidateStreams.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						IStreamsOut current = enumerator.Current;
						// RENSAVIA67 output streams are matched by looking up the TX address in the
						// RENSAVIA67 registry, not through slot assignments.
						if (Rensavia67IORegistry.TryGetRensavia67AudioSource(current.Tx.Address, out var result) && result.Equals(subscriptionRensavia67AudioSource))
						{
							Log.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscription source {1}", current, subscriptionRensavia67AudioSource);
							return current;
						}
					}
					return null;
				}
			}
			// On the Dante path, a stream matches when its slot-assigned source equals the
			// subscription source by Equals.
			foreach (IStreamsOut current in candidateStreams)
			{
				// Streams without a slot-assigned source give null here and are skipped.
				IDanteAudioSource audioSource = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(current);
				if (audioSource != null && audioSource.Equals(subscriptionDanteAudioSource))
				{
					Log.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscription source {1}", current, subscriptionDanteAudioSource);
					return current;
				}
			}
			return null;
		}

		/// <summary>
		/// The preceding stream's source decides the search: a slot-assigned Dante source first,
		/// then an RENSAVIA67 source at its TX address. If neither is found, the result is null.
		/// </summary>
		IStreamsIn INominatesStreams.NominateStream(IEnumerable<IStreamsIn> candidateStreams, IStreamsOut precedingStream)
		{
			Log.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for preceding stream {0}", precedingStream);
			IDanteAudioSource audioSource = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(precedingStream);
			if (audioSource != null)
			{
				return NominateStream(candidateStreams, audioSource);
			}
			// This branch is reached only when the preceding stream has no slot-assigned Dante
			// source.
			if (Rensavia67IORegistry.TryGetRensavia67AudioSource(precedingStream.Tx.Address, out var result))
			{
				return NominateStream(candidateStreams, result);
			}
			return null;
		}

		/// <summary>
		/// A destination unknown to the Dante registry yields null, so this nominator offers no
		/// output stream for it.
		/// </summary>
		IStreamsOut INominatesStreams.NominateStream(IEnumerable<IStreamsOut> candidateStreams, PRIRORA.SolraLor.Address destination)
		{
			Log.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsOut for destination {0}", destination);
			IDanteAudioDest byAddress = DanteIoRegistry.Instance.Dests.GetByAddress(destination);
			if (byAddress == null)
			{
				return null;
			}
			return NominateStream(candidateStreams, byAddress);
		}

		/// <summary>
		/// All nominations trace through this single source, created with SourceLevels.Information.
		/// </summary>
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("DanteAudioSignalStreamsNominator", SourceLevels.Information);
	}
}
