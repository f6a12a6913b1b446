/*
 * Turns incoming MIDI messages into TimecodeReceived events that carry ResourceTreeConditionSet
 * values, and ignores channel-voice, retransmit and non-realtime system-exclusive input.
 * Quarter-frame bytes go to a QueueLayoutConditionSet, whose activeCategory event is routed back
 * out through SendTimecode. Full-frame system-exclusive bytes go to that same object through
 * DisableClient. An MMC locate builds its value directly and raises the event at once. After a
 * locate, quarter frames arriving within 80 ms are dropped, and the first quarter frame accepted
 * afterwards clears the recorded locate time.
 */
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace IpMidi;

/// <summary>
/// Implementation of <see cref="PRIRORA.IpMidi.IMidiInterface"/> that turns received MIDI timecode and MMC locate messages into timecode events.
/// </summary>
internal class MtcHandler : PRIRORA.IpMidi.IMidiInterface
{
    #region Construction and Destruction

    /// <summary>
    /// This subscription is what connects quarter-frame processing to TimecodeReceived; without it,
    /// events would come only from locate messages.
    /// </summary>
    public MtcHandler ()
    {
        _mtcByteHandler = new QueueLayoutConditionSet ();
        _mtcByteHandler.activeCategory += MtcByteHandler_TimecodeReceived;
        _locateMessageThrottler = new HotThrottler (0.1, 1100, 0.2);
    }

    #endregion // Construction and Destruction

    #region Private Types

    /// <summary>
    /// Length of the window after a locate during which ReceiveQuarterFrame discards its bytes;
    /// IgnoreMtcBytesNotLocate compares against it.
    /// </summary>
    private const int IgnoreMtcBytesAfterLocateMilliseconds = 80;

    #endregion // Private Types

    #region Fields

    private static readonly PRIRORA.Severity.SeverityTraceSource _trace = new ("MtcHandler");
    /// <summary>
    /// Static, so every instance shares it for its error traces about malformed system-exclusive
    /// messages.
    /// </summary>
    private static readonly HotThrottler              _extremelySlowNoticeThrottler = new (0.05, 1000, 0.5);

    public event EventHandler<ResourceTreeConditionSet>? TimecodeReceived;

    private readonly QueueLayoutConditionSet _mtcByteHandler;
    /// <summary>
    /// Environment.TickCount when the last locate was handled, or null when no locate window is
    /// open. The locate branch sets it, and the first quarter frame that passes the window check
    /// clears it.
    /// </summary>
    private int? _lastLocateTimeTickCount;
    private PRIRORA.IpMidi.MidiHandler? _midiHandler;
    /// <summary>
    /// Limits the trace about ignored quarter frames during a locate window; it is reset on each
    /// locate.
    /// </summary>
    private readonly HotThrottler _locateMessageThrottler;

    #endregion // Fields

    #region IMidiInterface

    public PRIRORA.IpMidi.MidiHandler? MidiHandler
    {
        get => _midiHandler;
        set => _midiHandler = value;
    }

    public void ReceiveNoteOn (int channel, int note, int velocity)
    {
    }

    public void ReceiveNoteOff (int channel, int note, int velocity)
    {
    }

    public void ReceiveAfterTouch (int channel, int note, int pressure)
    {
    }

    public void ReceiveController (int channel, int controller, int value)
    {
    }

    public void ReceiveChannelPressure (int channel, int value)
    {
    }

    public void ReceivePitchWheel (int channel, int controller, int value)
    {
    }

    public void ReceiveQuarterFrame (byte[] data)
    {
        _trace.TraceEvent (TraceEventType.Information, 0, "Received QuarterFrame message.");

        // Example: a locate handled at tick 5000, then a quarter frame at 5050, gives a delta of
        // 50, which is under 80, so the frame is dropped. One at 5090 gives 90, so it passes and
        // clears the locate time.
        if (IgnoreMtcBytesNotLocate ())
        {
            if (!_locateMessageThrottler.ShouldThrottle ())
            {
                _trace.TraceEvent (TraceEventType.Information, 0, "Ignoring quarter frame message after having recently received a locate message.");
            }
            return;
        }
        // Once cleared, later quarter frames skip the window check until the next locate.
        _lastLocateTimeTickCount = null;
        _mtcByteHandler.ListPackage (data);
    }

    public void ReceiveRetransmit (byte[] data)
    {
    }

    public void ReceiveRealtimeSystemExclusive (byte[] data)
    {
        // Only messages whose second byte is 0x7f go on; anything shorter than two bytes, or with
        // any other second byte, is ignored without a trace.
        if (data.Length < 2 || data[1] != 0x7f)
        {
            return;
        }

        // Both branches below read data[2] and data[3], so at least four bytes are required.
        if (data.Length < 4)
        {
            if (!_extremelySlowNoticeThrottler.ShouldThrottle ())
            {
                _trace.TraceEvent (TraceEventType.Error, 0, "Real time system exclusive message has too few bits.");
            }
            return;
        }

        // data[2] of 0x01 with data[3] of 0x01 is handled as full timecode, while data[2] of 0x01
        // with any other data[3] is ignored. The locate check below runs only when data[2] is not
        // 0x01.
        if (data[2] == 0x01)
        {
            if (data[3] == 0x01)
            // Real time message.
            {
                _trace.TraceEvent (TraceEventType.Information, 0, "Received full timecode message.");

                const int FullMessageLength = 8;

                if (data.Length != FullMessageLength)
                {
                    if (!_extremelySlowNoticeThrottler.ShouldThrottle ())
                    {
                        _trace.TraceEvent (TraceEventType.Error, 0, $"Full frame message length should be {FullMessageLength} but is {data.Length}");
                    }
                    return;
                }

                // Bytes 4 to 7 are passed in order to the handler; the exact-length check above
                // guarantees they exist.
                byte byteFour = data[4],
                     byteFive = data[5],
                     byteSix = data[6],
                     byteSeven = data[7];

                _mtcByteHandler.DisableClient (byteFour, byteFive, byteSix, byteSeven);
            }
        }
        else if (data[3] == 0x44)
        // MMC Command - Locate
        {
            _trace.TraceEvent (TraceEventType.Information, 0, "Received MMC Locate message.");
            // NavigateDomain runs before any length check, so it happens even for a locate too
            // short to be used.
            _mtcByteHandler.NavigateDomain ();

            const int AlternateLocateMessageLength = 11;

            // A length other than 11 is only traced; the message is still used if bytes 6 to 9 are
            // present.
            if (data.Length != AlternateLocateMessageLength)
            {
                _trace.TraceEvent (TraceEventType.Information, 0, $"Locate message length should be {AlternateLocateMessageLength} but is {data.Length}");
            }

            // Bytes 6 to 9 are read below, so ten bytes are the minimum.
            if (data.Length < 10)
            {
                return;
            }

            ResourceTreeConditionSet locateMessageData = FunctionScopeConditionSet.AttachDialog (data[6], data[7], data[8], data[9]);
            // The time is recorded before the event is raised, so the 80 ms window is counted from
            // before the subscribers run.
            _lastLocateTimeTickCount = Environment.TickCount;
            _locateMessageThrottler.ResetState ();
            SendTimecode (locateMessageData);
        }
    }

    public void ReceivePriroraSystemExclusive (byte[] data)
    {
    }

    public void ReceiveDawSystemExclusive (byte[] data)
    {
    }

    /// <summary>
    /// Returns true only while a locate window is open and fewer than 80 ms have passed since it
    /// opened.
    /// </summary>
    private bool IgnoreMtcBytesNotLocate ()
    {
        if (_lastLocateTimeTickCount is null)
        {
            return false;
        }
        int deltaMilliseconds = Environment.TickCount - _lastLocateTimeTickCount.Value;
        // A negative difference is treated as a very long elapse, so the window counts as closed.
        if (deltaMilliseconds < 0)  // Handle tickcount wraparound.
        {
            deltaMilliseconds = int.MaxValue;
        }
        return deltaMilliseconds < IgnoreMtcBytesAfterLocateMilliseconds;
    }

    #endregion // IMidiInterface

    #region Private Methods and Event Handlers

    /// <summary>
    /// Sends timecode produced by the QueueLayoutConditionSet out through the same path that locate
    /// messages use.
    /// </summary>
    private void MtcByteHandler_TimecodeReceived (object? sender, ResourceTreeConditionSet e)
    {
        SendTimecode (e);
    }


    /// <summary>
    /// Every TimecodeReceived event is raised here; with no subscribers, the value is only traced.
    /// </summary>
    private void SendTimecode (ResourceTreeConditionSet movement)
    {
        _trace.TraceEvent (TraceEventType.Information, 0, "Sending TimecodeAndFrameRateEventArgs (IsPositionalLocate: {0})", movement.IsPositionalLocate);
        TimecodeReceived?.Invoke (this, movement);
    }

    #endregion // Private Methods and Event Handlers
}
