using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Automation;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  /// <summary>
  /// Class used for combining pending data.
  /// </summary>
  internal class TemplateToken
  {
    /// <summary>
    /// Accumulates values into a singly linked chain of EmulatorToken packets, one value per frame,
    /// starting a new packet when frames jump ahead or a packet grows too large.
    /// </summary>
    private class PacketListBuilder
    {
      /// <summary>
      /// Once the accumulated list holds more than this many values, the next add first flushes it
      /// into a packet of its own.
      /// </summary>
      private const int PacketSizeLimit = 2500;

      private EmulatorToken headPacket;
      private EmulatorToken tailPacket;
      private bool hasPending;
      private int startFrame;
      private int lastFrame;
      /// <summary>
      /// A caller's list is kept by reference until a second add copies it into previousOutput, so
      /// a single AddValues call allocates no new list.
      /// </summary>
      private IList<ValueEventArgs> pendingValues;
      private ValueEventArgs pendingValue;

      private readonly List<ValueEventArgs> previousOutput =
        new List<ValueEventArgs>();

      public PacketListBuilder()
      {
      }

      /// <summary>
      /// Closes this scope and returns the list of packets.
      /// </summary>
      /// <returns>A packet list containing the events added to this scope.
      /// </returns>
      public EmulatorToken Close()
      {
        // A value still pending must be turned into a packet before returning, or the last values
        // added would be lost.
        FlushPendingData();
        return headPacket;
      }

      /// <summary>
      /// Increment scope by one (1) value.
      /// </summary>
      /// <param name="value">Type of event.</param>
      /// <param name="frameCount">Frame count.</param>
      public void AddValue(
        ValueEventArgs value, int frameCount)
      {
        // This must run before hasPending is checked, because a flush resets hasPending and the
        // value then starts a fresh packet.
        FlushIfOutOfOrder(frameCount);

        if (!hasPending)
        {
          pendingValue = value;
          startFrame = frameCount;
          hasPending = true;
        }
        else
        {
          // Pending single values are moved into previousOutput first, so the padding below has a
          // last value to repeat.
          AddPendingFirstValue();
          // Fills frames lastFrame+1 through frameCount-1 with the last value; e.g. lastFrame 10
          // and frameCount 13 repeats the value at 11 and 12, so the new value lands on 13.
          PadAccumulatedValuesToTime(frameCount - 1);
          previousOutput.Add(value);
        }

        lastFrame = frameCount;
      }

      /// <summary>
      /// Append a list of value event args to this stub.
      /// </summary>
      /// <param name="values">Value event args to be appended.</param>
      /// <param name="frameCount">Frame count at start of value event
      /// args.</param>
      public void AddValues(
        IList<ValueEventArgs> values, int frameCount)
      {
        FlushIfOutOfOrder(frameCount);

        if (!hasPending)
        {
          // Base stub off of incoming collection.
          pendingValues = values;
          startFrame = frameCount;
          hasPending = true;
        }
        else
        {
          // Add more values to existing stub.
          AddPendingFirstValue();
          PadAccumulatedValuesToTime(frameCount - 1);
          previousOutput.AddRange(values);
        }

        // A list starting at frame 20 with 5 values covers frames 20 through 24.
        lastFrame = frameCount + values.Count - 1;
      }

      /// <summary>
      /// Append a list of value event args to this stub.
      /// </summary>
      /// <param name="values">Value event args to be appended.</param>
      /// <param name="valuesStartFrame">Frame count at start of value event
      /// args.</param>
      /// <param name="sectionStart">Frame count at start of the section of
      /// value event args to add.</param>
      /// <param name="sectionEnd">Frame count at end of the section of value
      /// event args to add.</param>
      public void AddValues(
        IList<ValueEventArgs> values, int valuesStartFrame, int sectionStart,
        int sectionEnd)
      {
        // Shortcuts!
        if (sectionStart == valuesStartFrame &&
          sectionEnd == sectionStart + values.Count - 1)
        {
          AddValues(values, valuesStartFrame);
          return;
        }

        FlushIfOutOfOrder(sectionStart);

        if (!hasPending)
        {
          // Base stub off of incoming collection.
          startFrame = sectionStart;
          hasPending = true;
        }
        else
        {
          // Add more values to existing stub.
          AddPendingFirstValue();
          // This pads up to the frame just before the section, so index 0 of the copy lines up
          // with sectionStart.
          PadAccumulatedValuesToTime(sectionStart - 1);
        }

        int totalSize = sectionEnd - sectionStart + 1;

        if (previousOutput.Capacity - previousOutput.Count < totalSize)
        {
          // Perform one resize to increase space as opposed to adding a single
          // message at a time.  * 2 to avoid constant resizing.
          previousOutput.Capacity = (previousOutput.Count + totalSize) * 2;
        }

        for (int i = sectionStart; i <= sectionEnd; ++i)
        {
          // Maps a frame to an index in values; sectionStart must be at or after valuesStartFrame,
          // and sectionEnd must fall inside the list.
          previousOutput.Add(values[i - valuesStartFrame]);
        }

        lastFrame = sectionEnd;
      }

      /// <summary>
      /// Clear the packet's the stub if it's out of order.
      /// </summary>
      /// <param name="frameCount">Frame count of the value the stub is being
      /// asked to store.</param>
      private void FlushIfOutOfOrder(int frameCount)
      {
        bool firstPacket = false;

        if (hasPending)
        {
          // Start a new packet if the stub's value is too far back or we've
          // accumulated too many values (let's not just let the array grow
          // indefinitely, even if it does grow and shrink back down).
          if (frameCount > lastFrame + 10 ||
            previousOutput.Count > PacketSizeLimit)
          {
            firstPacket = true;
          }
        }

        if (firstPacket)
        {
          FlushPendingData();
        }
      }

      /// <summary>
      /// Pads the list of accumulated values with repeats of the last value
      /// seen to get us to the desired time in terms of number of values.
      /// </summary>
      /// <param name="frameCount">Frame count to pad the list of accumulated
      /// values to.</param>
      private void PadAccumulatedValuesToTime(int frameCount)
      {
        // Padding needs a last value to repeat, so it is skipped when nothing has been moved into
        // previousOutput yet.
        if (!hasPending || previousOutput.Count == 0)
        {
          if (!throttler.ShouldThrottle())
          {
            traceSource.TraceEvent(
              TraceEventType.Error, 0,
              "PacketListBuilder.PadAccumulatedValuesToTime called but " +
              "there are no accumulated values to pad.");
          }
        }
        else
        {
          ValueEventArgs lastValue =
            previousOutput[previousOutput.Count - 1];
          // Does nothing when frameCount is at or before lastFrame.
          for (int i = lastFrame + 1; i <= frameCount; ++i)
          {
            previousOutput.Add(lastValue);
          }
        }
      }

      /// <summary>
      /// Add a first packet value to the accumulator, if there's none
      /// present and there's some pending value available to add.
      /// </summary>
      private void AddPendingFirstValue()
      {
        if (hasPending && previousOutput.Count == 0)
        {
          if (pendingValue != null)
          {
            previousOutput.Add(pendingValue);
            pendingValue = null;
          }
          else if (pendingValues != null)
          {
            previousOutput.AddRange(pendingValues);
            pendingValues = null;
          }
        }
      }

      /// <summary>
      /// Closes the most recent packet, locking its values and creating a new
      /// packet to continue accumulating into.
      /// </summary>
      private void FlushPendingData()
      {
        if (hasPending)
        {
          EmulatorToken newPacket = null;

          // At most one of these three sources holds data here, since AddPendingFirstValue clears
          // the pending fields when it moves them into previousOutput.
          if (previousOutput.Count > 0)
          {
            newPacket = new EmulatorToken(
              startFrame, previousOutput.ToArray());
            previousOutput.Clear();
          }

          if (pendingValue != null)
          {
            newPacket = new EmulatorToken(startFrame, pendingValue);
            pendingValue = null;
          }

          if (pendingValues != null)
          {
            newPacket = new EmulatorToken(
              startFrame, pendingValues.ToArray());
            pendingValues = null;
          }

          if (newPacket != null)
          {
            AddOutputPacket(newPacket);
          }
          else
          {
            PriroraAssert.Assert(
              false, "MixDataCombiner.PacketListBuilder.FlushPendingData has null packet.");
          }
        }

        // These are reset even when nothing was pending, so the next add always starts a new
        // packet.
        hasPending = false;
        startFrame = 0;
        lastFrame = 0;
      }

      /// <summary>
      /// Adds a packet to the list of output packets.
      /// </summary>
      /// <param name="packet">Packet to add to the list of output
      /// packets.</param>
      private void AddOutputPacket(EmulatorToken packet)
      {
        // Links the new packet after the current tail, so packets keep the order in which they
        // were flushed.
        if (tailPacket != null)
        {
          tailPacket.ChangeVector(packet);
        }
        else
        {
          headPacket = packet;
        }

        tailPacket = packet;
      }
    }

    /// <summary>
    /// This is a start frame far before any real frame, used for packets that hold one value from
    /// the start of time.
    /// </summary>
    private const int DefaultPacketStartFrame = -1073741824;

    private static readonly SeverityTraceSource traceSource =
      new SeverityTraceSource(
        "MixDataCombiner", SourceLevels.Warning);

    private static readonly HotThrottler throttler =
      new HotThrottler(
        0.05, 1000, 0.5);

    /// <summary>
    /// Returns a new ToolboxQueue only when at least one entity's packet list changed; otherwise it
    /// returns pendingMixPass itself.
    /// </summary>
    public ToolboxQueue BuildAssistant(
      ToolboxQueue pendingMixPass,
      IReadOnlyDictionary<AutomatedEntity, NetworkLoader> pendingData,
      int passStart,
      int passEnd,
      int? sectionStart,
      IReadOnlyDictionary<AutoBlock, AutomationMode> automationModes,
      string newMixPassName)
    {
      traceSource.TraceEvent(
        TraceEventType.Information, 0,
        "CombinePendingData processing MixPass \"{0}\" into \"{1}\", pass start: {2}, pass end: {3}, section start {4}.",
        pendingMixPass.MixPassName, newMixPassName, passStart, passEnd,
        sectionStart != null ? sectionStart.ToString() : "null");

      // Figure out how large our new packet-lists should be.
      var existingPacketLists = pendingMixPass.ClearView;
      int listSize = pendingMixPass.ClearView.Count;

      foreach (
        KeyValuePair<AutomatedEntity, NetworkLoader> pair in pendingData)
      {
        int tournamentIndex = pair.Key.TournamentIndex;

        // The array grows to fit the highest valid entity index; an index of -1 is skipped.
        if (tournamentIndex != -1 && tournamentIndex >= listSize)
        {
          listSize = tournamentIndex + 1;
        }
      }

      var newPacketLists = new EmulatorToken[listSize];

      for (int i = 0; i < existingPacketLists.Count; ++i)
      {
        newPacketLists[i] = existingPacketLists[i];
      }

      // If anything changed, we'll need to make a new PendingMixPass.
      bool instanceChanged = false;

      foreach (
        KeyValuePair<AutomatedEntity, NetworkLoader> pair in pendingData)
      {
        AutomatedEntity pluginBase = pair.Key;
        NetworkLoader values = pair.Value;

        int tournamentIndex = pluginBase.TournamentIndex;
        if (tournamentIndex == -1 || tournamentIndex >= listSize)
        {
          traceSource.TraceEvent(
            TraceEventType.Error, 0,
            "CombinePendingData given automated entity with invalid index {0}",
            tournamentIndex);
          continue;
        }

        AutomationMode nextAction;

        // When the mode is missing, it falls back to Hold; the error is logged only when not
        // throttled.
        if (automationModes.TryGetValue(pluginBase.AutoBlock, out nextAction) == false)
        {
          if (throttler.ShouldThrottle() == false)
          {
            traceSource.TraceEvent(
              TraceEventType.Error, 0, "CombinePendingData failed to find AutomationMode for {0}.",
              pluginBase.AutoBlock);
          }
          nextAction = AutomationMode.Hold;
        }

        EmulatorToken oldPacket = newPacketLists[tournamentIndex];

        // An entity without a list starts from a single default-value packet.
        if (oldPacket == null)
        {
          // Hopefully start time of this packet list will be replaced in
          // MergeIntoPacketList.  Otherwise it will be processed first, which
          // isn't really the behavior anyone expects.
          oldPacket = new EmulatorToken(
            DefaultPacketStartFrame, pluginBase.GetDefaultValue());
        }

        EmulatorToken newPacket = MergeIntoPacketList(
          oldPacket, values, passStart,
          passEnd, sectionStart, nextAction);
        newPacketLists[tournamentIndex] = newPacket;
        
        // This compares references: merge paths that change nothing return the parent packet
        // itself.
        if (newPacket != oldPacket)
        {
          instanceChanged = true;
        }
      }

      if (instanceChanged)
      {
        return new ToolboxQueue(
          newPacketLists, newMixPassName, null,
          pendingMixPass.UnstoredRollbackPassCount + 1);
      }
      
      return pendingMixPass;
    }

    private EmulatorToken MergeIntoPacketList(
      EmulatorToken parentPacket, NetworkLoader values, int passStart,
      int passEnd, int? sectionStart,
      AutomationMode mode)
    {
      EmulatorToken packetList;

      switch (mode)
      {
      case AutomationMode.Last:
        // Parent packet will just repeat.
        packetList = parentPacket;
        break;
      case AutomationMode.Constant:
        // Constant mode does not restore parent values after passEnd when the pass ended on a
        // written value, so that value carries on.
        packetList = WriteValues(parentPacket, values, passEnd, padToEdit: true);
        break;
      case AutomationMode.Dynamic:
      case AutomationMode.Synchronized:
        packetList = WriteValues(parentPacket, values, passEnd, padToEdit: false);
        break;
      case AutomationMode.Deferred:
        packetList = ReplaceWithLastValue(parentPacket, values);
        break;
      case AutomationMode.Integral:
        packetList = sectionStart != null ?
          TrimSection(parentPacket, values, (int)sectionStart, passEnd) :
          parentPacket;
        break;
      default:
        if (throttler.ShouldThrottle() == false)
        {
          traceSource.TraceEvent(
            TraceEventType.Error, 0, "MergeIntoPacketList received unsupported AutomationMode: {0}",
            mode);
        }

        packetList = parentPacket;
        break;
      }

      return packetList;
    }

    private EmulatorToken WriteValues(
      EmulatorToken parentPacket, NetworkLoader values, int passEnd, bool padToEdit)
    {
      var builder = new PacketListBuilder();

      // Add to the new packet list.
      EmulatorToken nextPacket = parentPacket;

      // First() throws when values has no entries, so Constant and Dynamic modes need at least one
      // pending value.
      int nextPacketStart =
        values.ClosePartition().First().FrameCount;

      ValueEventArgs hold;
      // Copies the parent values before the first written frame into the builder.
      DeleteValues(
        builder, ref nextPacket, null, nextPacketStart, null, out hold);

      bool startedPacket;
      // passEnd + 1 is exclusive, so values up to and including passEnd are written.
      AddAutomationValues(
        builder, ref nextPacket, values, passEnd + 1, hold, out hold,
        out startedPacket);

      if (!(padToEdit && startedPacket))
      {
        // Restores parent values from passEnd + 1 onward, starting with the held value.
        DeleteValues(
          builder, ref nextPacket, passEnd + 1, null, hold, out hold);
      }

      return builder.Close();
    }

    private EmulatorToken ReplaceWithLastValue(
      EmulatorToken parentPacket, NetworkLoader values)
    {
      bool changed;
      ValueEventArgs valueEventArgs = FindLastChangedValue(values, out changed);

      // Replaces the whole list with one value only when the last pending value was a real value
      // and not a marker.
      if (valueEventArgs != null && changed)
      {
        return new EmulatorToken(
          DefaultPacketStartFrame, valueEventArgs);
      }

      return parentPacket;
    }

    private EmulatorToken TrimSection(
      EmulatorToken parentPacket, NetworkLoader values, int sectionStart, int passEnd)
    {
      // If we have no values to add or the current knot is before our range do
      // not do anything.
      bool changed;
      ValueEventArgs valueEventArgs = FindLastChangedValue(values, out changed);

      // Nothing changes when the section would end before it starts.
      if (valueEventArgs == null || changed == false || passEnd < sectionStart)
      {
        return parentPacket;
      }

      var builder = new PacketListBuilder();

      // Add to the new packet list.
      EmulatorToken nextPacket = parentPacket;

      ValueEventArgs nowPendingData;
      DeleteValues(
        builder, ref nextPacket, null, sectionStart, null, out nowPendingData);

      // Now add in our replacement value.
      builder.AddValue(valueEventArgs, sectionStart);

      // Skips the parent packets covered by the section so only the value in effect at passEnd
      // carries forward.
      SkipPackets(ref nextPacket, passEnd + 1, nowPendingData, out nowPendingData);

      DeleteValues(
        builder, ref nextPacket, passEnd + 1, null, nowPendingData, out nowPendingData);

      return builder.Close();
    }

    /// <summary>
    /// Delete values from the current packet list.
    /// </summary>
    /// <param name="builder">Packet list we're adding into.</param>
    /// <param name="packet">Packet to delete portions of,
    /// takes ownership of passed object.</param>
    /// <param name="firstFrame">Starting frame for the knot we wish to delete
    /// (inclusive).</param>
    /// <param name="lastFrame">Ending frame for the region we wish to
    /// delete (exclusive).  Null means delete all values to the end.</param>
    /// <param name="fallbackValue">Fallback value if packet list is empty.</param>
    /// <param name="lastValue">The last value from a deleted packet
    /// or the fallback value if all packets are deleted.</param>
    private void DeleteValues(
      PacketListBuilder builder, ref EmulatorToken packet,
      int? firstFrame, int? lastFrame,
      ValueEventArgs fallbackValue, out ValueEventArgs lastValue)
    {
      // A fallback value is only used when writing at a start frame, so it must come with
      // firstFrame.
      PriroraAssert.Assert(
        fallbackValue == null || firstFrame != null);
      ValueEventArgs pendingData = fallbackValue;

      bool startedPacket = false;

      if (firstFrame != null)
      {
        // Skip past any packets wholly before the start frame.
        EmulatorToken previousPacket = null;

        while (packet != null &&
          packet.FreeCondition < firstFrame)
        {
          previousPacket = packet;
          packet = packet.NextPacket;
        }

        if (previousPacket != null)
        {
          // The value of the last packet wholly before firstFrame becomes the value carried into
          // the gap.
          pendingData = previousPacket.JoinCommand;
        }

        // packet straddles the first frame
        if (packet != null &&
          packet.StartFrameCount < firstFrame)
        {
          int sectionEnd = lastFrame != null ?
            Math.Min((int)lastFrame - 1, packet.FreeCondition) :
            packet.FreeCondition;

          // save off the values before we truncate it
          builder.AddValues(
            packet.ConnectEmulator, packet.StartFrameCount, (int)firstFrame,
            sectionEnd);

          // Records the value at the truncation point, which becomes the held value for what
          // follows.
          pendingData =
            packet.ConnectEmulator[
              sectionEnd - packet.StartFrameCount];

          if (sectionEnd == packet.FreeCondition)
          {
            packet = packet.NextPacket;
          }
          else
          {
            // we've already added our values to a new packet
            startedPacket = true;
          }
        }
        else if (packet == null ||
          packet.StartFrameCount > firstFrame)
        {
          if (pendingData != null)
          {
            // Fills the gap at firstFrame with the held value so the frame is not left without a
            // value.
            builder.AddValue(pendingData, (int)firstFrame);
          }
        }
      }

      // Remove those that are post the start frame.
      // The outer if statement will pass if a packet straddles firstFrame.
      if (!startedPacket)
      {
        EmulatorToken toRemove = null;

        while (packet != null &&
          (lastFrame == null || packet.FreeCondition < lastFrame))
        {
          builder.AddValues(
            packet.ConnectEmulator, packet.StartFrameCount);
          toRemove = packet;
          packet = packet.NextPacket;
        }

        if (toRemove != null)
        {
          pendingData = toRemove.JoinCommand;
        }

        // packet straddles the last frame
        if (lastFrame != null)
        {
          int endFrame = (int)lastFrame;

          if (packet != null &&
            packet.StartFrameCount < endFrame)
          {
            int firstValueToAdd = packet.StartFrameCount;
            builder.AddValues(
              packet.ConnectEmulator, firstValueToAdd, firstValueToAdd, endFrame - 1);

            // The held value is the one at lastFrame - 1, the last frame copied.
            pendingData =
              packet.ConnectEmulator[
                endFrame - packet.StartFrameCount - 1];
          }
        }
      }

      lastValue = pendingData;
    }

    /// <summary>
    /// Closes stale packets and then returns the last value removed, if any.
    /// </summary>
    /// <param name="packet">The packet list to clean out.</param>
    /// <param name="lastFrame">The maximum age to leave on a packet.
    /// If null, will clean out all packets.</param>
    /// <param name="fallbackValue">Fallback value, return this if all packets
    /// are cleared out.</param>
    /// <param name="lastValue">The latest value that was cleared out.
    /// May be null if nothing is cleared out.</param>
    private void SkipPackets(
      ref EmulatorToken packet, int? lastFrame,
      ValueEventArgs fallbackValue, out ValueEventArgs lastValue)
    {
      var outValueEventArgs = fallbackValue;
      EmulatorToken toRemove = null;

      while (packet != null &&
        (lastFrame == null || packet.FreeCondition < lastFrame))
      {
        toRemove = packet;
        packet = packet.NextPacket;
      }

      if (toRemove != null)
      {
        outValueEventArgs = toRemove.JoinCommand;
      }

      // packet straddles the last frame
      if (lastFrame != null)
      {
        int endFrame = (int)lastFrame;

        if (packet != null &&
          packet.StartFrameCount < endFrame)
        {
          // The value in effect just before lastFrame is the one carried forward.
          outValueEventArgs =
            packet.ConnectEmulator[
              endFrame - packet.StartFrameCount - 1];
        }
      }

      lastValue = outValueEventArgs;
    }

    private void AddAutomationValues(
      PacketListBuilder builder, ref EmulatorToken packet, NetworkLoader values,
      int endFrame, ValueEventArgs fallbackValue,
      out ValueEventArgs lastValue, out bool packetStarted)
    {
      // Hold the pending value and its time based age.
      ValueEventArgs outValueEventArgs = fallbackValue;

      // If we've made it to the end of our packet list without reaching our
      // last frame, then indicate whether we need to start a packet at the
      // last frame.
      bool startedPacket = false;

      IEnumerator<NetworkLoader.StubCollection> enumerator =
        values.ClosePartition().GetEnumerator();

      bool end = !enumerator.MoveNext();
      NetworkLoader.StubCollection where =
        !end ? enumerator.Current : default(NetworkLoader.StubCollection);

      // Values at or after endFrame are ignored; if the first one is already there, nothing is
      // written.
      end = end || (where.FrameCount >= endFrame);

      while (!end)
      {
        // Values that FindStore matches are marker entries: the held value is written instead and
        // the parent's values for that span are kept.
        if (TeltanexStream.FindStore(where.Value))
        {
          startedPacket = false;
          builder.AddValue(outValueEventArgs, where.FrameCount);
        }
        else
        {
          startedPacket = true;
          builder.AddValue(where.Value, where.FrameCount);
        }

        int whereStart = where.FrameCount;

        end = !enumerator.MoveNext();
        int whereEnd;

        if (end)
        {
          whereEnd = endFrame;
        }
        else
        {
          where = enumerator.Current;
          if (where.FrameCount < endFrame)
          {
            whereEnd = where.FrameCount;
          }
          else
          {
            whereEnd = endFrame;
            end = true;
          }
        }

        // The span [whereStart, whereEnd) is either overwritten by the new value (skip the parent)
        // or filled with the parent's own values.
        if (whereEnd > whereStart)
        {
          if (startedPacket)
          {
            SkipPackets(ref packet, whereEnd, outValueEventArgs, out outValueEventArgs);
          }
          else if (whereEnd > whereStart + 1)
          {
            DeleteValues(
              builder, ref packet, whereStart + 1, whereEnd, outValueEventArgs,
              out outValueEventArgs);
          }
        }
      }

      enumerator.Dispose();
      lastValue = outValueEventArgs;
      packetStarted = startedPacket;
    }

    private ValueEventArgs FindLastChangedValue(
      NetworkLoader values, out bool changed, int? endFrame = null)
    {
      ValueEventArgs lastDifferentValue = null;
      bool sameAsBefore = false;

      foreach (NetworkLoader.StubCollection currentValue in values.ClosePartition())
      {
        if (endFrame != null && currentValue.FrameCount >= (int)endFrame)
        {
          break;
        }

        if (TeltanexStream.FindStore(currentValue.Value))
        {
          sameAsBefore = false;
        }
        else
        {
          sameAsBefore = true;
          lastDifferentValue = currentValue.Value;
        }
      }

      // Reports true only when the final entry considered was a real value and not a marker.
      changed = sameAsBefore;
      return lastDifferentValue;
    }
  }
}
