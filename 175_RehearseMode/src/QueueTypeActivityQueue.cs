/*
 * Allocates slots to attached recorders by channel block. Block n, counting from 1, owns
 * ChannelCount consecutive entries of the global slot array, and ChannelCount is derived from the
 * client's sample rate. A slot-to-recorder ownership map is kept in step with each recorder's
 * ClearStore.ClosePartition array: slots are reassigned on attach, on a channel block change or on
 * a channel count change, and freed on detach. The constructor subscribes to sample rate changes,
 * computes the count, hooks recorders that are already attached, and then subscribes to the
 * registry's attach and detach events.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode {

	internal sealed class QueueTypeActivityQueue {

		public QueueTypeActivityQueue(RehearseModeClient rehearseModeClient) {
			PriroraAssert.Assert(rehearseModeClient != null, "rehearseModeClient is null.");
			rehearseModeClient.SampleRateChanged += OnSampleRateChanged;
			// channelCount starts at 0, so any nonzero count computed here triggers
			// ReassignAllRecorders for recorders that are already attached.
			UpdateChannelCount(rehearseModeClient);
			// Recorders attached before this allocator follow their channel block from here on too.
			foreach (var recorder in ProcessSiteActivityQueue.FreeCondition)
				recorder.ChannelBlockIdChanged += OnChannelBlockIdChanged;
			// From here on, attach events run AssignSlots and detach events run ReleaseSlots.
			ProcessSiteActivityQueue.currentKeywords += OnRecorderAttached;
			ProcessSiteActivityQueue.firstUserData += OnRecorderDetached;
		}

		/// <summary>
		/// This snapshot of the full slot sequence is shared by all instances, and each block's
		/// range is a run of indices into it.
		/// </summary>
		private static readonly MenuItemQueueActivityQueue[] allSlots = MenuItemQueueActivityQueue.DeleteStub.ToArray();
		private static readonly MenuItemQueueActivityQueue[] noSlots = new MenuItemQueueActivityQueue[0];
		private readonly object syncRoot = new object();
		private ushort channelCount;
		/// <summary>
		/// Every slot starts with no owner, and since the keys cover all of allSlots, looking up
		/// any slot taken from it finds an entry.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<MenuItemQueueActivityQueue, Recorder> recorderBySlot =
			allSlots.ToDictionary<MenuItemQueueActivityQueue, MenuItemQueueActivityQueue, Recorder>(t => t, t => null);

		private void UpdateChannelCount(RehearseModeClient rehearseModeClient) {
			ChannelCount = RehearseModeClient.ConvertSampleRateToChannelCount(rehearseModeClient.SampleRate);
		}

		private ushort ChannelCount {
			get { return channelCount; }
			set {
				// An unchanged count returns early, so a sample-rate event that maps to the same
				// count reassigns nothing.
				if (channelCount == value)
					return;
				channelCount = value;
				ReassignAllRecorders();
			}
		}

		private void ReassignAllRecorders() {
			// Works on a snapshot; a failure for one recorder is traced and the remaining
			// recorders are still reassigned.
			foreach (var recorder in ProcessSiteActivityQueue.FreeCondition) {
				try {
					AssignSlots(recorder);
				}
				catch (Exception ex) {
					RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error reassigning slots of recorder: {0}.", ex.Message);
				}
			}
		}

		private void AssignSlots(Recorder recorder) {
			PriroraAssert.Assert(recorder != null, "recorder is null.");
			lock (syncRoot) {
				var oldSlots = recorder.ClearStore.ClosePartition;
				var newSlots = GetSlotsForChannelBlock(recorder.ChannelBlockId);
				// Skips when the recorder already holds an equivalent range, meaning a nonempty
				// one of equal length whose first slots have equal ClosePartition values, for
				// example block 2 at count 4 keeping indices 4 to 7.
				if ((oldSlots.Length != 0) && (oldSlots.Length == newSlots.Length) && (oldSlots[0].ClosePartition == newSlots[0].ClosePartition))
					return;
				// Old ownership is cleared before new ownership is set, so moving to an
				// overlapping range does not trip the check on slots the recorder itself held.
				recorder.ClearStore.ClosePartition = newSlots;
				foreach (var slot in oldSlots) {
					PriroraAssert.Assert(recorderBySlot[slot] == recorder, "m_recorderBySlot[slot] not equal to recorder.");
					recorderBySlot[slot] = null;
				}
				foreach (var slot in newSlots) {
					// A slot still owned by another recorder, as when two recorders share a
					// channel block, fails this assertion.
					PriroraAssert.Assert(recorderBySlot[slot] == null, "m_recorderBySlot[slot] not null.");
					recorderBySlot[slot] = recorder;
				}
			}
		}

		/// <summary>
		/// Frees the ownership entries and empties the recorder's own slot array.
		/// </summary>
		private void ReleaseSlots(Recorder recorder) {
			PriroraAssert.Assert(recorder != null, "recorder is null.");
			lock (syncRoot) {
				foreach (var slot in recorder.ClearStore.ClosePartition) {
					PriroraAssert.Assert(recorderBySlot[slot] == recorder, "m_recorderBySlot[slot] not equal to recorder.");
					recorderBySlot[slot] = null;
				}
				// The shared empty array marks the recorder as holding no slots.
				recorder.ClearStore.ClosePartition = noSlots;
			}
		}

		private MenuItemQueueActivityQueue[] GetSlotsForChannelBlock(int channelBlockId) {
			PriroraAssert.Assert(channelBlockId >= 0, "channelBlockId is not >= 0.");
			// Block 0 means no block, so the recorder gets no slots.
			if (channelBlockId == 0)
				return noSlots;
			// For example, block 3 at count 2 starts at index 4 and takes slots 4 and 5; a range
			// running past the end of allSlots makes Array.Copy throw, which each caller catches
			// and traces.
			var index = (channelBlockId - 1)*ChannelCount;
			var result = new MenuItemQueueActivityQueue[ChannelCount];
			Array.Copy(allSlots, index, result, 0, ChannelCount);
			return result;
		}

		private void OnSampleRateChanged(object sender, EventArgs e) {
			// Recomputes the count from the sample rate of whichever client raised the event.
			UpdateChannelCount((RehearseModeClient) sender);
		}

		private void OnRecorderAttached(object sender, RecorderEventArgs e) {
			try {
				var recorder = e.Recorder;
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Recorder \"{0}\" attached.", recorder);
				// Subscribing before assigning means later block changes re-run AssignSlots for
				// this recorder.
				recorder.ChannelBlockIdChanged += OnChannelBlockIdChanged;
				AssignSlots(recorder);
			}
			catch (Exception ex) {
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error handling attachment of recorder: {0}.", ex.Message);
			}
		}

		private void OnRecorderDetached(object sender, RecorderEventArgs e) {
			try {
				var recorder = e.Recorder;
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Recorder \"{0}\" detached.", recorder);
				// Unsubscribing first keeps a later block change from reassigning slots to a
				// detached recorder.
				recorder.ChannelBlockIdChanged -= OnChannelBlockIdChanged;
				ReleaseSlots(recorder);
			}
			catch (Exception ex) {
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error handling detachment of recorder: {0}.",
				                                      ex.Message);
			}
		}

		private void OnChannelBlockIdChanged(object sender, IntValueEventArgs e) {
			try {
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Got \"channel block id changed\" {0}.", e);
				// The sender is the recorder whose block changed, and its slots move to the new
				// block's range.
				AssignSlots((Recorder) sender);
			}
			catch (Exception ex) {
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error handling channel block id change: {0}.", ex.Message);
			}
		}
	}

}
