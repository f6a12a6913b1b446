/*
 * Rebuilds MIDI timecode from full-frame and quarter-frame messages and raises TimecodeAvailable
 * for each decoded or estimated frame. ProcessFullFrameMessage clears all state and sends its
 * timecode at once. ProcessQuarterFrameMessage splits each byte into a message type and a four-bit
 * value, merges the value into the frames, seconds, minutes or hours field, and hands off to
 * HandleQuarterFrame, which records the type, tracks playback direction and, at a cycle boundary,
 * sends the assembled timecode only if every quarter-frame type arrived. Between complete frames
 * it can raise one extra frame stepped from the last sent timecode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.MidiUtilsLib.MidiTimecode;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MidiUtils
{
    /// <summary>
    ///     Call ProcessQuarterFrameMessage to pass MIDI data, subscribe to TimecodeAvailable
    /// </summary>
    internal class TimecodeFrameBuilder
    {
        private static readonly SeverityTraceSource Log = new("TimecodeFrameBuilder");

        /// <summary>
        /// Number of distinct quarter-frame types; a frame is sent only when the received set
        /// reaches this size, and half of it picks the interpolation point.
        /// </summary>
        private static readonly int QuarterFrameMessageCount = Enum.GetValues(typeof(QuarterFrameMessages)).Length;

        // Some throttling, as we might get this error a lot.
        private static readonly HotThrottler ErrorThrottler = new(0.1, 1000, 0.5);

        /// <summary>
        /// Keys are the two rate bits already in place as bits 1 and 2, which is what
        /// DecodeFrameRate leaves after masking with 0x6.
        /// </summary>
        private static readonly Dictionary<byte, CFrameRate> FrameRatesByCode = new()
        {
            { 0, new CFrameRate(24, false) }, // 00: 24fps
            { 2, new CFrameRate(25, false) }, // 01: 25fps
            { 4, new CFrameRate(30, true) }, // 10: 30fps drop frame
            { 6, new CFrameRate(30, false) } // 11: 30fps
        };

        private readonly object syncRoot = new object();

        private byte frames;

        private byte seconds;
        private byte minutes;
        private byte hours;
        private CFrameRate frameRate;
        /// <summary>
        /// Set of quarter-frame types seen since the last clear; duplicates do not raise the count.
        /// </summary>
        private readonly HashSet<QuarterFrameMessages> receivedMessages;
        private const int SingleMessageCount = 0x1;
        /// <summary>
        /// Direction is only tracked while a complete frame was sent within this many milliseconds.
        /// </summary>
        private const long DirectionTimeoutMs = 100;

        // People can subscribe to this to be notified on a frame by frame basis.
        public event EventHandler<TimecodeAndFrameRateEventArgs> TimecodeAvailable;

        public TimecodeFrameBuilder()
        {
            receivedMessages = new HashSet<QuarterFrameMessages>();
        }

        public void ProcessFullFrameMessage(byte hoursAndRate, byte fullMinutes, byte fullSeconds, byte fullFrames)
        {
            ResetState();

            // Example: 0x61 gives hours 0x61 & 0x1f = 1, and 0x61 >> 4 = 6 masks to code 6, 30 fps
            // non-drop.
            var fullHours = (byte)(hoursAndRate & 0x1f);
            var rate = DecodeFrameRate((byte)(hoursAndRate >> 4));
            SendTimecode(rate, fullHours, fullMinutes, fullSeconds, fullFrames);
        }

        public void ProcessQuarterFrameMessage(byte[] data)
        {
            // The throttler is only consulted when the length is wrong, and the message is then
            // still decoded from its first byte.
            if (data.Length != 1 && !ErrorThrottler.ShouldThrottle())
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Quarter frame message has an incorrect number of bytes.");
            }

            var message = data[0];
            var messageType = GetHighNibble(message);
            var value = GetLowNibble(message);

            switch (messageType)
            {
                case 0x0:
                    // Each pair of types writes one nibble of a field, keeping the other nibble so
                    // the two halves can arrive in either order.
                    frames = (byte)((frames & 0xf0) | value);
                    HandleQuarterFrame(QuarterFrameMessages.FrameNumberLsb);
                    break;

                case 0x1:
                    byte framesHigh = ShiftToHighNibble(value);
                    frames = (byte)((frames & 0xf) | framesHigh);
                    HandleQuarterFrame(QuarterFrameMessages.FrameNumberMsb);
                    break;

                case 0x2:
                    seconds = (byte)((seconds & 0xf0) | value);
                    HandleQuarterFrame(QuarterFrameMessages.SecondLsb);
                    break;

                case 0x3:
                    var secondsHigh = ShiftToHighNibble(value);
                    seconds = (byte)((seconds & 0xf) | secondsHigh);
                    HandleQuarterFrame(QuarterFrameMessages.SecondMsb);
                    break;

                case 0x4:
                    minutes = (byte)((minutes & 0xf0) | value);
                    HandleQuarterFrame(QuarterFrameMessages.MinuteLsb);
                    break;

                case 0x5:
                    var minutesHigh = ShiftToHighNibble(value);
                    minutes = (byte)((minutes & 0xf) | minutesHigh);
                    HandleQuarterFrame(QuarterFrameMessages.MinuteMsb);
                    break;

                case 0x6:
                    hours = (byte)((hours & 0xf0) | value);
                    HandleQuarterFrame(QuarterFrameMessages.HourLsb);
                    break;

                case 0x7:
                    // Bit 0 of the value is bit 4 of the hours and bits 1 and 2 are the rate code;
                    // for 0x73 the hours gain 16 and code 2 selects 25 fps.
                    var hoursHighBit = (byte)(value & 0x1);
                    hours = (byte)((hours & 0xf) | (hoursHighBit << 4));
                    frameRate = DecodeFrameRate(value);

                    HandleQuarterFrame(QuarterFrameMessages.RateAndHourMsb);
                    break;

                // High nibbles 8 to 15 land here and change no state.
                default:
                    Log.TraceEvent(TraceEventType.Error, 0, "Invalid quarter frame message");
                    break;
            }
        }

        public void Reset()
        {
            ResetState();
        }

        private static CFrameRate DecodeFrameRate(byte rateBits)
        {
            var code = (byte)(rateBits & 0x6);
            if (!FrameRatesByCode.TryGetValue(code, out var rate))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate data received.");
                return CFrameRate.DefaultFrameRate;
            }

            return rate;
        }

        private void SendTimecode(CFrameRate rate, byte timecodeHours, byte timecodeMinutes, byte timecodeSeconds, byte timecodeFrames)
        {
            Timecode timecode = new(rate, timecodeHours, timecodeMinutes, timecodeSeconds, timecodeFrames);
            RaiseTimecodeAvailable(rate, timecode);
        }

        private long lastCompleteTickCount;
        private QuarterFrameMessages lastMessage;
        private enum PlaybackDirection
        {
            Forward,
            Backward
        }

        private PlaybackDirection? direction;
        private TimecodeAndFrameRateEventArgs lastTimecode;

        private void RaiseTimecodeAvailable(CFrameRate rate, Timecode timecode)
        {
            PriroraAssert.Assert(timecode != null);
            PriroraAssert.Assert(rate != null);

            TimecodeAndFrameRateEventArgs args = new(rate, timecode, false);
            TimecodeAvailable?.Invoke(this, args);

            // Stored after the handlers run, and also for interpolated frames, so the next
            // interpolation steps from whatever was sent last.
            lastTimecode = args;
        }

        private static byte ShiftToHighNibble(byte value)
        {
            return (byte)(value << 4);
        }

        private static byte GetHighNibble(byte value)
        {
            return (byte)(value >> 4);
        }

        private static byte GetLowNibble(byte value)
        {
            return (byte)(value & 0x0f);
        }

        private void HandleQuarterFrame(QuarterFrameMessages message)
        {
            lock (syncRoot)
            {
                receivedMessages.Add(message);
            }

            // Direction must be computed before lastMessage is overwritten, since it compares the
            // new type with the previous one.
            UpdateDirection(message);
            InterpolateFrameIfNeeded(message);

            lastMessage = message;

            if (!IsFrameBoundary(message))
            {
                return;
            }

            // A boundary type that is alone in the set starts a new cycle and is kept: running
            // forward, RateAndHourMsb completes a cycle and clears it, so the following
            // FrameNumberLsb finds one entry and survives as the first message of the next frame.
            if (receivedMessages.Count == SingleMessageCount)
            {
                return;
            }

            if (receivedMessages.Count == QuarterFrameMessageCount)
            {
                // Marks the time of the last complete frame, which UpdateDirection uses for its
                // timeout.
                lastCompleteTickCount = Environment.TickCount;
                SendTimecode(frameRate, hours, minutes, seconds, frames);
            }
            else if (!ErrorThrottler.ShouldThrottle())
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "Dropping timecode frame as some quarter frame messages were not received.");
            }

            // Clears after a sent or dropped frame so the next cycle starts empty.
            ClearFrameData();
        }

        private void UpdateDirection(QuarterFrameMessages message)
        {
            // More than 100 ms since the last complete frame clears the direction and so stops
            // interpolation.
            if (Environment.TickCount - lastCompleteTickCount > DirectionTimeoutMs)
            {
                direction = null;

                return;
            }

            if (message == QuarterFrameMessages.FrameNumberLsb)
            {
                // FrameNumberLsb right after RateAndHourMsb is the wrap from the last type to the
                // first, so it counts as forward; otherwise types are compared by their enum
                // order.
                direction = lastMessage == QuarterFrameMessages.RateAndHourMsb ?
                    PlaybackDirection.Forward :
                    PlaybackDirection.Backward;
            }
            else
            {
                direction = message > lastMessage ?
                    PlaybackDirection.Forward :
                    PlaybackDirection.Backward;
            }
        }

        private void InterpolateFrameIfNeeded(QuarterFrameMessages message)
        {
            if (direction == null)
            {
                return;
            }
            switch (direction.Value)
            {
                // Fires at the midpoint of the cycle: with N types, at value N/2 - 1 going forward
                // and N/2 going backward.
                case PlaybackDirection.Forward when (int)message == QuarterFrameMessageCount / 2 - 1:
                    SendInterpolatedFrame();
                    break;

                case PlaybackDirection.Backward when (int)message == QuarterFrameMessageCount / 2:
                    SendInterpolatedFrame();
                    break;
            }
        }

        private void SendInterpolatedFrame()
        {
            // No timecode has been sent since construction or the last reset, so there is nothing
            // to step from.
            if (lastTimecode == null)
            {
                return;
            }

            // Steps a clone of the last sent timecode by one frame in the current direction and
            // sends it with that timecode's frame rate.
            Timecode timecode = (Timecode)lastTimecode.Timecode.Clone();
            if (direction == PlaybackDirection.Forward)
            {
                timecode.ForwardOneFrame();
            }
            else
            {
                timecode.BackOneFrame();
            }

            RaiseTimecodeAvailable(lastTimecode.FrameRate, timecode);
        }

        private bool IsFrameBoundary(QuarterFrameMessages message)
        {
            // If we get a new 00 or a QuarterFrameMessages.RateAndHourMsb message we need to reset.
            return (message == QuarterFrameMessages.FrameNumberLsb) || (message == QuarterFrameMessages.RateAndHourMsb);
        }

        private void ResetState()
        {
            // Unlike ClearFrameData, also forgets the direction, the last-complete time and the
            // last sent timecode, which stops interpolation until a new frame is sent.
            ClearFrameData();
            lastCompleteTickCount = 0;
            direction = null;
            lastTimecode = null;
        }

        private void ClearFrameData()
        {
            frames = seconds = minutes = hours = 0x0;
            frameRate = null;
            receivedMessages.Clear();
        }
    }
}
