/*
 * Rebuilds timecodes from one-byte MIDI quarter-frame messages and from full-frame bytes, and
 * reports each one through TimecodeAvailable. CloseRegistry splits a byte into a message id (high
 * nibble) and four data bits, writes the bits into one nibble of the frame, seconds, minutes or
 * hours field, and records which message kinds arrived. When a boundary message closes a run that
 * holds every kind, a timecode is built and published; otherwise the partial data is dropped.
 * Arrival order also sets a playback direction, and midway through a run a timecode one frame
 * ahead of or behind the last published one is raised. OrderAssistant and PublishConnection reset
 * this state.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using PRIRORA.MidiUtilsLib.MidiTimecode;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MidiUtils
{
    class ToolbarQueueEditorSerializer
    {
        private const int Min = 1;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TimecodeFrameBuilder");
        /// <summary>
        /// Number of QuarterFrameMessages values; a run is complete when the set of received kinds
        /// reaches this size.
        /// </summary>
        private static readonly int QuarterFrameMessagesNumber =
            Enum.GetValues(typeof(QuarterFrameMessages)).Length;

        /// <summary>
        /// Static, so its limit is shared by the length and dropped-frame log messages of every
        /// instance.
        /// </summary>
        private static readonly HotThrottler MessageDropThrottler = new HotThrottler(0.1, 1000u, 0.5);

        /// <summary>
        /// Keys are the rate bits masked to bits 1–2, so only 0, 2, 4 and 6 occur.
        /// </summary>
        [NotNull]
        private static readonly Dictionary<byte, CFrameRate> CodeFrameRateMapper =
            new Dictionary<byte, CFrameRate>
            {
                {0, new CFrameRate(24, false)},
                {2, new CFrameRate(25, false)},
                {4, new CFrameRate(30, true)},
                {6, new CFrameRate(30, false)},
            };

        private readonly object _timecodeLocker = new object();

        private byte _frameNumber;
        private byte _seconds;
        private byte _minutes;
        /// <summary>
        /// The low five bits hold the hours; quarter frames fill bits 0–3 and bit 4.
        /// </summary>
        private byte _validityAndHours;

        /// <summary>
        /// Null after each clear until a RateAndHourMsb message decodes the rate.
        /// </summary>
        [CanBeNull] private CFrameRate _frameRate;

        /// <summary>
        /// TickCount of the last full build; UpdateDirection treats a gap of more than 100 ms as a
        /// loss of direction.
        /// </summary>
        private long _timecodeTickCount;
        private QuarterFrameMessages _lastMessageAdded;

        [CanBeNull]
        private IterationDirection? _direction;

        [CanBeNull]
        private TimecodeAndFrameRateEventArgs _lastGeneratedTimecode;

        /// <summary>
        /// Distinct message kinds seen since the last clear; a repeated kind does not raise the
        /// count.
        /// </summary>
        [NotNull]
        private readonly HashSet<QuarterFrameMessages> _receivedMessages = 
            new HashSet<QuarterFrameMessages>();

        public event EventHandler<TimecodeAndFrameRateEventArgs> TimecodeAvailable;

        /// <summary>
        /// The reset comes first so that a pending partial run and an old direction cannot mix with
        /// this full timecode. Example: 0x61 gives hours 0x61 &amp; 0x1F = 1 and rate code (0x61
        /// &gt;&gt; 4) &amp; 0x06 = 6, the 30 entry without the flag.
        /// </summary>
        public void OrderAssistant(byte frameRateHoursByte, byte minuteByte,
            byte secondsByte, byte frameNumberByte)
        {
            ResetCurrentTimecodeState();
            byte hoursByte = (byte) (frameRateHoursByte & 0x1F);
            var frameRate = DecodeFrameRate((byte)(frameRateHoursByte >> 4));
            BuildTimecode(frameRate, hoursByte, minuteByte, secondsByte,
                frameNumberByte);
        }

        public void CloseRegistry(byte[] quarterFrameMessage)
        {
            // A wrong length is only logged, subject to the throttler; decoding still reads the
            // first byte.
            if (quarterFrameMessage.Length != 1 && !MessageDropThrottler.ShouldThrottle())
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Quarter frame message has an incorrect number of bytes.");
            }

            // Example: 0x37 is id 3 with data 7, so the high nibble of the seconds becomes 7 while
            // its low nibble stays.
            byte messageByte = quarterFrameMessage[0];
            var messageId = GetMessageId(messageByte);
            var messageData = GetMessageData(messageByte);
            switch (messageId)
            {
                case 0:
                {
                    // Each id pair fills one field: an even id writes the low nibble and the next
                    // odd id writes the high nibble, keeping the other half. Frame 23 (0x17)
                    // arrives as 0x07 and then 0x11.
                    _frameNumber = (byte) ((_frameNumber & 0xF0) | messageData);
                    AddQuarterFrameMessage(QuarterFrameMessages.FrameNumberLsb);
                    break;
                }
                case 1:
                {
                    byte frameNumber = ToHighNibble(messageData);
                    _frameNumber = (byte) ((_frameNumber & 0x0F) | frameNumber);
                    AddQuarterFrameMessage(QuarterFrameMessages.FrameNumberMsb);
                    break;
                }
                case 2:
                {
                    _seconds = (byte)((_seconds & 0xF0) | messageData);
                    AddQuarterFrameMessage(QuarterFrameMessages.SecondLsb);
                    break;
                }
                case 3:
                {
                    byte seconds = ToHighNibble(messageData);
                    _seconds = (byte)((_seconds & 0x0F) | seconds);
                    AddQuarterFrameMessage(QuarterFrameMessages.SecondMsb);
                    break;
                }
                case 4:
                {
                    _minutes = (byte)((_minutes & 0xF0) | messageData);
                    AddQuarterFrameMessage(QuarterFrameMessages.MinuteLsb);
                    break;
                }
                case 5:
                {
                    byte minutes = ToHighNibble(messageData);
                    _minutes = (byte)((_minutes & 0x0F) | minutes);
                    AddQuarterFrameMessage(QuarterFrameMessages.MinuteMsb);
                    break;
                }
                case 6:
                {
                    _validityAndHours = (byte) ((_validityAndHours & 0xF0) | messageData);
                    AddQuarterFrameMessage(QuarterFrameMessages.HourLsb);
                    break;
                }
                case 7:
                {
                    // Only data bit 0 becomes hour bit 4, so hours reach at most 31; this also
                    // zeroes bits 5–7 of the field. Bits 1–2 of the data carry the rate code: for
                    // example, data 0x7 sets hour bit 4 and rate code 6.
                    byte hours = (byte)((messageData & 0x01));
                    _validityAndHours = (byte) ((_validityAndHours & 0x0F) | (hours << 4));
                    _frameRate = DecodeFrameRate(messageData);
                    AddQuarterFrameMessage(QuarterFrameMessages.RateAndHourMsb);
                    break;
                }
                default:
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "Invalid quarter frame message");
                    break;
                }
            }
        }

        public void PublishConnection()
        {
            ResetCurrentTimecodeState();
        }

        [NotNull]
        private static CFrameRate DecodeFrameRate(byte frameRateBits)
        {
            // Keeps bits 1–2, which fits both the quarter-frame nibble and the full-frame byte
            // shifted right by four.
            byte rateCode = (byte)(frameRateBits & 0x06);
            if (!CodeFrameRateMapper.TryGetValue(rateCode, out var frameRate))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Invalid frame rate data received.");
                return CFrameRate.DefaultFrameRate;
            }
            return frameRate;
        }

        private void BuildTimecode([NotNull] CFrameRate frameRate, byte hours, byte minutes, byte seconds,
            byte frames)
        {
            var timecode = new Timecode(frameRate, hours, minutes, seconds, frames);
            SetTimecode(frameRate, timecode);
        }

        private void SetTimecode([NotNull] CFrameRate frameRate, [NotNull] Timecode timecode)
        {
            PriroraAssert.Assert(timecode != null);
            PriroraAssert.Assert(frameRate != null);

            var tc = new TimecodeAndFrameRateEventArgs(frameRate, timecode, false);
            // Handlers run before the value is stored, so an exception from one of them leaves
            // _lastGeneratedTimecode unchanged.
            TimecodeAvailable?.Invoke(this, tc);

            _lastGeneratedTimecode = tc;
        }

        private static byte ToHighNibble(byte nibble)
        {
            return (byte) (nibble << 4);
        }

        private static byte GetMessageId(byte bits)
        {
            return (byte) (bits >> 4);
        }

        private static byte GetMessageData(byte data)
        {
            return (byte)(data & 0xF);
        }

        private void AddQuarterFrameMessage(QuarterFrameMessages recentFrameIndex)
        {
            lock (_timecodeLocker)
            {
                _receivedMessages.Add(recentFrameIndex);
            }
            // UpdateDirection must run before _lastMessageAdded is overwritten below, since it
            // compares against the previous kind; interpolation then uses the fresh direction.
            UpdateDirection(recentFrameIndex);
            InterpolateAtHalfFrame(recentFrameIndex);
            _lastMessageAdded = recentFrameIndex;
            // FrameNumberLsb and RateAndHourMsb end a run in either direction: forwards a run goes
            // from FrameNumberLsb to RateAndHourMsb, and backwards the reverse. A boundary kind
            // that is the only one in the set is the run's opening message and is kept; the
            // closing one finds the other kinds already present.
            if (!IsBoundaryMessage(recentFrameIndex))
            {
                return;
            }
            if (_receivedMessages.Count == Min)
            {
                return;
            }
            // A complete set builds a timecode from the gathered nibbles and stamps the tick count
            // that keeps direction tracking alive.
            if (_receivedMessages.Count == QuarterFrameMessagesNumber)
            {
                _timecodeTickCount = Environment.TickCount;
                BuildTimecode(_frameRate, _validityAndHours, _minutes, _seconds, _frameNumber);
            }
            else
            {
                if (!MessageDropThrottler.ShouldThrottle())
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                        "Dropping timecode frame as some quarter frame messages were not received.");
                }
            }
            // Cleared after either outcome so that the closing message does not count toward the
            // next run.
            ClearPartialTimecode();
        }

        private void UpdateDirection(QuarterFrameMessages recentFrameIndex)
        {
            // More than 100 ms since the last full build clears the direction, which stops
            // interpolation until builds resume.
            if (Environment.TickCount - _timecodeTickCount > 100)
            {
                this._direction = null;
                return;
            }

            // A FrameNumberLsb right after another FrameNumberLsb counts as forwards; after any
            // other kind it counts as backwards. In all other cases the direction follows whether
            // the kind's numeric value rose or fell.
            if (recentFrameIndex == QuarterFrameMessages.FrameNumberLsb)
            {
                _direction = _lastMessageAdded == QuarterFrameMessages.FrameNumberLsb
                    ? IterationDirection.Forwards
                    : IterationDirection.Backwards;
            }
            else
            {
                _direction = ((int)recentFrameIndex) > ((int)_lastMessageAdded)
                    ? IterationDirection.Forwards
                    : IterationDirection.Backwards;
            }
        }

        private void InterpolateAtHalfFrame(QuarterFrameMessages recentFrameIndex)
        {
            if (!_direction.HasValue) return;

            switch (_direction.Value)
            {
                case IterationDirection.Forwards:
                {
                    // Forwards fires at value count/2 − 1 and backwards at count/2 (3 and 4 with
                    // eight kinds), so each direction hits the middle of the run from its own
                    // side.
                    if ((int)recentFrameIndex == QuarterFrameMessagesNumber / 2 - 1)
                    {
                        GenerateInterpolatedTimecode();
                    }
                    break;
                }
                case IterationDirection.Backwards:
                {
                    if ((int)recentFrameIndex == QuarterFrameMessagesNumber / 2)
                    {
                        GenerateInterpolatedTimecode();
                    }
                    break;
                }
            }
        }

        private void GenerateInterpolatedTimecode()
        {
            // Nothing is raised until a full timecode has been published since the last reset.
            if (_lastGeneratedTimecode == null) return;

            // Cloned so that stepping does not alter the args already handed to handlers.
            var tc = (Timecode)_lastGeneratedTimecode.Timecode.Clone();
            if (_direction == IterationDirection.Forwards)
            {
                tc.ForwardOneFrame();
            }
            else
            {
                tc.BackOneFrame();
            }
            // Reuses the frame rate of the last published timecode, since _frameRate can still be
            // null in the middle of a run.
            SetTimecode(_lastGeneratedTimecode.FrameRate, tc);
        }

        private bool IsBoundaryMessage(QuarterFrameMessages recentFrameIndex)
        {
            return recentFrameIndex == QuarterFrameMessages.FrameNumberLsb ||
                   recentFrameIndex == QuarterFrameMessages.RateAndHourMsb;
        }

        private void ResetCurrentTimecodeState()
        {
            // Also drops the direction and the last timecode, so no interpolation happens until a
            // new full build.
            ClearPartialTimecode();
            _timecodeTickCount = 0;
            _direction = null;
            _lastGeneratedTimecode = null;
        }

        private void ClearPartialTimecode()
        {
            // Clears only the run in progress; the direction, tick count and last timecode survive
            // between runs.
            _frameNumber = _seconds = _minutes = _validityAndHours = 0;
            _frameRate = null;
            _receivedMessages.Clear();
        }

        private enum IterationDirection
        {
            Forwards,
            Backwards
        }
    }
}
