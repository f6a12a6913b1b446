/*
 * Merges one mix pass's recorded automation into the pending mix data, and produces a new MixPass
 * only when some entity's packet list actually changes. CombinePendingData sizes a new per-entity
 * array by TournamentIndex, looks up each entity's AutomationMode, and passes the entity's
 * existing packet list and the pass data to MergeIntoPacketList, which picks an overwrite, latch
 * or trim strategy. The strategies walk the existing linked packet list with CopyPacketList,
 * SeekPacketList and AddPassPackets. They pass the list by ref so each call resumes where the
 * previous one stopped, and they hand the value in effect at each cut point from one call to the
 * next. PacketListBuilder collects the resulting frames, padding short gaps with the last value
 * and starting a new packet on long gaps, and Build links the packets into a fresh list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Automation;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using DiskConverter = AudioServer.MixPass;
using DockingPaneProvider = AudioServer.AutoPacket;

namespace AudioServer
{
    /// <summary>
    /// Combines the automation data of mix passes into pending data.
    /// </summary>
    internal class MixDataCombiner
    {
        #region Fields

        /// <summary>
        /// Static, so every MixDataCombiner instance and the nested builder write to the same trace
        /// source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixDataCombiner", SourceLevels.Warning);
        /// <summary>
        /// One throttler is shared by all instances and by the nested builder, so error reports
        /// from every merge path are rate-limited together rather than per call site.
        /// </summary>
        private static readonly HotThrottler errorThrottler = new HotThrottler(0.05, 1000u, 0.5);

        #endregion

        #region Methods

        /// <summary>
        /// Computes auto data for the given mix pass and adds it to the pending data.
        /// </summary>
        public DiskConverter CombinePendingData(
            DiskConverter pendingData,
            IReadOnlyDictionary<AutomatedEntity, OptionsToken> autoPacketsByDestination,
            int passStart,
            int passEnd,
            int? sectionStart,
            IReadOnlyDictionary<AutoBlock, AutomationMode> automationModeMap,
            string mixPassName)
        {
            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "CombinePendingData processing MixPass \"{0}\" into \"{1}\", pass start: {2}, pass end: {3}, section start {4}.",
                pendingData.MixPassName,
                mixPassName,
                passStart,
                passEnd,
                sectionStart?.ToString() ?? "null");

            // Start with all the existing pending packets, expand if needed.
            var newPacketLists = pendingData.MixData;
            // The result array must hold every existing list and also any entity whose index lies
            // beyond them; with 3 existing lists and an entity at index 5, the loop below raises
            // the size to 6, and slots 3 and 4 stay null until they are filled.
            int maxTournamentIndex = pendingData.MixData.Count;
            foreach (var kvp in autoPacketsByDestination)
            {
                int tournamentIndex = kvp.Key.TournamentIndex;
                // Index -1 marks an entity without a slot and never grows the array.
                if (tournamentIndex != -1 ? tournamentIndex >= maxTournamentIndex : false)
                {
                    maxTournamentIndex = tournamentIndex + 1;
                }
            }

            DockingPaneProvider[] newData = new DockingPaneProvider[maxTournamentIndex];
            // The existing lists are copied into a fresh array, so this method writes only to the
            // new array and never to pendingData's own list.
            for (int i = 0; i < newPacketLists.Count; i++)
            {
                newData[i] = newPacketLists[i];
            }

            bool anyPacketChanged = false;
            foreach (var kvp in autoPacketsByDestination)
            {
                AutomatedEntity automatable = kvp.Key;
                OptionsToken passData = kvp.Value;
                int tournamentIndex = automatable.TournamentIndex;
                // Entities with index -1 are logged and skipped, so their pass data does not reach
                // the result.
                if (tournamentIndex == -1 || tournamentIndex >= maxTournamentIndex)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "CombinePendingData given automated entity with invalid index {0}",
                        tournamentIndex);

                    continue;
                }

                AutomationMode mode;
                // The error is logged only when the mode is missing and the throttler lets it
                // through; in that case mode becomes Invalid, which falls to the default branch of
                // MergeIntoPacketList and leaves the list unchanged.
                if (!automationModeMap.TryGetValue(automatable.AutoBlock, out mode) && !errorThrottler.ShouldThrottle())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "CombinePendingData failed to find AutomationMode for {0}.", automatable.AutoBlock);
                    mode = AutomationMode.Invalid;
                }

                // An entity without a list yet starts from a single-value list holding its default
                // value, so every strategy always has a list to merge into.
                var oldPacketList = newData[tournamentIndex] ?? new DockingPaneProvider(-1073741824, automatable.GetDefaultValue());
                var newPacketList = MergeIntoPacketList(oldPacketList, passData, passStart, passEnd, sectionStart, mode);
                newData[tournamentIndex] = newPacketList;

                // Change is judged by reference: the strategies return the input instance when
                // they leave it alone and a newly built list otherwise, so an untouched entity
                // never marks the pass as changed.
                if (newPacketList != oldPacketList)
                {
                    anyPacketChanged = true;
                }
            }

            // When nothing changed, the original pendingData is returned as is and the array is
            // discarded; otherwise a new MixPass takes the merged lists and the new pass name,
            // with no date and one more unstored rollback pass than before.
            return anyPacketChanged ? new DiskConverter(newData, mixPassName, default(DateTime?), pendingData.UnstoredRollbackPassCount + 1) : pendingData;
        }

        /// <summary>
        /// Merges the pass packet list into an initialized pending packet list
        /// for a given mix pass and section.
        /// </summary>
        private DockingPaneProvider MergeIntoPacketList(DockingPaneProvider pendingPacketList, OptionsToken mixPassData, int passStart, int passEnd, int? sectionStart, AutomationMode mode)
        {
            // Each branch that makes no change returns the input list itself, and
            // CombinePendingData relies on this for its change test.
            switch (mode)
            {
                case AutomationMode.Safe:
                    // Safe leaves the entity's pending automation untouched.
                    return pendingPacketList;
                case AutomationMode.MixEnd:
                    // MixEnd overwrites from the first pass frame through passEnd; when the last
                    // pass packet is connected, it also drops the pending data after passEnd.
                    return MergeOverwrite(pendingPacketList, mixPassData, passEnd, completePacket: true);
                case AutomationMode.Snap:
                case AutomationMode.Rollback:
                    // Snap and Rollback overwrite the same span but always keep the pending data
                    // after passEnd.
                    return MergeOverwrite(pendingPacketList, mixPassData, passEnd, completePacket: false);
                case AutomationMode.MixFill:
                    // MixFill replaces the whole list with the latched value, whatever the frame
                    // range.
                    return MergeLatch(pendingPacketList, mixPassData);
                case AutomationMode.SectionFill:
                    // SectionFill needs a section start; without one, nothing is written.
                    return sectionStart == null ? pendingPacketList : MergeTrim(pendingPacketList, mixPassData, sectionStart.Value, passEnd);
                default:
                    if (!errorThrottler.ShouldThrottle())
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "MergeIntoPacketList received unsupported AutomationMode: {0}", mode);
                    }

                    return pendingPacketList;
            }
        }

        /// <summary>
        /// Rebuilds the list in three spans: pending frames before the first pass frame, pass
        /// frames through passEnd, then pending frames after passEnd. With a first pass frame of
        /// 100 and passEnd 200, frames below 100 come from pending, frames 100 to 200 come from the
        /// pass (or from pending where the pass is disconnected), and frames from 201 on come from
        /// pending unless completePacket is set and the pass ends connected.
        /// </summary>
        private DockingPaneProvider MergeOverwrite(DockingPaneProvider pendingPacketList, OptionsToken mixPassData, int passEnd, bool completePacket)
        {
            var added = new PacketListBuilder();
            DockingPaneProvider next = pendingPacketList;
            // First throws on an empty sequence, so the pass data must yield at least one packet.
            var firstAdditionalFrame = mixPassData.BatchBuildEmulator().First().FrameCount;
            // With no start frame and no carried value, this copies every pending frame below the
            // first pass frame and reports the value in effect just before it.
            CopyPacketList(added, ref next, null, firstAdditionalFrame, null, out var lastValue);
            // passEnd + 1 makes the limit exclusive, so passEnd itself is still written;
            // afterwards next is positioned on the pending packet that covers the end of the pass.
            AddPassPackets(added, ref next, mixPassData, passEnd + 1, lastValue, out lastValue, out var allConnected);
            if (!(completePacket && allConnected))
            {
                // Resumes the pending list at passEnd + 1 and carries the last value, so any gap
                // before the next pending packet starts with that value.
                CopyPacketList(added, ref next, passEnd + 1, null, lastValue, out lastValue);
            }

            return added.Build();
        }

        /// <summary>
        /// Either replaces the whole list with one value or returns the input untouched; no frames
        /// are copied.
        /// </summary>
        private DockingPaneProvider MergeLatch(DockingPaneProvider pendingPacketList, OptionsToken mixPassData)
        {
            var latchValue = GetLatchValue(mixPassData, out var allConnected);
            // Both a latched value and a connected final packet are required; if the last pass
            // packet is disconnected, the pending list is kept even when earlier packets were
            // connected.
            return latchValue != null && allConnected ? new DockingPaneProvider(-1073741824, latchValue) : pendingPacketList;
        }

        /// <summary>
        /// Writes the latched value over the section from sectionStart through passEnd and keeps
        /// the pending data on both sides. With sectionStart 100 and passEnd 150, pending frames
        /// below 100 are copied, the latch value goes in at 100, and the pending list is skipped to
        /// 151 and copied from there on.
        /// </summary>
        private DockingPaneProvider MergeTrim(DockingPaneProvider pendingPacketList, OptionsToken mixPassData, int sectionStart, int passEnd)
        {
            var latchValue = GetLatchValue(mixPassData, out var allConnected);
            if (latchValue == null || !allConnected || passEnd < sectionStart)
            {
                return pendingPacketList;
            }

            var addedPackets = new PacketListBuilder();
            DockingPaneProvider next = pendingPacketList;
            CopyPacketList(addedPackets, ref next, null, sectionStart, null, out var lastValue);
            // Frames from sectionStart + 1 through passEnd get no explicit values; the builder
            // fills them with this value when the next add lands within its padding slack, and
            // otherwise ends the packet here.
            addedPackets.AddPacket(latchValue, sectionStart);
            // Seeking rather than copying drops the pending frames under the section, and
            // lastValue becomes the pending value at passEnd so it can continue after the section.
            SeekPacketList(ref next, passEnd + 1, lastValue, out lastValue);
            CopyPacketList(addedPackets, ref next, passEnd + 1, null, lastValue, out lastValue);

            return addedPackets.Build();
        }

        /// <summary>
        /// Copies PacketLists to the given packetListBuilder up to the specified time.
        /// </summary>
        private void CopyPacketList(PacketListBuilder builder, ref DockingPaneProvider packetList, int? startFrame, int? endFrame, ValueEventArgs previousValue, out ValueEventArgs lastValue)
        {
            // A carried value only makes sense with a start frame, because without one the copy
            // begins at the head of the list.
            PriroraAssert.Assert(previousValue == null || startFrame.HasValue);
            var next = previousValue;
            bool early = false;
            if (startFrame.HasValue)
            {
                DockingPaneProvider previous = null;
                // Packets that end before startFrame are skipped, and the last one skipped
                // supplies the value in effect just before startFrame.
                while (packetList != null && packetList.EndFrameCount < startFrame)
                {
                    previous = packetList;
                    packetList = packetList.NextPacket;
                }

                if (previous != null)
                {
                    next = previous.LastValue;
                }

                // The packet straddles startFrame, so it is copied from startFrame to its end, or
                // to endFrame - 1 if that comes first; for a packet covering 10 to 30 with
                // startFrame 15 and endFrame 20, frames 15 to 19 are copied. A packet starting
                // exactly at startFrame matches neither branch and is copied whole by the loop
                // below.
                if (packetList != null && packetList.StartFrameCount < startFrame)
                {
                    var copyTo = endFrame.HasValue ? Math.Min(endFrame.Value - 1, packetList.EndFrameCount) : packetList.EndFrameCount;
                    builder.AddPacketRange(packetList.Values, packetList.StartFrameCount, startFrame.Value, copyTo);
                    next = packetList.Values[copyTo - packetList.StartFrameCount];

                    if (copyTo == packetList.EndFrameCount)
                    {
                        packetList = packetList.NextPacket;
                    }
                    else
                    {
                        // endFrame fell inside this packet, so the copy is complete and the
                        // whole-packet pass below is skipped, leaving the list on this packet.
                        early = true;
                    }
                }
                else if (packetList == null || packetList.StartFrameCount > startFrame)
                {
                    // A gap at startFrame: writing the carried value there keeps it in effect
                    // until the next pending packet. With packets at 0-9 and 20-29 and startFrame
                    // 15, the value at frame 9 is written at 15, and the builder pads frames 16 to
                    // 19 with it before frame 20.
                    if (next != null)
                    {
                        builder.AddPacket(next, startFrame.Value);
                    }
                }
            }

            if (!early)
            {
                DockingPaneProvider current = null;
                // Whole packets that end before endFrame are handed over by reference; with no end
                // frame, the rest of the list is copied.
                while (packetList != null && (!endFrame.HasValue || packetList.EndFrameCount < endFrame.Value))
                {
                    builder.AddPackets(packetList.Values, packetList.StartFrameCount);
                    current = packetList;
                    packetList = packetList.NextPacket;
                }

                if (current != null)
                {
                    next = current.LastValue;
                }

                // Copy Ahead
                if (endFrame.HasValue)
                {
                    // The first packet not copied whole may still start before endFrame; its
                    // frames up to endFrame - 1 are copied, and the list is left on it so a later
                    // call can resume there.
                    int copyTo = endFrame.Value;
                    if (packetList != null && packetList.StartFrameCount < copyTo)
                    {
                        int copyFrom = packetList.StartFrameCount;
                        builder.AddPacketRange(packetList.Values, copyFrom, copyFrom, copyTo - 1);
                        next = packetList.Values[copyTo - packetList.StartFrameCount - 1];
                    }
                }
            }

            // lastValue is the value at the last frame copied, or the carried value when nothing
            // was copied.
            lastValue = next;
        }

        /// <summary>
        /// Advances the packet list to the given time and outputs the value in effect there.
        /// </summary>
        private void SeekPacketList(ref DockingPaneProvider packetList, int? seekFrame, ValueEventArgs previousValue, out ValueEventArgs lastValue)
        {
            // Nothing is written; the list advances the same way CopyPacketList advances it, so a
            // following copy resumes at seekFrame.
            ValueEventArgs seeked = previousValue;
            DockingPaneProvider previous = null;
            // With no seek frame, the whole list is consumed and the result is its final value.
            while (packetList != null && (!seekFrame.HasValue || packetList.EndFrameCount < seekFrame.Value))
            {
                previous = packetList;
                packetList = packetList.NextPacket;
            }

            if (previous != null)
            {
                seeked = previous.LastValue;
            }

            if (seekFrame.HasValue)
            {
                int seekTo = seekFrame.Value;
                // A packet straddling seekFrame gives the value at seekFrame - 1; for a packet
                // covering 100 to 200 with seekFrame 151, that is the entry at index 50.
                if (packetList != null && packetList.StartFrameCount < seekTo)
                {
                    seeked = packetList.Values[seekTo - packetList.StartFrameCount - 1];
                }
            }

            lastValue = seeked;
        }


        /// <summary>
        /// Adds the packets from the packet list + value range limit to the packet list builder, outputs last added value.
        /// </summary>
        private void AddPassPackets(PacketListBuilder builder, ref DockingPaneProvider packetList, OptionsToken mixPassData, int frameLimit, ValueEventArgs previousValue, out ValueEventArgs lastValue, out bool lastConnected)
        {
            // previousPacket tracks the pending value in effect rather than the pass value, so
            // disconnected pass packets fall back to the pending data.
            ValueEventArgs previousPacket = previousValue;
            var previousConnected = false;
            var packetEnumerator = mixPassData.BatchBuildEmulator().GetEnumerator();
            // limitHit starts true when the pass is empty or its first packet is already at or
            // past frameLimit; then nothing is added, and the outputs are the carried value and
            // false.
            bool limitHit = !packetEnumerator.MoveNext();
            var packetUpdate = limitHit ? default(OptionsToken.FileTree) : packetEnumerator.Current;
            limitHit |= packetUpdate.FrameCount >= frameLimit;
            while (!limitHit)
            {
                // A packet for which ConnectionManager.AddCommand returns true is written as the
                // pending value instead of its own, and it marks the run as not connected.
                if (ConnectionManager.AddCommand(packetUpdate.Value))
                {
                    previousConnected = false;
                    builder.AddPacket(previousPacket, packetUpdate.FrameCount);
                }
                else
                {
                    previousConnected = true;
                    builder.AddPacket(packetUpdate.Value, packetUpdate.FrameCount);
                }

                int previousFrame = packetUpdate.FrameCount;

                limitHit = !packetEnumerator.MoveNext();
                // copyTo is the exclusive end of the span this packet covers: the next packet's
                // frame, or frameLimit when this is the last packet below the limit.
                int copyTo = 0;
                if (limitHit)
                {
                    copyTo = frameLimit;
                }
                else
                {
                    packetUpdate = packetEnumerator.Current;
                    if (packetUpdate.FrameCount < frameLimit)
                    {
                        copyTo = packetUpdate.FrameCount;
                    }
                    else
                    {
                        copyTo = frameLimit;
                        limitHit = true;
                    }
                }

                if (copyTo > previousFrame)
                {
                    // In a connected span the pass value carries forward through the builder's
                    // padding, so the pending list is only skipped, and previousPacket is updated
                    // to the pending value at copyTo - 1.
                    if (previousConnected)
                    {
                        SeekPacketList(ref packetList, copyTo, previousPacket, out previousPacket);
                    }
                    else if (copyTo > previousFrame + 1)
                    {
                        CopyPacketList(builder, ref packetList, previousFrame + 1, copyTo, previousPacket, out previousPacket);
                    }
                }
            }

            packetEnumerator.Dispose();
            lastValue = previousPacket;
            // lastConnected reflects only the final packet written, and MergeOverwrite uses it to
            // decide whether the pending data after the pass survives.
            lastConnected = previousConnected;
        }

        /// <summary>
        /// Returns the last packet before the time limit, the last packet before a packet that is not connected,
        /// or the last packet if all are connected.
        /// </summary>
        private ValueEventArgs GetLatchValue(OptionsToken mixPassData, out bool lastConnected, int? frameLimit = null)
        {
            // Starts as null, so a pass with no connected packet yields null, and both callers
            // then leave the list unchanged.
            ValueEventArgs previousPacket = null;
            var previousConnected = false;
            foreach (var packet in mixPassData.BatchBuildEmulator())
            {
                if (frameLimit.HasValue && packet.FrameCount >= frameLimit.Value)
                {
                    break;
                }

                // A disconnected packet resets the flag but keeps the earlier connected value, so
                // the result is the last connected value, and lastConnected tells whether the
                // final packet itself was connected.
                if (ConnectionManager.AddCommand(packet.Value))
                {
                    previousConnected = false;
                }
                else
                {
                    previousConnected = true;
                    previousPacket = packet.Value;
                }
            }

            lastConnected = previousConnected;
            return previousPacket;
        }

        #endregion

        /// <summary>
        /// Implementation detail for creating a PacketList.
        /// </summary>
        private class PacketListBuilder
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="PacketListBuilder"/> class.
            /// </summary>
            public PacketListBuilder()
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// Flushes the open packet and returns the head of the linked list, or null when
            /// nothing was added.
            /// </summary>
            public DockingPaneProvider Build()
            {
                FlushPendingData();
                return firstPacket;
            }

            /// <summary>
            /// Adds the given packet to the internal list, padding through the time range for any frames between the
            /// last packet and this one.
            /// </summary>
            /// <param name="value">The packet to add at the specified time.</param>
            /// <param name="frameCount">The frame count to add the packet at.</param>
            public void AddPacket(ValueEventArgs value, int frameCount)
            {
                // A jump of more than 10 frames, or a large accumulation, closes the current
                // packet first, so this value starts a new one.
                FlushIfNeeded(frameCount);

                // The first value of a packet is only cached in valueLast; it moves into
                // accumulatedValues when a second add arrives.
                if (!hasPendingData)
                {
                    valueLast = value;
                    startFrame = frameCount;
                    hasPendingData = true;
                }
                else
                {
                    AddCachedValues();
                    // Frames between the previous add and this one repeat the last accumulated
                    // value; callers must add in rising frame order, because padding only fills
                    // forward.
                    PadAccumulatedValuesToTime(frameCount - 1);
                    accumulatedValues.Add(value);
                }

                lastFrame = frameCount;
            }

            /// <summary>
            /// Adds the given packets to the internal list at the indicated frame count.
            /// </summary>
            /// <param name="values">The packets to add.</param>
            /// <param name="frameCount">The initial frame count to add the packets at.</param>
            public void AddPackets(IList<ValueEventArgs> values, int frameCount)
            {
                FlushIfNeeded(frameCount);

                if (!hasPendingData)
                {
                    // The caller's list is kept by reference and copied only when another add
                    // arrives or at flush, so a list that forms a packet alone is copied just
                    // once.
                    valueEnumerable = values;
                    startFrame = frameCount;
                    hasPendingData = true;
                }
                else
                {
                    AddCachedValues();
                    PadAccumulatedValuesToTime(frameCount - 1);
                    accumulatedValues.AddRange(values);
                }

                // lastFrame is the frame of the final value; an empty list leaves it one frame
                // before frameCount.
                lastFrame = frameCount + values.Count - 1;
            }

            /// <summary>
            /// Adds the given packets to the internal list at the indicated frame count.
            /// </summary>
            public void AddPacketRange(IList<ValueEventArgs> values, int valuesStartFrame, int fromFrame, int toFrame)
            {
                // A range that covers the whole list goes to AddPackets, so it can be cached by
                // reference instead of copied value by value.
                if (fromFrame == valuesStartFrame && toFrame == fromFrame + values.Count - 1)
                {
                    AddPackets(values, valuesStartFrame);
                    return;
                }

                FlushIfNeeded(fromFrame);

                // Unlike the other adds, a partial range is copied straight into accumulatedValues
                // and leaves nothing cached.
                if (!hasPendingData)
                {
                    startFrame = fromFrame;
                    hasPendingData = true;
                }
                else
                {
                    AddCachedValues();
                    PadAccumulatedValuesToTime(fromFrame - 1);
                }

                int newFrames = toFrame - fromFrame + 1;
                // Grows the capacity once, to twice the needed size, instead of letting the loop
                // reallocate again and again.
                if (accumulatedValues.Capacity - accumulatedValues.Count < newFrames)
                {
                    accumulatedValues.Capacity = (accumulatedValues.Count + newFrames) * 2;
                }

                // values is indexed relative to valuesStartFrame; with values starting at 10,
                // fromFrame 15 and toFrame 19, entries 5 to 9 are added.
                for (int i = fromFrame; i <= toFrame; i++)
                {
                    accumulatedValues.Add(values[i - valuesStartFrame]);
                }

                lastFrame = toFrame;
            }

            private void FlushIfNeeded(int frameCount)
            {
                bool update = false;
                // With lastFrame 40, an add at 50 is padded into the same packet, while an add at
                // 51 starts a new packet; a packet is also closed once it holds more than 2500
                // values.
                if (hasPendingData)
                {
                    // Arbitrary slack number for ensuring the list array isn't too wasteful.
                    // This is not ideal for lists that repeat the same value over and over since we would be splitting into chunks at arbitrary intervals.
                    if (frameCount > lastFrame + 10 || accumulatedValues.Count > 2500)
                    {
                        update = true;
                    }
                }

                if (update)
                {
                    FlushPendingData();
                }
            }

            /// <summary>
            /// Fills in any frames between our last frame and this one for the packet list, using the given time.
            /// </summary>
            /// <param name="frameCount">The frame to pad through.</param>
            private void PadAccumulatedValuesToTime(int frameCount)
            {
                // Padding needs a last accumulated value; AddCachedValues runs before each call to
                // move a cached first value into place.
                if (!hasPendingData || accumulatedValues.Count == 0)
                {
                    if (!errorThrottler.ShouldThrottle())
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "PacketListBuilder.PadAccumulatedValuesToTime called but there are no accumulated values to pad.");
                    }

                    return;
                }

                var nextValue = accumulatedValues[accumulatedValues.Count - 1];
                for (int i = lastFrame + 1; i <= frameCount; i++)
                {
                    accumulatedValues.Add(nextValue);
                }
            }

            /// <summary>
            /// Add in the last packet list packet that was started before start frame
            /// </summary>
            private void AddCachedValues()
            {
                // Does work only while the open packet has nothing accumulated, which is right
                // after its first add; later calls return at once.
                if (!hasPendingData || accumulatedValues.Count != 0)
                {
                    return;
                }

                if (valueLast != null)
                {
                    accumulatedValues.Add(valueLast);
                    valueLast = null;
                }
                else if (valueEnumerable != null)
                {
                    accumulatedValues.AddRange(valueEnumerable);
                    valueEnumerable = null;
                }
            }

            /// <summary>
            /// Combines all of the accumulated frames into one packet and adds it to the packet list,
            /// resetting the count for accumulating additional frames into the next packet.
            /// </summary>
            private void FlushPendingData()
            {
                if (!hasPendingData)
                {
                    return;
                }

                // The adds leave at most one of these three sources filled: a cached value, a
                // cached list, or the accumulated values, so the order of the checks does not
                // change the result.
                DockingPaneProvider condensedPacket = null;
                if (accumulatedValues.Count > 0)
                {
                    condensedPacket = new DockingPaneProvider(startFrame, accumulatedValues.ToArray());
                    accumulatedValues.Clear();
                }

                if (valueLast != null)
                {
                    condensedPacket = new DockingPaneProvider(startFrame, valueLast);
                    valueLast = null;
                }

                if (valueEnumerable != null)
                {
                    condensedPacket = new DockingPaneProvider(startFrame, valueEnumerable.ToArray());
                    valueEnumerable = null;
                }

                if (condensedPacket != null)
                {
                    AppendPacket(condensedPacket);
                }
                else
                {
                    // Reached when a packet was opened with nothing in it, such as a first add of
                    // a null value; nothing is appended in that case.
                    PriroraAssert.Assert(false, "MixDataCombiner.PacketListBuilder.FlushPendingData has null packet.");
                }

                // Reset so that the next add opens a new packet.
                hasPendingData = false;
                startFrame = 0;
                lastFrame = 0;
            }

            /// <summary>
            /// Adds the given packet to the linked list.
            /// </summary>
            private void AppendPacket(DockingPaneProvider packet)
            {
                // Links the new packet after the current tail; the first packet becomes the head
                // that Build returns.
                if (lastPacket != null)
                {
                    lastPacket.SetNextPacket(packet);
                }
                else
                {
                    firstPacket = packet;
                }

                lastPacket = packet;
            }
            #endregion

            #region Fields

            /// <summary>
            /// Per-frame values of the open packet, starting at startFrame, once it has received
            /// more than one add or a partial range.
            /// </summary>
            private readonly List<ValueEventArgs> accumulatedValues = new List<ValueEventArgs>();
            /// <summary>
            /// Head and tail of the linked list built so far.
            /// </summary>
            private DockingPaneProvider firstPacket;
            private DockingPaneProvider lastPacket;
            /// <summary>
            /// True while a packet is open and not yet flushed.
            /// </summary>
            private bool hasPendingData;
            /// <summary>
            /// Frame of the first value in the open packet.
            /// </summary>
            private int startFrame;
            /// <summary>
            /// Frame of the last value added to the open packet, used to decide padding and when to
            /// start a new packet.
            /// </summary>
            private int lastFrame;

            /// <summary>
            /// We cache either a list by itself, or a single value like this. The first time
            /// we are called, we cache the next thing in one of these variables, and check it every
            /// time thereafter, such that after we've been called at least once single values
            /// are stored in valueLast and lists are stored by reference directly in valueEnumerable.
            /// </summary>
            private IList<ValueEventArgs> valueEnumerable;
            private ValueEventArgs valueLast;
            #endregion
        }
    }
}
