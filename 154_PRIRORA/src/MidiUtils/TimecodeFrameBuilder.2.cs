/*
 * Rebuilds timecode from quarter-frame messages, each carrying one 4-bit piece of the frames,
 * seconds, minutes, hours or rate fields, and raises TimecodeReceived once every piece of a set
 * has arrived at a frame boundary. Full-frame messages reset all state and raise an event at once.
 * While sets keep completing within 100 ms of each other, the order of incoming pieces gives a
 * direction, and midway through each set the last raised timecode is stepped one frame that way
 * and raised again. Every event raised here carries the flag false, and each raised event becomes
 * the base for the next step.
 */
using PRIRORA.MidiUtilsLib.MidiTimecode;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MidiUtils
{
    /// <summary>
    /// Subscribes to quarter frame messages and generates valid timecode instances.
    /// </summary>
    internal class TimecodeFrameBuilder
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("TimecodeFrameBuilder");

        /// <summary>
        /// The number of distinct pieces that make up one complete set; half of it picks the midway
        /// piece for stepping.
        /// </summary>
        private static readonly int QuarterFrameMessageCount = Enum.GetValues(typeof(QuarterFrameMessages)).Length;

        private static readonly HotThrottler Throttler = new HotThrottler(0.1, 1000u, 0.5);

        /// <summary>
        /// Keys are the rate bits already shifted down one place and masked with 6, so only even
        /// values 0–6 occur.
        /// </summary>
        private static readonly Dictionary<byte, CFrameRate> FrameRatesByRateBits = new Dictionary<byte, CFrameRate>
                                                                  {
                                                                      { 0, new CFrameRate(24, false) },
                                                                      { 2, new CFrameRate(25, false) },
                                                                      { 4, new CFrameRate(30, true) },
                                                                      { 6, new CFrameRate(30, false) }
                                                                  };

        public event EventHandler<TimecodeAndFrameRateEventArgs> TimecodeReceived;

        public void ProcessFullFrame(byte hoursAndRate, byte minutes, byte seconds, byte frames)
        {
            // A full frame replaces any partial quarter-frame set and the stepping history, so
            // stale pieces are not mixed into later sets.
            ResetState();
            byte realHours = (byte) (hoursAndRate & 31);
            // Shifting by 4 moves the rate bits (5–6) to bits 1–2, where GetFrameRate's mask of 6
            // expects them; 0x61 >> 4 = 6 selects the 30/false rate.
            CFrameRate realFrameRate = GetFrameRate((byte) (hoursAndRate >> 4));
            BuildTimecode(realFrameRate, realHours, minutes, seconds, frames);
        }

        public void ProcessQuarterFrame(byte[] data)
        {
            if (data.Length != 1)
            {
                // Tracing is skipped whenever the shared throttler reports it should throttle,
                // which keeps a stream of bad messages from flooding the trace.
                if (!Throttler.ShouldThrottle())
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Quarter frame message has an incorrect number of bytes.");
                }
            }

            // The high nibble is the piece index and the low nibble its value; 0x35 is piece 3
            // with value 5.
            byte realMessageTypeByte = data[0];
            byte realQuarterFrameIndex = GetQuarterFrameIndex(realMessageTypeByte);
            byte realMessageComponent = GetMessageComponent(realMessageTypeByte);
            switch (realQuarterFrameIndex)
            {
                case 0:
                    // Each piece pair fills one field: the even piece sets the low nibble and the
                    // odd piece the high nibble. For example, pieces 0x2A then 0x31 give seconds
                    // 0x1A = 26.
                    frames = (byte) ((frames & 0xF0) | realMessageComponent);
                    OnQuarterFrameReceived(QuarterFrameMessages.FrameNumberLsb);
                    break;
                case 1:
                    byte realMessageComponentShifted = ShiftToHighNibble(realMessageComponent);
                    frames = (byte) ((frames & 0x0F) | realMessageComponentShifted);
                    OnQuarterFrameReceived(QuarterFrameMessages.FrameNumberMsb);
                    break;
                case 2:
                    seconds = (byte) ((seconds & 0xF0) | realMessageComponent);
                    OnQuarterFrameReceived(QuarterFrameMessages.SecondLsb);
                    break;
                case 3:
                    byte realSecondMsb = ShiftToHighNibble(realMessageComponent);
                    seconds = (byte) ((seconds & 0x0F) | realSecondMsb);
                    OnQuarterFrameReceived(QuarterFrameMessages.SecondMsb);
                    break;
                case 4:
                    minutes = (byte) ((minutes & 0xF0) | realMessageComponent);
                    OnQuarterFrameReceived(QuarterFrameMessages.MinuteLsb);
                    break;
                case 5:
                    byte realShiftedMinuteMsb = ShiftToHighNibble(realMessageComponent);
                    minutes = (byte) ((minutes & 0x0F) | realShiftedMinuteMsb);
                    OnQuarterFrameReceived(QuarterFrameMessages.MinuteMsb);
                    break;
                case 6:
                    hours = (byte) ((hours & 0xF0) | realMessageComponent);
                    OnQuarterFrameReceived(QuarterFrameMessages.HourLsb);
                    break;
                case 7:
                    // In the last piece only bit 0 belongs to the hour, as bit 4, so hours reach
                    // at most 31; bits 1–2 carry the rate.
                    byte realHourMsb = (byte) (realMessageComponent & 0x1);
                    byte realShiftedHourMsb = (byte) (realHourMsb << 4);
                    hours = (byte) ((hours & 0x0F) | realShiftedHourMsb);
                    frameRate = GetFrameRate(realMessageComponent);
                    OnQuarterFrameReceived(QuarterFrameMessages.RateAndHourMsb);
                    break;
                default:
                    // Indices 8–15 fit in the high nibble but have no piece, so they are traced
                    // and never recorded.
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Invalid quarter frame message");
                    break;
            }
        }

        public void Reset()
        {
            ResetState();
        }

        private static CFrameRate GetFrameRate(byte rateBits)
        {
            const byte realTcRateMask = 6;
            byte realRateIndex = (byte) (rateBits & realTcRateMask);
            CFrameRate realFrameRate;
            if (!FrameRatesByRateBits.TryGetValue(realRateIndex, out realFrameRate))
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate data received.");
                return CFrameRate.DefaultFrameRate;
            }

            return realFrameRate;
        }

        private void BuildTimecode(CFrameRate rate, byte timecodeHours, byte timecodeMinutes, byte timecodeSeconds, byte timecodeFrames)
        {
            Timecode realTimecode = new Timecode(rate, timecodeHours, timecodeMinutes, timecodeSeconds, timecodeFrames);
            RaiseTimecodeReceived(rate, realTimecode);
        }

        private void RaiseTimecodeReceived(CFrameRate rate, Timecode timecode)
        {
            PriroraAssert.Assert(timecode != null);
            PriroraAssert.Assert(rate != null);
            TimecodeAndFrameRateEventArgs realArgs = new TimecodeAndFrameRateEventArgs(rate, timecode, false);
            this.TimecodeReceived?.Invoke(this, realArgs);
            // Stored after the handlers run so that StepLastTimecode steps from the most recently
            // raised timecode, stepped ones included.
            lastTimecodeArgs = realArgs;
        }

        private static byte ShiftToHighNibble(byte value)
        {
            const byte realMessageComponentShift = 4;
            return (byte) (value << realMessageComponentShift);
        }

        private static byte GetQuarterFrameIndex(byte messageTypeByte)
        {
            const byte realQuarterFrameMask = 0xF0;
            const byte qfRealBits = 4;
            return (byte) ((messageTypeByte & realQuarterFrameMask) >> qfRealBits);
        }

        private static byte GetMessageComponent(byte messageTypeByte)
        {
            const byte realMessageComponentMask = 0x0F;
            return (byte) (messageTypeByte & realMessageComponentMask);
        }

        /// <summary>
        /// Order of the incoming pieces; it is null when no complete set arrived recently.
        /// </summary>
        private enum TimecodeDirection
        {
            Forwards,
            Backwards
        }

        private void OnQuarterFrameReceived(QuarterFrameMessages message)
        {
            lock (receivedMessagesLock)
            {
                // The set holds distinct pieces, so a repeated piece doesn't raise the count
                // toward a full set.
                receivedMessages.Add(message);
            }

            // Must run before previousMessage is updated, since it compares the new piece against
            // the previous one.
            UpdateDirection(message);
            StepTimecodeIfDue(message);
            
            previousMessage = message;
            // A forward run ends on RateAndHourMsb and a backward run on FrameNumberLsb, so only
            // those two pieces can close a set.
            if (!IsFrameBoundaryMessage(message))
            {
                // Not an interesting QF message.
                return;
            }

            // A boundary piece that is alone in the set has just opened a new run after the last
            // clear, for example piece 0 right after a forward set completed. It is kept rather
            // than cleared, so the run can build up to a full set.
            if (receivedMessages.Count == SingleMessageCount)
            {
                // We have not yet received two consecutive QF messages, cannot calculate sign of timecode difference.
                // Ignore current message set.
                return;
            }

            // Every piece must be present. Any count between the single-piece case and a full set
            // means pieces were lost, so that set is dropped and cleared.
            if (receivedMessages.Count == QuarterFrameMessageCount)
            {
                // Marks when the last complete set arrived; UpdateDirection allows stepping only
                // within 100 ms of it.
                lastFrameTickCount = Environment.TickCount;
                BuildTimecode(frameRate, hours, minutes, seconds, frames);
            }
            else if (!Throttler.ShouldThrottle())
            {
                Tracer.TraceEvent(TraceEventType.Warning, 0, "Dropping timecode frame as some quarter frame messages were not received.");
            }

            ClearQuarterFrameData();
        }

        private void UpdateDirection(QuarterFrameMessages message)
        {
            const long realQuarterFrameValuesCycleDuration = 100;
            // Environment.TickCount is in milliseconds. After more than 100 ms without a complete
            // set, direction is cleared, so no stepped timecodes are raised until sets arrive
            // again.
            if (Environment.TickCount - lastFrameTickCount > realQuarterFrameValuesCycleDuration)
            {
                direction = null;
                return;
            }

            // Piece 0 after piece 7 is the forward run wrapping round; after any other piece it is
            // treated as backwards, running down from 7 to 0.
            if (message == QuarterFrameMessages.FrameNumberLsb)
            {
                direction = previousMessage == QuarterFrameMessages.RateAndHourMsb ? TimecodeDirection.Forwards : TimecodeDirection.Backwards;
                return;
            }

            // The comparison uses the enum's underlying order of pieces.
            direction = message > previousMessage 
                            ? TimecodeDirection.Forwards 
                            : TimecodeDirection.Backwards;
        }

        private void StepTimecodeIfDue(QuarterFrameMessages message)
        {
            // Forward runs step on the piece just below the midpoint and backward runs on the
            // midpoint, so each direction steps once per set, about halfway through.
            int realHalfCount = QuarterFrameMessageCount / 2;
            if (!direction.HasValue)
            {
                return;
            }

            switch (direction.Value)
            {
                case TimecodeDirection.Forwards:
                    if ((int) message == realHalfCount - 1)
                    {
                        StepLastTimecode();
                    }
                    break;
                case TimecodeDirection.Backwards:
                    if ((int) message == realHalfCount)
                    {
                        StepLastTimecode();
                    }
                    break;
            }
        }

        private void StepLastTimecode()
        {
            // Before the first raised timecode, or after a reset, there is nothing to step from.
            if (lastTimecodeArgs == null)
            {
                return;
            }

            Timecode realSteppedTimecode = (Timecode) lastTimecodeArgs.Timecode.Clone();
            const TimecodeDirection realForwards = TimecodeDirection.Forwards;
            if (direction == realForwards)
            {
                // Forwards timecode.
                realSteppedTimecode.ForwardOneFrame();
            }
            else
            {
                // Backwards timecode.
                realSteppedTimecode.BackOneFrame();
            }

            // The frame rate comes from the previous event, not from the rate bits of the partial
            // set being assembled.
            RaiseTimecodeReceived(lastTimecodeArgs.FrameRate, realSteppedTimecode);
        }

        private bool IsFrameBoundaryMessage(QuarterFrameMessages message)
        {
            // These are the two ends of the run of pieces, one for each direction.
            return message == QuarterFrameMessages.FrameNumberLsb || message == QuarterFrameMessages.RateAndHourMsb;
        }

        private void ResetState()
        {
            // Beyond the partial set, this also clears the timing, the direction and the last
            // event, so stepping resumes only after a new complete timecode.
            ClearQuarterFrameData();
            lastFrameTickCount = 0;
            direction = null;
            lastTimecodeArgs = null;
        }

        private void ClearQuarterFrameData()
        {
            // Only the partial set is dropped; the direction and the last raised timecode survive,
            // so stepping can carry on into the next set.
            frames = seconds = minutes = hours = 0;
            frameRate = null;
            receivedMessages.Clear();
        }

        /// <summary>
        /// Binary values built nibble by nibble from quarter-frame pieces; they are valid only once
        /// the set is complete.
        /// </summary>
        private byte frames;
        private byte seconds;
        private byte minutes;
        private byte hours;
        private CFrameRate frameRate;

        /// <summary>
        /// Tick count in milliseconds from the last complete set; 0 after a reset.
        /// </summary>
        private long lastFrameTickCount;
        private QuarterFrameMessages previousMessage;
        private TimecodeDirection? direction;
        private TimecodeAndFrameRateEventArgs lastTimecodeArgs;

        private readonly object receivedMessagesLock = new object();
        /// <summary>
        /// Pieces seen in the current set; its count decides between building, keeping and dropping
        /// at each boundary.
        /// </summary>
        private readonly HashSet<QuarterFrameMessages> receivedMessages = new HashSet<QuarterFrameMessages>();

        /// <summary>
        /// The count at a boundary when that boundary piece is the only one held.
        /// </summary>
        private const int SingleMessageCount = 1;
    }
}
