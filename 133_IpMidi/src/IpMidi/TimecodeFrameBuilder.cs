using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.IpMidi;

namespace IpMidi
{
    /// <summary>
    /// Rebuilds timecode from the eight quarter frame nibbles. Between full rebuilds it steps the
    /// last published timecode by one frame at each frame boundary, in the detected counting
    /// direction.
    /// </summary>
    class TimecodeFrameBuilder
    {
        readonly object syncRoot = new Object();

        static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("TimecodeFrameBuilder");

        /// <summary>
        /// The number of quarter frame message kinds sets when a rebuild is complete and which
        /// halfway messages trigger a frame step.
        /// </summary>
        static readonly int quarterFrameMessageCount = Enum.GetValues(typeof(MidiTimecode.QuarterFrameMessages)).Length;

        /// <summary>
        /// Milliseconds after the last full frame beyond which the counting direction is no longer trusted.
        /// </summary>
        const long MaxQuarterFrameAgeMs = 100;
        
        byte frames;
        byte seconds;
        byte minutes;
        byte hours;
        CFrameRate frameRate;
        long lastFullFrameTick;
        MidiTimecode.QuarterFrameMessages previousMessage;
        CountDirection? direction = null;

        readonly HashSet<MidiTimecode.QuarterFrameMessages> receivedMessages;

        /// <summary>
        /// The last timecode published. It is used to step one frame forward or back when a frame boundary is reached.
        /// </summary>
        MtcTimecodeEventArgs lastTimecode;

        const int QuarterFrameDataLength = 1;

        static readonly HotThrottler warningThrottler = new HotThrottler(0.1, 1000, 0.5);
        public event EventHandler<MtcTimecodeEventArgs> FrameBuilt;

        /// <summary>
        /// Keys are the rate bits already shifted down one place and masked with 6, so only the
        /// even codes 0, 2, 4 and 6 occur.
        /// </summary>
        static readonly Dictionary<byte, CFrameRate> frameRatesByCode = new Dictionary<byte, CFrameRate>()
                { {0, new CFrameRate(24, false)}, 
                            {2, new CFrameRate(25, false)}, 
                            {4, new CFrameRate(30, true)}, 
                            {6, new CFrameRate(30, false)} };
        
        public TimecodeFrameBuilder()
        {

            this.receivedMessages = new HashSet<MidiTimecode.QuarterFrameMessages>();
        }

        /// <summary>
        /// Handle a full frame timecode, which is received for example when a locate happens. It gets built into a Timecode object which is then published.
        /// </summary>
        /// <param name="hoursAndRate">Hours in the low five bits and the frame rate above them.</param>
        /// <param name="minutes">Minutes.</param>
        /// <param name="seconds">Seconds.</param>
        /// <param name="frames">Frames.</param>
        public void ProcessFullFrame(
           byte hoursAndRate,
           byte minutes,
           byte seconds,
           byte frames)
        {
            // ResetAll drops direction and lastTimecode, so stepping stays off until quarter
            // frames have produced a complete rebuild again.
            this.ResetAll();
            // Bits 0, 1, 2, 3, 4 (indexed at 0): hours
            byte hours = (byte)(hoursAndRate & 0x1F);
            // Shifting by 4 leaves the rate bits at positions 1 and 2, where ParseFrameRate masks
            // with 6. For example 0x61 >> 4 = 6, which is 30 fps.
            CFrameRate rate = ParseFrameRate((byte)(hoursAndRate >> 4));
            this.BuildTimecode(rate, hours, minutes, seconds, frames);
        }


        /// <summary>
        /// Handle a quarter frame timecode, which may be received at a rate of about 100 per
        /// second.
        /// </summary>
        /// <param name="data">The quarter frame data; the first byte holds the message type and its value.</param>
        public void ProcessQuarterFrame(byte[] data)
        {
            // Quarter frame messages are expected to be a single byte
            if (data.Length != 1 && !warningThrottler.ShouldThrottle())
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Quarter frame message has an incorrect number of bytes.");
            }
            // A short array logs an error above but stops here; longer arrays are processed using
            // only their first byte.
            if (data.Length < QuarterFrameDataLength)
            {
                return;
            }

            // The high nibble names which field the message carries and the low nibble is its
            // four-bit value. For example 0x35 sets the seconds high nibble to 5.
            byte expectedQuarterFrameMessage = data[0];
            byte messageType = GetHighNibble(expectedQuarterFrameMessage);
            byte value = GetLowNibble(expectedQuarterFrameMessage);

            switch (messageType)
            {
                case 0:
                    // FrameLsb
                    this.frames = (byte)((this.frames & 0xF0) | value);
                    this.RecordQuarterFrame(MidiTimecode.QuarterFrameMessages.FrameNumberLsb);
                    break;
                case 1:
                    // FrameMsb
                    byte frameHigh = ToHighNibble(value);
                    this.frames =
                        (byte)((this.frames & 0x0F) | frameHigh);
                    this.RecordQuarterFrame(MidiTimecode.QuarterFrameMessages.FrameNumberMsb);
                    break;
                case 2:
                    // SecondLsb
                    this.seconds = (byte)((this.seconds & 0xF0) | value);
                    this.RecordQuarterFrame(MidiTimecode.QuarterFrameMessages.SecondLsb);
                    break;
                case 3:
                    // SecondMsb
                    byte secondHigh = ToHighNibble(value);
                    this.seconds =
                        (byte)((this.seconds & 0x0F) | secondHigh);
                    this.RecordQuarterFrame(MidiTimecode.QuarterFrameMessages.SecondMsb);
                    break;
                case 4:
                    // MinuteLsb
                    this.minutes = (byte)((this.minutes & 0xF0) | value);
                    this.RecordQuarterFrame(MidiTimecode.QuarterFrameMessages.MinuteLsb);
                    break;
                case 5:
                    // MinuteMsb
                    byte minuteHigh = ToHighNibble(value);
                    this.minutes =
                        (byte)((this.minutes & 0x0F) | minuteHigh);
                    this.RecordQuarterFrame(MidiTimecode.QuarterFrameMessages.MinuteMsb);
                    break;
                case 6:
                    // HourLsb
                    this.hours = (byte)((this.hours & 0xF0) |
                                              value);
                    this.RecordQuarterFrame(MidiTimecode.QuarterFrameMessages.HourLsb);
                    break;
                case 7: // Rate and Hour MSB
                    // Bottom bit of bit 1 is hour bit.
                    byte hourHigh = (byte)(value & 0x01);
                    this.hours =
                        (byte)((this.hours & 0x0F) |
                               ((byte)(hourHigh << 4)));

                    // Now parse bits 3 and 4 for the frame rate...
                    this.frameRate = ParseFrameRate(value);
                    this.RecordQuarterFrame(MidiTimecode.QuarterFrameMessages.RateAndHourMsb);
                    break;
                default:
                    trace.TraceEvent(TraceEventType.Error, 0, "Invalid quarter frame message");
                    break;
            }
        }

        /// <summary>
        /// Discards any partially built timecode together with the state used to step between frames.
        /// </summary>
        public void Reset()
        {
            this.ResetAll();
        }


        static CFrameRate ParseFrameRate(byte rateBits)
        {
            byte rateCode = (byte)(rateBits & 6);

            CFrameRate rate;
            if (!frameRatesByCode.TryGetValue(rateCode, out rate))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate data received.");
                return CFrameRate.DefaultFrameRate;
            }

            return rate;
        }

        void BuildTimecode(
            CFrameRate frameRate,
            byte hours,
            byte minutes,
            byte seconds,
            byte frames)
        {
            // Hour, Minute, Second, Frame, RateAndSub
            Timecode timecode = new Timecode(
                frameRate,
                hours,
                minutes,
                seconds,
                frames);
            this.PublishTimecode(frameRate, timecode);
        }

        void PublishTimecode(
            CFrameRate frameRate,
            Timecode timecode)
        {
            PriroraAssert.Assert(timecode != null);
            PriroraAssert.Assert(frameRate != null);
            MtcTimecodeEventArgs args = new MtcTimecodeEventArgs(frameRate,
                                                                        timecode,
                                                                        false);
            this.FrameBuilt?.Invoke(this, args);
            this.lastTimecode = args;
        }

        /// <summary>
        /// Generic transform routine. Puts least significant four bits in most significant place.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static byte ToHighNibble(byte value)
        {
            return (byte)((value << 4));
        }

        /// <summary>
        /// Generic transform routine. Puts most significant four bits in least significant place.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static byte GetHighNibble(byte value)
        {
            return (byte)((value >> 4));
        }

        /// <summary>
        /// Generic transform routine. Gets least significant bits.
        /// </summary> 
        /// <param name="value"></param>
        /// <returns></returns>
        static byte GetLowNibble(byte value)
        {
            return (byte)(value & 0x0F);
        }

        enum CountDirection
        {
            Forward,
            Backward,
        }

        /// <summary>
        /// Records the arrival of a quarter frame message and indicates whether a full timecode has been constructable with the messages received so far.
        /// </summary>
        /// <param name="message">The quarter frame message type</param>
        void RecordQuarterFrame(MidiTimecode.QuarterFrameMessages message)
        {
            // Only the Add is locked; the Count reads and Clear below run outside the lock.
            lock (this.syncRoot)
            {
                receivedMessages.Add(message);
            }

            // The direction has to be set from the previous message before previousMessage is
            // overwritten.
            this.UpdateDirection(message);
            this.StepAtFrameBoundary(message);

            this.previousMessage = message;

            // Completeness is judged only on FrameNumberLsb or RateAndHourMsb, since either of
            // them closes an eight-message sequence in one direction or the other.
            if (!this.IsFrameBoundary(message))
            {
                return;
            }

            // A lone boundary message is the first of a new run, so the collected fields are kept
            // for the rest of the sequence.
            if (this.receivedMessages.Count == 1)
            {
                // This is the first quarter frame message received
                // There is no timecode yet constructed so we don't have
                // anything to do
                return;
            }
            else if (this.receivedMessages.Count == quarterFrameMessageCount)
            {
                // rebuild timecode value
                this.lastFullFrameTick = Environment.TickCount;
                this.BuildTimecode(frameRate, hours, minutes, seconds, frames);
            }
            else if (!warningThrottler.ShouldThrottle())
            {
                // Defensively handle message stream. Recover from corruption etc.
                trace.TraceEvent(TraceEventType.Warning, 0, "Dropping timecode frame as some quarter frame messages were not received.");
            }

            // We will receive another message to start the count again,
            // so clear the list now while we wait.
            this.ClearPartialFrame();
        }

        /// <summary>
        /// Records and handles whether we're counting from the end or start of the frame, according to whether low or high messages arrive first.
        /// </summary>
        /// <param name="message">The quarter frame message type</param>
        void UpdateDirection(MidiTimecode.QuarterFrameMessages message)
        {
            // Reset a quarter frame position if it's been too long after the last full frame
            if (Environment.TickCount - this.lastFullFrameTick > MaxQuarterFrameAgeMs)
            {
                this.direction = null;
            }

            else if (message == MidiTimecode.QuarterFrameMessages.FrameNumberLsb)
            {
                // FrameNumberLsb following itself counts as forward; after any other message it is
                // taken as the wrap at the end of a reverse sequence.
                this.direction =
                    (this.previousMessage == MidiTimecode.QuarterFrameMessages.FrameNumberLsb)
                    ?
                    CountDirection.Forward : CountDirection.Backward;
            }
            else
            {
                this.direction =
                    (message > this.previousMessage) ?
                    CountDirection.Forward : CountDirection.Backward;
            }
        }

        /// <summary>
        /// Increments counting logic.
        /// </summary>
        /// <param name="message">The quarter frame message type</param>
        void StepAtFrameBoundary(MidiTimecode.QuarterFrameMessages message)
        {
            if (this.direction == null)
            {
                return;
            }
            switch(this.direction.Value)
            {
                case CountDirection.Forward:
                    // Steps at the message halfway through the sequence: the last of the first
                    // four going forward, the first of the second four going backward. With eight
                    // kinds these are messages 3 and 4.
                    if (message == (MidiTimecode.QuarterFrameMessages)(quarterFrameMessageCount / 2 - 1))
                    {
                        this.StepOneFrame();
                    }
                    break;
                case CountDirection.Backward:
                    if (message == (MidiTimecode.QuarterFrameMessages)(quarterFrameMessageCount / 2))
                    {
                        this.StepOneFrame();
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the last timecode by increasing or decreasing the frame count by 1.
        /// </summary>
        void StepOneFrame()
        {
            if (this.lastTimecode == null)
            {
                return;
            }
            // The clone keeps the published event args unchanged when this step is applied.
            Timecode timecode = (Timecode)this.lastTimecode.Timecode.Clone();
            if (this.direction == CountDirection.Forward)
            {
                timecode.ForwardOneFrame();
            }
            else
            {
                timecode.BackOneFrame();
            }

            // Carry on the rebuilding as if we received quarter frame messages again.
            this.PublishTimecode(this.lastTimecode.FrameRate, timecode);
        }

        /// <summary>
        /// When quarter message types 0 or 7 are received, it signals the beginning of a new full frame timecode count for quarter frames.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        bool IsFrameBoundary(MidiTimecode.QuarterFrameMessages message)
        {
            return (message == MidiTimecode.QuarterFrameMessages.FrameNumberLsb 
                || message == MidiTimecode.QuarterFrameMessages.RateAndHourMsb);
        }

        void ResetAll()
        {
            this.ClearPartialFrame();
            this.lastFullFrameTick = 0;
            this.direction = null;
            this.lastTimecode = null;
        }
        void ClearPartialFrame()
        {
            this.frames = this.seconds = this.minutes = this.hours = 0;
            this.frameRate = null;
            this.receivedMessages.Clear();
            
        }
    }
}
