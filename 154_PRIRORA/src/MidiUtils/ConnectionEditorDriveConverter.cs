/*
 * Rebuilds MIDI timecode from a stream of one-byte quarter frame messages and raises
 * TimecodeAvailable with the result. FormatStream splits each byte into a message type and a data
 * nibble, merges the nibble into the frames, seconds, minutes or hours field, and passes the piece
 * to CheckMessageRxd. CheckMessageRxd records the piece and tracks the direction of travel. At the
 * end of a cycle it emits the timecode only if all eight pieces arrived. Between complete cycles,
 * the last raised timecode shifted by one frame is emitted at the half-way message. InsertControl
 * skips the quarter frame path, clears all accumulated state and raises a full timecode directly.
 */
namespace MidiUtils
{

    using System;
    using System.Collections.Generic;
    using PRIRORA.UtilsLib;
    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.MidiUtilsLib.MidiTimecode;
    using System.Diagnostics;

    /// <summary>
    /// Converts MIDI quarter frame messages to timecode frames.
    /// </summary>
    class ConnectionEditorDriveConverter
    {
        // ReSharper disable InconsistentNaming
        static readonly SeverityTraceSource trace = new("TimecodeFrameBuilder");
        // ReSharper restore InconsistentNaming

        static readonly int qtrFramesPerTcFrame = Enum.GetValues(typeof(QuarterFrameMessages)).Length;
        /// <summary>
        /// Shared by all instances. The shown code only asks it whether to skip a trace, so the
        /// wrong-length and dropped-frame messages are rate limited while the invalid-type and
        /// invalid-rate messages are not.
        /// </summary>
        static readonly HotThrottler thrott = new(0.1, 1000, 0.5);

        /// <summary>
        /// Keyed by the rate bits already masked to positions 1 and 2, hence the doubled keys 0, 2,
        /// 4 and 6. The two 30 entries differ only in the second constructor argument.
        /// </summary>
        static readonly Dictionary<byte, CFrameRate> frameRates = new()
        {
            { 0 * 2, new CFrameRate(24, false)},
            { 1 * 2, new CFrameRate(25, false)},
            { 2 * 2, new CFrameRate(30, true)},
            { 3 * 2, new CFrameRate(30, false) },
        };


        /// <summary>
        /// Order in which successive quarter frame types arrive. A null state field means unknown,
        /// which disables the half-cycle shift in CheckRollover.
        /// </summary>
        enum State
        {
            Forward,
            Backward
        }

        public ConnectionEditorDriveConverter()
        {
            cache = new HashSet<QuarterFrameMessages>();
        }

        /// <summary>
        /// FormatStream expects exactly one byte per call.
        /// </summary>
        const int expectedMsgByteLen = 1;
        /// <summary>
        /// Guards only the additions to the cache set.
        /// </summary>
        readonly object _lock = new();
        /// <summary>
        /// Timecode fields assembled nibble by nibble from quarter frames; ResetState zeroes them
        /// after each closed cycle.
        /// </summary>
        byte frames;
        byte seconds;
        byte minutes;
        byte hours;
        /// <summary>
        /// Rate from the latest RateAndHourMsb piece, or null until one arrives in the current
        /// cycle.
        /// </summary>
        CFrameRate crate;
        /// <summary>
        /// Millisecond tick count of the last complete quarter-frame timecode, or zero after Reset.
        /// </summary>
        long lastTick;
        /// <summary>
        /// Previous message type, compared with the current one to infer direction.
        /// </summary>
        QuarterFrameMessages lastmsg;
        State? state;
        EventHandler<TimecodeAndFrameRateEventArgs> timecodeAvailable;

        /// <summary>
        /// Distinct pieces seen in the current cycle; duplicates collapse, so the count reaches
        /// eight only when every piece type arrived.
        /// </summary>
        readonly HashSet<QuarterFrameMessages> cache;
        /// <summary>
        /// Arguments of the last raised event, which are the base for the one-frame shift.
        /// </summary>
        TimecodeAndFrameRateEventArgs lastEvArgs;

        /// <summary>
        /// Inserts a complete timecode frame.
        /// </summary>
        /// <param name="hoursAndRate">The hours byte, holding the frame rate bits</param>
        /// <param name="minutes">The minutes byte</param>
        /// <param name="seconds">The seconds byte</param>
        /// <param name="frames">The frames byte</param>
        public void InsertControl(byte hoursAndRate, byte minutes, byte seconds, byte frames)
        {
            // Clears the partial cycle, the direction and the last timecode, so a later half-cycle
            // shift cannot start from older data.
            Reset();
            // Hours take the low five bits, while bits 5 and 6 land in positions 1 and 2 after the
            // shift, where ConvertToFrameRate reads them. For example, 0x61 gives hour 1 and rate
            // key 6.
            var hourBits = (byte)(hoursAndRate & 0b0001_1111);
            var rateBits = (byte)(hoursAndRate >> 4);
            var frRate = ConvertToFrameRate(rateBits);
            EvaluateTimecode(frRate, hourBits, minutes, seconds, frames);
        }

        public event EventHandler<TimecodeAndFrameRateEventArgs> TimecodeAvailable
        {
            add => timecodeAvailable += value;
            remove => timecodeAvailable -= value;
        }

        /// <summary>
        /// Decodes the quarter frame's message bytes. Once the data for a complete TimecodeFrame has
        /// been collected, the TimecodeAvailable event is raised.
        /// </summary>
        /// <param name="fullMsg">The 1 byte quarter frame message to decode</param>
        public void FormatStream(byte[] fullMsg)
        {
            // A wrong length only logs, subject to the throttle, and decoding still goes on with
            // the first byte.
            if (fullMsg.Length != expectedMsgByteLen && !thrott.ShouldThrottle())
                trace.TraceEvent(TraceEventType.Error, 0, "Quarter frame message has an incorrect number of bytes.");

            var byte1 = fullMsg[0];
            // The high nibble picks the piece, and the low nibble carries its four data bits.
            var msgType = GetHighNibble(byte1);
            var msgData = GetLowNibble(byte1);

            switch (msgType)
            {
                // Even types set a field's low nibble and keep its high nibble; odd types set the
                // high nibble and keep the low one. For example, data 5 with type 0 and then data
                // 1 with type 1 give frames 0x15, which is 21.
                case 0:
                    frames = (byte)((frames & 0b1111_0000) | msgData);
                    CheckMessageRxd(QuarterFrameMessages.FrameNumberLsb);
                    break;
                case 1:
                    var framesMsb = ToHighNibble(msgData);
                    frames = (byte)((frames & 0b0000_1111) | (framesMsb));
                    CheckMessageRxd(QuarterFrameMessages.FrameNumberMsb);
                    break;
                case 2:
                    seconds = (byte)((seconds & 0b1111_0000) | msgData);
                    CheckMessageRxd(QuarterFrameMessages.SecondLsb);
                    break;
                case 3:
                    var secondsMsb = ToHighNibble(msgData);
                    seconds = (byte)((seconds & 0b0000_1111) | (secondsMsb));
                    CheckMessageRxd(QuarterFrameMessages.SecondMsb);
                    break;
                case 4:
                    minutes = (byte)((minutes & 0b1111_0000) | msgData);
                    CheckMessageRxd(QuarterFrameMessages.MinuteLsb);
                    break;
                case 5:
                    var minutesMsb = ToHighNibble(msgData);
                    minutes = (byte)((minutes & 0b0000_1111) | (minutesMsb));
                    CheckMessageRxd(QuarterFrameMessages.MinuteMsb);
                    break;
                case 6:
                    hours = (byte)((hours & 0b1111_0000) | msgData);
                    CheckMessageRxd(QuarterFrameMessages.HourLsb);
                    break;
                case 7:
                    // Only data bit 0 belongs to the hours, becoming hour bit 4, and bits 1 and 2
                    // hold the rate. For example, data 0b0111 adds 16 to the hours and gives rate
                    // key 6.
                    var hoursMsb = (byte)(msgData & 0b0000_0001);
                    hours = (byte)((hours & 0b0000_1111) | (byte)(hoursMsb << 4));
                    crate = ConvertToFrameRate(msgData);
                    CheckMessageRxd(QuarterFrameMessages.RateAndHourMsb);
                    break;
                default:
                    {
                        // High nibbles 8 to 15 are no piece type; the byte is logged and dropped,
                        // leaving the cache as it was.
                        trace.TraceEvent(TraceEventType.Error, 0, "Invalid quarter frame message");
                        break;
                    }
            }
        }

        /// <summary>
        /// Discards all received quarter frames and the last raised timecode.
        /// </summary>
        public void ExtractControl() =>
            Reset();

        /// <summary>
        /// Masks bits 1 and 2 and looks them up in frameRates; a missing key logs an error and
        /// returns CFrameRate.DefaultFrameRate.
        /// </summary>
        static CFrameRate ConvertToFrameRate(byte frFormat)
        {
            var frBits = frFormat & 0b0000_0110;

            if (!frameRates.TryGetValue((byte)frBits, out var rate))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate data received.");
                return CFrameRate.DefaultFrameRate;
            }

            return rate;
        }

        void EvaluateTimecode(CFrameRate frameRate, byte hour, byte minute, byte seconds, byte frames)
        {
            var tc = new Timecode(frameRate, hour, minute, seconds, frames);
            RaiseTimecodeAvailable(frameRate, tc);
        }

        /// <summary>
        /// Every emitted timecode passes through here, whether decoded, inserted or shifted, and
        /// becomes the base for the next one-frame shift.
        /// </summary>
        void RaiseTimecodeAvailable(CFrameRate frameRate, Timecode tc)
        {
            PriroraAssert.Assert(tc != null);
            PriroraAssert.Assert(frameRate != null);

            var args = new TimecodeAndFrameRateEventArgs(frameRate, tc, false);

            timecodeAvailable?.Invoke(this, args);
            lastEvArgs = args;
        }

        static byte ToHighNibble(byte value) => (byte)(value << 4);

        static byte GetHighNibble(byte value) => (byte)(value >> 4);

        static byte GetLowNibble(byte value) => (byte)(value & 0b0000_1111);

        /// <summary>
        /// Order matters: direction is worked out against the previous lastmsg before lastmsg is
        /// overwritten, and the rollover check then uses that new direction.
        /// </summary>
        void CheckMessageRxd(QuarterFrameMessages msg)
        {
            lock (_lock)
            {
                cache.Add(msg);
            }

            UpdateDirection(msg);
            CheckRollover(msg);
            lastmsg = msg;

            // Only FrameNumberLsb and RateAndHourMsb can close a cycle, as the last piece when
            // travelling backward and forward respectively.
            var shouldEvaluate = ShouldEvaluateTimecode(msg);
            if (shouldEvaluate == false)
                return;

            // A count of one means this closing type just opened the cycle, so collection goes on
            // without a reset.
            if (cache.Count == 1)
                return;

            // If all quarter frames were received...
            if (cache.Count == qtrFramesPerTcFrame)
            {
                // Restarts the 100 ms window in which UpdateDirection keeps a known direction.
                lastTick = Environment.TickCount;
                EvaluateTimecode(crate, hours, minutes, seconds, frames);
            }
            else
            {
                if (!thrott.ShouldThrottle())
                    trace.TraceEvent(TraceEventType.Warning, 0, "Dropping timecode frame as some quarter frame messages were not received.");
            }

            ResetState();    // Get ready for next tc frame
        }

        /// <summary>
        /// Tracks the direction (forward or backward) in which the quarter frames arrive.
        /// </summary>
        /// <param name="msg">Current message</param>
        void UpdateDirection(QuarterFrameMessages msg)
        {
            // A gap of more than 100 ms since the last complete timecode clears the direction.
            // Unchecked int subtraction keeps the difference right when TickCount wraps.
            if (unchecked(Environment.TickCount - (int)lastTick) > 100)
            {
                state = null;
                return;
            }

            // FrameNumberLsb counts as Forward only after another FrameNumberLsb. Other types
            // compare enum order, so SecondLsb after FrameNumberMsb gives Forward, and MinuteLsb
            // after MinuteMsb gives Backward.
            if (msg == QuarterFrameMessages.FrameNumberLsb)
            {
                state = lastmsg == QuarterFrameMessages.FrameNumberLsb ? State.Forward : State.Backward;
            }
            else
            {
                state = msg > lastmsg ? State.Forward : State.Backward;
            }
        }

        void CheckRollover(QuarterFrameMessages msg)
        {
            if (!state.HasValue)
                return;

            // Check for rollover.
            switch (state.Value)
            {
                case State.Forward:
                    // With eight piece types, the half-way piece is 3 (SecondMsb) going forward
                    // and 4 (MinuteLsb) going backward.
                    if ((int)msg == qtrFramesPerTcFrame / 2 - 1)
                        RaiseAdjacentFrame();

                    break;
                case State.Backward:
                    if ((int)msg == qtrFramesPerTcFrame / 2)
                        RaiseAdjacentFrame();

                    break;
            }
        }

        /// <summary>
        /// Emits the last raised timecode moved one frame in the current direction, or nothing
        /// before any timecode is raised or after Reset. It uses the stored rate because crate may
        /// still be null mid-cycle, and the shifted result becomes the new lastEvArgs.
        /// </summary>
        void RaiseAdjacentFrame()
        {
            if (lastEvArgs == null)
                return;

            var tc = (Timecode)lastEvArgs.Timecode.Clone();

            // Shift the timecode ahead/back by one frame. Assumption is the missing tc frame is infront/after the last known frame.
            if (state == State.Forward)
                tc.ForwardOneFrame();
            else
                tc.BackOneFrame();

            RaiseTimecodeAvailable(lastEvArgs.FrameRate, tc);
        }

        bool ShouldEvaluateTimecode(QuarterFrameMessages msg) =>
            msg == QuarterFrameMessages.FrameNumberLsb
            || msg == QuarterFrameMessages.RateAndHourMsb;

        /// <summary>
        /// Full clear: the per-cycle data plus timing, direction and the last event.
        /// </summary>
        void Reset()
        {
            ResetState();
            lastTick = 0;
            state = null;
            lastEvArgs = null;
        }

        /// <summary>
        /// Per-cycle clear, run after every closed cycle, whether complete or dropped.
        /// </summary>
        void ResetState()
        {
            cache.Clear();
            frames = seconds = minutes = hours = 0;
            crate = null;
        }
    }
}
