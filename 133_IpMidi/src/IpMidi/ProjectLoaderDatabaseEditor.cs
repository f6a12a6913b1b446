/*
 * Receives MIDI messages and turns MIDI timecode into timecode events raised through
 * addressAvailable. Quarter-frame messages go to a BookmarkManagerDatabaseEditor, and OnFrameBuilt
 * re-raises the timecodes it publishes. Real-time SysEx full-frame messages are handed to that
 * builder whole, while MMC locate messages reset it and are decoded directly by
 * MemoryInfoDatabaseEditor. Quarter frames that arrive within 80 ms of a locate are dropped. Every
 * other MIDI message type is accepted and ignored.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace IpMidi
{
  internal class ProjectLoaderDatabaseEditor : PRIRORA.IpMidi.IMidiInterface
  {
    private const int LocateSuppressionMs = 80;
    private readonly BookmarkManagerDatabaseEditor frameBuilder;
    /// <summary>
    /// Tick of the last locate. It is null when no locate is pending, and the first quarter frame
    /// after the window clears it, so later checks return early.
    /// </summary>
    private int? lastLocateTick;
    private readonly HotThrottler ignoreThrottler;
    private PRIRORA.IpMidi.MidiHandler midiHandler;

    public ProjectLoaderDatabaseEditor()
    {
      this.frameBuilder = new BookmarkManagerDatabaseEditor();
      this.frameBuilder.activeManager += new EventHandler<VectorTypeDatabaseEditor>(this.OnFrameBuilt);

      ignoreThrottler = new HotThrottler(0.1, 1100u, 0.2);
    }

    public event EventHandler<VectorTypeDatabaseEditor> addressAvailable;

    private static readonly SeverityTraceSource Log = new SeverityTraceSource("MtcHandler");
    private static readonly HotThrottler ErrorThrottler = new HotThrottler(0.05, 1000u, 0.5);

    public PRIRORA.IpMidi.MidiHandler MidiHandler
    {
      get { return midiHandler; }
      set { midiHandler = value; }
    }

    public void ReceiveNoteOn(int channel,
      int note,
      int velocity)
    {
    }

    public void ReceiveNoteOff(int channel,
      int note,
      int velocity)
    {
    }

    public void ReceiveAfterTouch(int channel,
      int note,
      int pressure)
    {
    }

    public void ReceiveController(int channel,
      int controller,
      int value)
    {
    }

    public void ReceiveChannelPressure(int channel,
      int value)
    {
    }

    public void ReceivePitchWheel(int channel,
      int controller,
      int value)
    {
    }

    public void ReceiveQuarterFrame(byte[] data)
    {
      Log.TraceEvent(TraceEventType.Information, 0, "Received QuarterFrame message.");

      if (this.IsWithinLocateWindow())
      {
        if (!ignoreThrottler.ShouldThrottle())
        {
          Log.TraceEvent(TraceEventType.Information, 0,
            "Ignoring quarter frame message after having recently received a locate message.");
        }
        return;
      }

      // Outside the window the locate is forgotten, so later quarter frames skip the elapsed-time
      // check.
      this.lastLocateTick = null;
      this.frameBuilder.ReplaceResource(data);
    }

    public void ReceiveRetransmit(byte[] data)
    {
    }

    public void ReceiveRealtimeSystemExclusive(byte[] data)
    {
      // Only real-time universal SysEx (second byte 127) is handled. Bytes 2 and 3 are the
      // sub-IDs, so at least four bytes are required before reading them.
      if (data.Length > 1 && data[1] == 127)
      {
        if (data.Length < 4)
        {
          if (!ErrorThrottler.ShouldThrottle())
          {
            Log.TraceEvent(TraceEventType.Error, 0, "Real time system exclusive message has too few bits.");
          }

          return;
        }

        // Sub-IDs 1, 1 select a full timecode message, which must be exactly 8 bytes; bytes 4 to 7
        // hold rate-and-hours, minutes, seconds and frames. Sub-ID 1 with any other second sub-ID
        // is ignored.
        if (data[2] == 1)
        {
          if (data[3] == 1)
          {
            Log.TraceEvent(TraceEventType.Information, 0, "Received full timecode message.");
            int expectedLength = 8;

            if (data.Length != expectedLength)
            {
              if (!ErrorThrottler.ShouldThrottle())
              {
                Log.TraceEvent(TraceEventType.Error, 0,
                  string.Format("Full frame message length should be {0} but is {1}", expectedLength,
                    data.Length));
              }

              return;
            }

            frameBuilder.SaveTreeNode(data[4], data[5], data[6], data[7]);
          }
        }
        else if (data[3] == 68)
        {
          // Reached when byte 2 is not 1 and byte 3 is 68. The builder is reset before the length
          // check, so even a rejected locate discards partial quarter-frame state.
          Log.TraceEvent(TraceEventType.Information, 0, "Received MMC Locate message.");

          frameBuilder.CopyWindow();

          int expectedLocateLength = 11;
          if (data.Length != expectedLocateLength)
          {
            Log.TraceEvent(TraceEventType.Information, 0,
              string.Format("Locate message length should be {0} but is {1}", expectedLocateLength, data.Length));
            // A length other than 11 only logs. The message is still used when it has at least 10
            // bytes, since bytes 6 to 9 are read.
            if (data.Length <= 9)
            {
              return;
            }
          }

          VectorTypeDatabaseEditor location = MemoryInfoDatabaseEditor.InsertXmlFile(data[6], data[7], data[8], data[9]);
          // Starts the 80 ms suppression window that ReceiveQuarterFrame checks.
          lastLocateTick = Environment.TickCount;
          ignoreThrottler.ResetState();

          RaiseTimecode(location);
        }
      }
    }

    public void ReceivePriroraSystemExclusive(byte[] data)
    {
    }

    public void ReceiveDawSystemExclusive(byte[] data)
    {
    }

    private bool IsWithinLocateWindow()
    {
      if (!lastLocateTick.HasValue)
      {
        return false;
      }

      // A negative difference, as after TickCount wraps, is treated as a long elapsed time, so the
      // window counts as over.
      int elapsed = Environment.TickCount - lastLocateTick.Value;
      if (elapsed < 0)
        elapsed = int.MaxValue;

      return elapsed < LocateSuppressionMs;
    }

    private void OnFrameBuilt(object sender, VectorTypeDatabaseEditor args)
    {
      RaiseTimecode(args);
    }

    /// <summary>
    /// Both built timecodes and locate positions leave through this one path.
    /// </summary>
    private void RaiseTimecode(VectorTypeDatabaseEditor args)
    {
      Log.TraceEvent(TraceEventType.Information, 0, "Sending TimecodeAndFrameRateEventArgs (IsPositionalLocate: {0})", new object[1]
      {
        (object) args.IsPositionalLocate
      });
      addressAvailable?.Invoke((object) this, args);
    }
  }
}
