/*
 * Builds timecodes from quarter-frame bytes, each carrying one nibble of frames, seconds, minutes
 * or hours-and-rate, and also accepts complete frames directly. ProcessQuarterFrame merges each
 * nibble into pending fields and records which message kind arrived. At a frame boundary a
 * timecode is raised only if every kind was seen since the last boundary; otherwise the partial
 * frame is dropped. While complete frames keep arriving within 100 ms, the order of messages sets
 * a direction, and halfway through each frame the last published timecode is stepped one frame
 * that way and published too. All results go out through TimecodeReceived.
 */
using System;
using System.Collections.Generic;
using PRIRORA.MidiUtilsLib.MidiTimecode;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MidiUtils {
  internal class TimecodeFrameBuilder {

    private enum Direction {
      Forward,
      Backward
    }

    private readonly object syncRoot = new object ();
    /// <summary>
    /// Message kinds seen since the last cleared frame; being a set, a repeated kind counts once
    /// toward MessageCount.
    /// </summary>
    private readonly HashSet<QuarterFrameMessages> receivedMessages;
    private static readonly SeverityTraceSource Trace = new SeverityTraceSource ("TimecodeFrameBuilder");
    /// <summary>
    /// Number of QuarterFrameMessages members; a frame is complete only when the set holds this
    /// many.
    /// </summary>
    private static readonly int MessageCount = Enum.GetValues (typeof (QuarterFrameMessages)).Length;
    /// <summary>
    /// Static, so one throttle limits both the length error and the dropped-frame warning across
    /// all instances.
    /// </summary>
    private static readonly HotThrottler WarningThrottler = new HotThrottler (0.1, 1000u, 0.5);
    private byte frames;
    private byte seconds;
    private byte minutes;
    private byte hours;
    /// <summary>
    /// Keys are even because DecodeFrameRate keeps only bits 1 and 2; bit 0 of the rate nibble
    /// carries the hour high bit instead.
    /// </summary>
    private static readonly Dictionary<byte, CFrameRate> FrameRatesByCode = new Dictionary<byte, CFrameRate> {
      {
        0, 
        new CFrameRate (24, false)
      }, 
      {
        2, 
        new CFrameRate (25, false)
      }, 
      {
        4, 
        new CFrameRate (30, true)
      }, 
      {
        6, 
        new CFrameRate (30, false)
      }
    };
    private CFrameRate frameRate;
    /// <summary>
    /// Tick count of the last completed quarter-frame timecode, used by UpdateDirection to tell
    /// whether messages still arrive in a steady run.
    /// </summary>
    private long lastFrameTime;
    private QuarterFrameMessages lastMessage;
    private const int QuarterFrameDataLength = 1;
    /// <summary>
    /// Null when no steady run is known, which turns off neighbour-frame publishing.
    /// </summary>
    private Direction? direction;
    private TimecodeAndFrameRateEventArgs lastEventArgs;

    public event EventHandler<TimecodeAndFrameRateEventArgs> TimecodeReceived;

    public TimecodeFrameBuilder () {
      receivedMessages = new HashSet<QuarterFrameMessages> ();
    }

    public void ProcessFullFrame (byte hoursAndRate, byte minutes, byte seconds, byte frames) {
      // Drops partial quarter-frame data and interpolation state so the full frame is not mixed
      // with stale nibbles.
      ResetState ();
      byte hours = (byte)(hoursAndRate & 31);
      // DecodeFrameRate masks with 6, so this reads bits 5 and 6: 0x45 gives code 4, 30
      // drop-frame, and hours 5.
      CFrameRate rate = DecodeFrameRate ((byte)(hoursAndRate >> 4));
      RaiseTimecode (rate, hours, minutes, seconds, frames);
    }

    public void ProcessQuarterFrame (byte[] data) {
      if (data.Length != 1 && !WarningThrottler.ShouldThrottle ()) {
        Trace.TraceEvent (System.Diagnostics.TraceEventType.Error, 0, "Quarter frame message has an incorrect number of bytes.");
      }
      byte value = data[0];
      // The high nibble selects the field and the low nibble carries its data.
      byte messageType = GetMessageType (value);
      byte nibble = GetLowNibble (value);
      switch (messageType) {
        case 0:
          // Each pair of cases replaces one nibble and keeps the other: LSB 0x9 then MSB 0x1 leave
          // frames at 0x19, which is 25.
          frames = (byte)((byte)(frames & 240) | nibble);
          OnQuarterFrame (QuarterFrameMessages.FrameNumberLsb);
          break;
        case 1:
          byte framesHigh = ToHighNibble (nibble);
          frames = (byte)((byte)(frames & 15) | framesHigh);
          OnQuarterFrame (QuarterFrameMessages.FrameNumberMsb);
          break;
        case 2:
          seconds = (byte)((byte)(seconds & 240) | nibble);
          OnQuarterFrame (QuarterFrameMessages.SecondLsb);
          break;
        case 3:
          byte secondsHigh = ToHighNibble (nibble);
          seconds = (byte)((byte)(seconds & 15) | secondsHigh);
          OnQuarterFrame (QuarterFrameMessages.SecondMsb);
          break;
        case 4:
          minutes = (byte)((byte)(minutes & 240) | nibble);
          OnQuarterFrame (QuarterFrameMessages.MinuteLsb);
          break;
        case 5:
          byte minutesHigh = ToHighNibble (nibble);
          minutes = (byte)((byte)(minutes & 15) | minutesHigh);
          OnQuarterFrame (QuarterFrameMessages.MinuteMsb);
          break;
        case 6:
          hours = (byte)((byte)(hours & 240) | nibble);
          OnQuarterFrame (QuarterFrameMessages.HourLsb);
          break;
        case 7:
          // Bit 0 is hour bit 4 and bits 1 and 2 are the rate code: nibble 0x5 adds 16 to hours
          // and selects 30 drop-frame.
          byte hoursHighBit = (byte)(nibble & 1);
          hours = (byte)((byte)(hours & 15) | (byte)(hoursHighBit << 4));
          frameRate = DecodeFrameRate (nibble);
          OnQuarterFrame (QuarterFrameMessages.RateAndHourMsb);
          break;
        default: 
          Trace.TraceEvent (System.Diagnostics.TraceEventType.Error, 0, "Invalid quarter frame message");
          break;
      }
    }

    public void Reset () {
      ResetState ();
    }

    private static CFrameRate DecodeFrameRate (byte value) {
      byte code = (byte)(value & 6);
      CFrameRate rate = default (CFrameRate);
      if (!FrameRatesByCode.TryGetValue (code, out rate)) {
        Trace.TraceEvent (System.Diagnostics.TraceEventType.Error, 0, "Invalid frame rate data received.");
        return CFrameRate.DefaultFrameRate;
      }
      return rate;
    }

    private void RaiseTimecode (CFrameRate rate, byte hours, byte minutes, byte seconds, byte frames) {
      Timecode timecode = new Timecode (rate, hours, minutes, seconds, frames);
      Publish (rate, timecode);
    }

    private void Publish (CFrameRate rate, Timecode timecode) {
      PriroraAssert.Assert (timecode != null);
      PriroraAssert.Assert (rate != null);
      TimecodeAndFrameRateEventArgs args = new TimecodeAndFrameRateEventArgs (rate, timecode, false);
      TimecodeReceived?.Invoke (this, args);
      // Stored after handlers run, so every published timecode, including interpolated ones,
      // becomes the base for the next neighbour frame.
      lastEventArgs = args;
    }

    private static byte ToHighNibble (byte value) {
      return (byte)(value << 4);
    }

    private static byte GetMessageType (byte value) {
      return (byte)(value >> 4);
    }

    private static byte GetLowNibble (byte value) {
      return (byte)(value & 15);
    }

    private void OnQuarterFrame (QuarterFrameMessages message) {
      lock (syncRoot) {
        receivedMessages.Add (message);
      }
      // Runs before lastMessage is overwritten, since the direction compares against the previous
      // kind.
      UpdateDirection (message);
      InterpolateFrame (message);
      lastMessage = message;
      // Only the enum's zero value and RateAndHourMsb close a frame; other kinds just accumulate.
      if (!IsFrameBoundary (message)) {
        return;
      }
      // A boundary that is the only kind seen so far starts a new run, so the set is kept rather
      // than cleared.
      if (receivedMessages.Count == 1) {
        return;
      }
      if (receivedMessages.Count == MessageCount) {
        // Refreshing the time keeps direction tracking alive for the next 100 ms.
        lastFrameTime = Environment.TickCount;
        RaiseTimecode (frameRate, hours, minutes, seconds, frames);
      }
      else if (!WarningThrottler.ShouldThrottle ()) {
        Trace.TraceEvent (System.Diagnostics.TraceEventType.Warning, 0, "Dropping timecode frame as some quarter frame messages were not received.");
      }
      // Runs after complete and incomplete frames alike, so each frame needs a fresh full set.
      ClearFrame ();
    }

    private void UpdateDirection (QuarterFrameMessages message) {
      // The unsigned difference stays correct across TickCount wraparound; a gap above 100 ms
      // since the last completed frame ends the run.
      if (unchecked ((uint)(Environment.TickCount - (int)lastFrameTime)) > 100u) {
        direction = null;
        return;
      }
      switch (message) {
        case QuarterFrameMessages.FrameNumberLsb: {
            direction = (lastMessage == QuarterFrameMessages.FrameNumberLsb ? Direction.Forward : Direction.Backward);
            break;
          }
        default: {
            // A higher kind than the previous one means forward, a lower or equal one backward.
            direction = ((message > lastMessage) ? Direction.Forward : Direction.Backward);
            break;
          }
      }
    }

    private void InterpolateFrame (QuarterFrameMessages message) {
      if (!direction.HasValue) {
        return;
      }
      switch (direction.Value) {
        case Direction.Forward: {
            // Fires once per frame near the middle of the sequence: with eight kinds, at index 3
            // going forward and at index 4 going backward.
            if ((int)message == MessageCount / 2 - 1) {
              PublishNeighbourFrame ();
            }
            break;
          }
        case Direction.Backward: {
            if ((int)message == MessageCount / 2) {
              PublishNeighbourFrame ();
            }
            break;
          }
      }
    }

    private void PublishNeighbourFrame () {
      if (lastEventArgs == null) {
        return;
      }
      // Cloned so that stepping does not change the timecode inside args already published.
      Timecode timecode = (Timecode)lastEventArgs.Timecode.Clone ();
      Direction? current = direction;
      Direction forward = Direction.Forward;
      if (current.GetValueOrDefault () == forward && current.HasValue) {
        timecode.ForwardOneFrame ();
      }
      else {
        timecode.BackOneFrame ();
      }
      Publish (lastEventArgs.FrameRate, timecode);
    }

    private bool IsFrameBoundary (QuarterFrameMessages message) {
      if (message != 0) {
        return message == QuarterFrameMessages.RateAndHourMsb;
      }
      return true;
    }

    private void ResetState () {
      // Also forgets timing, direction and the last published args, so no neighbour frame is
      // derived from a timecode before the reset.
      ClearFrame ();
      lastFrameTime = 0L;
      direction = null;
      lastEventArgs = null;
    }

    private void ClearFrame () {
      frames = (seconds = (minutes = (hours = 0)));
      // Stays null until a RateAndHourMsb message sets it again; a complete set always includes
      // that kind.
      frameRate = null;
      receivedMessages.Clear ();
    }
  }
}
