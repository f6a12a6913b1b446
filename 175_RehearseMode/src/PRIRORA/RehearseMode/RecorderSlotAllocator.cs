/*
 * Gives each recorder a contiguous block of rehearsal slots chosen by its channel block id and by
 * the channel count that the client's sample rate gives, and keeps a reverse table from each slot
 * to the recorder that holds it. The constructor subscribes to sample rate changes, sets the
 * channel count, hooks block id changes on recorders already in the registry, and then hooks the
 * global recorder create and remove events. A change in channel count reassigns every recorder. A
 * block id change or a new recorder reassigns only that recorder, and a removed recorder releases
 * its slots. Both the recorder's SlotAssignment.Slots and the table are updated under one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RehearseMode
{
    internal sealed class RecorderSlotAllocator
    {
        /// <summary>
        /// Starts at 0, so the first UpdateChannelCount to a non-zero count runs
        /// ReassignAllRecorders.
        /// </summary>
        private ushort channelCount;
        /// <summary>
        /// Every slot starts unowned (null). The table holds each slot at most once, and the
        /// asserts in AssignSlots and ReleaseSlots depend on that.
        /// </summary>
        private readonly Dictionary<RehearsalSlot, Recorder> recorderBySlot = allSlots.ToDictionary(slot => slot, slot => default(Recorder));
        private readonly object syncRoot = new object();
        private static readonly RehearsalSlot[] allSlots = RehearsalSlot.All.ToArray();
        private static readonly RehearsalSlot[] noSlots = new RehearsalSlot[0];
        public RecorderSlotAllocator(RehearseModeClient rehearseModeClient)
        {
            PriroraAssert.Assert(rehearseModeClient != null, "rehearseModeClient is null.");
            rehearseModeClient.SampleRateChanged += OnSampleRateChanged;
            // This runs before the recorder handlers are hooked. If the rate maps to a non-zero
            // count, the recorders already registered are assigned here.
            UpdateChannelCount(rehearseModeClient);
            // Recorders already in the registry follow their channel block from here on too.
            foreach (Recorder recorder in Recorder.Recorders)
            {
                recorder.ChannelBlockIdChanged += OnChannelBlockIdChanged;
            }
            Recorder.RecorderCreated += OnRecorderAttached;
            Recorder.RecorderRemoved += OnRecorderDetached;
        }
        private void UpdateChannelCount(RehearseModeClient rehearseModeClient)
        {
            ChannelCount = RehearseModeClient.ConvertSampleRateToChannelCount(rehearseModeClient.SampleRate);
        }
        private ushort ChannelCount
        {
            get
            {
                return channelCount;
            }
            set
            {
                // Setting the same count does nothing, so a repeated sample rate notification does
                // not reassign all recorders.
                if (channelCount == value)
                {
                    return;
                }
                channelCount = value;
                ReassignAllRecorders();
            }
        }
        private void ReassignAllRecorders()
        {
            foreach (Recorder recorder in Recorder.Recorders)
            {
                AssignSlots(recorder);
            }
        }
        private void AssignSlots(Recorder recorder)
        {
            PriroraAssert.Assert(recorder != null, "recorder is null.");
            lock (syncRoot)
            {
                var oldSlots = recorder.SlotAssignment.Slots;
                var newSlots = GetSlotsForChannelBlock(recorder.ChannelBlockId);
                // Blocks are contiguous runs of allSlots, so an equal length and an equal first
                // slot number mean the same block, and the reassignment is skipped. An empty old
                // assignment always goes on, so a recorder still at block 0 just gets the empty
                // noSlots array again.
                if (oldSlots.Length != 0 && oldSlots.Length == newSlots.Length && oldSlots[0].Number == newSlots[0].Number)
                {
                    return;
                }
                // The recorder gets its new slots before the table is updated. If a later assert
                // fails, the recorder and the table can disagree.
                recorder.SlotAssignment.Slots = newSlots;
                foreach (var slot in oldSlots)
                {
                    PriroraAssert.Assert(recorderBySlot[slot] == recorder, "m_recorderBySlot[slot] not equal to recorder.");
                    recorderBySlot[slot] = null;
                }
                foreach (var slot in newSlots)
                {
                    // A new slot must be free, so two recorders with the same block id cannot both
                    // hold it.
                    PriroraAssert.Assert(recorderBySlot[slot] == null, "m_recorderBySlot[slot] not null.");
                    recorderBySlot[slot] = recorder;
                }
            }
        }
        private void ReleaseSlots(Recorder recorder)
        {
            PriroraAssert.Assert(recorder != null, "recorder is null.");
            lock (syncRoot)
            {
                foreach (var slot in recorder.SlotAssignment.Slots)
                {
                    PriroraAssert.Assert(recorderBySlot[slot] == recorder, "m_recorderBySlot[slot] not equal to recorder.");
                    // Only the table is cleared here. recorder.SlotAssignment.Slots keeps its last
                    // value.
                    recorderBySlot[slot] = null;
                }
            }
        }
        private RehearsalSlot[] GetSlotsForChannelBlock(int channelBlockId)
        {
            PriroraAssert.Assert(channelBlockId >= 0, "channelBlockId is not >= 0.");
            // Block 0 means no slots, whatever the channel count.
            if (channelBlockId == 0)
            {
                return noSlots;
            }
            // Block ids start at 1. With 64 channels, block 2 gives firstIndex 64 and copies
            // allSlots[64..127]. When the block runs past the end of allSlots, Array.Copy throws
            // ArgumentException.
            var firstIndex = (channelBlockId - 1) * ChannelCount;
            var slots = new RehearsalSlot[ChannelCount];
            Array.Copy(allSlots, firstIndex, slots, 0, ChannelCount);
            return slots;
        }
        private void OnSampleRateChanged(object sender, EventArgs eventArgs)
        {
            // The sender is cast to RehearseModeClient, because only the client's
            // SampleRateChanged event is hooked to this handler.
            UpdateChannelCount((RehearseModeClient)sender);
        }
        private void OnRecorderAttached(object sender, RecorderEventArgs eventArgs)
        {
            // Errors are traced, not rethrown, so a failure for one recorder does not propagate to
            // whoever raised the event.
            try
            {
                var recorder = eventArgs.Recorder;
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0,
                    "Recorder \"{0}\" attached.", recorder);
                recorder.ChannelBlockIdChanged += OnChannelBlockIdChanged;
                AssignSlots(recorder);
            }
            catch (Exception ex)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0,
                    "Error handling attachment of recorder: {0}.", ex.Message);
            }
        }
        private void OnRecorderDetached(object sender, RecorderEventArgs eventArgs)
        {
            try
            {
                var recorder = eventArgs.Recorder;
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0,
                    "Recorder \"{0}\" detached.", recorder);
                // The handler is unhooked before the slots are released, so a late block id change
                // cannot reassign a recorder that has been removed.
                recorder.ChannelBlockIdChanged -= OnChannelBlockIdChanged;
                ReleaseSlots(recorder);
            }
            catch (Exception ex)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0,
                    "Error handling detachment of recorder: {0}.", ex.Message);
            }
        }
        private void OnChannelBlockIdChanged(object sender, IntValueEventArgs eventArgs)
        {
            try
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0,
                    "Got \"channel block id changed\" {0}.", eventArgs);
                AssignSlots((Recorder)sender);
            }
            catch (Exception ex)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0,
                    "Error handling channel block id change: {0}.", ex.Message);
            }
        }
    }
}
