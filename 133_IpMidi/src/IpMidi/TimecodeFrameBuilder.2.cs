/*
 * Assembles MIDI timecode from quarter-frame bytes. The upper nibble of each byte names a message
 * type, and its four data bits are merged into one nibble of frames, seconds, minutes or hours.
 * The builder records which types it has seen. When a FrameNumberLsb or RateAndHourMsb arrives, it
 * raises TimecodeBuilt if every type is present, drops the frame if some are missing, and then
 * resets. Full-frame messages bypass this state and raise a timecode immediately.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IpMidi;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace IpMidi
{
    internal class TimecodeFrameBuilder
    {
        #region Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TimecodeFrameBuilder");
        /// <summary>
        /// A timecode is raised only when this many distinct types have been seen since the last
        /// reset.
        /// </summary>
        private static readonly int messageTypeCount = Enum.GetValues( typeof( MidiTimecode.QuarterFrameMessages ) ).Length;
        /// <summary>
        /// Static, so all builders share one limit on how often malformed-input warnings are
        /// traced.
        /// </summary>
        private static readonly HotThrottler throttler = new HotThrottler( 0.1, 1000, 0.5 );
        /// <summary>
        /// Keys keep the rate bits in place at bits 1–2, so after DecodeFrameRate masks its input
        /// only 0, 2, 4 and 6 occur.
        /// </summary>
        private static readonly Dictionary<byte, CFrameRate> frameRates = new Dictionary<byte, CFrameRate>()
        {
            { 0, new CFrameRate(24, false) },
            { 2, new CFrameRate(25, false) },
            { 4, new CFrameRate(30, true) },
            { 6, new CFrameRate(30, false) }
        };

        private readonly object receivedLock = new object();
        /// <summary>
        /// The distinct quarter-frame types received since the last reset; a repeated type counts
        /// once.
        /// </summary>
        private readonly HashSet<MidiTimecode.QuarterFrameMessages> receivedMessages = new HashSet<MidiTimecode.QuarterFrameMessages>();

        private byte frames = 0;
        private byte seconds = 0;
        private byte minutes = 0;
        private byte hours = 0;
        /// <summary>
        /// Null until a RateAndHourMsb arrives, and again after every reset.
        /// </summary>
        private CFrameRate frameRate;

        #endregion Fields

        #region Constructors

        public TimecodeFrameBuilder()
        {
        }

        #endregion Constructors

        #region Event handling

        public event EventHandler<TimecodeEventArgs> TimecodeBuilt;

        #endregion Event handling

        #region Methods

        public void ProcessFullFrame(byte hourByte, byte minutes, byte seconds, byte frames )
        {
            // Hours are the low five bits. Shifting right by four moves bits 5–6 to bits 1–2 for
            // DecodeFrameRate, so 0x61 gives hour 1 and rate key 6.
            byte third = (byte)(hourByte & 0b11111);
            CFrameRate frameRate = TimecodeFrameBuilder.DecodeFrameRate((byte)(hourByte >> 4));

            // A full frame neither reads nor resets the quarter-frame state.
            RaiseTimecode(frameRate, third, minutes, seconds, frames);
        }

        public void ProcessQuarterFrame(byte[] data)
        {
            // A wrong length is traced, with throttling, but only an empty array is rejected; a
            // longer array is decoded from its first byte alone.
            if (data.Length != 1)
            {
                if (!TimecodeFrameBuilder.throttler.ShouldThrottle())
                {
                    TimecodeFrameBuilder.trace.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Quarter frame message has an incorrect number of bytes." );
                }

                if (data.Length == 0)
                {
                    return;
                }
            }

            byte messageContents = data[0];
            byte messageType = TimecodeFrameBuilder.GetMessageType(messageContents);
            byte dataBits = TimecodeFrameBuilder.GetDataBits(messageContents);

            // For example, 0x35 is type 3 with data bits 5.
            switch (messageType)
            {
                case (byte)MidiTimecode.QuarterFrameMessages.FrameNumberLsb:
                    // LSB messages replace the low nibble and keep the high one; MSB messages do
                    // the reverse, so the halves can arrive in either order. Frames 0x05 followed
                    // by an MSB with data 1 gives 0x15, frame 21.
                    this.frames = (byte)((this.frames & 0b11110000) | dataBits);
                    this.MarkReceived(MidiTimecode.QuarterFrameMessages.FrameNumberLsb);
                    break;
                case (byte)MidiTimecode.QuarterFrameMessages.FrameNumberMsb:
                    byte highBits = TimecodeFrameBuilder.ToHighNibble(dataBits);
                    this.frames = (byte)((this.frames & 0b00001111) | highBits);
                    this.MarkReceived(MidiTimecode.QuarterFrameMessages.FrameNumberMsb);
                    break;
                case (byte)MidiTimecode.QuarterFrameMessages.SecondLsb:
                    this.seconds = (byte)((this.seconds & 0b11110000) | dataBits);
                    this.MarkReceived(MidiTimecode.QuarterFrameMessages.SecondLsb);
                    break;
                case (byte)MidiTimecode.QuarterFrameMessages.SecondMsb:
                    this.seconds = (byte)((this.seconds & 0b00001111) | TimecodeFrameBuilder.ToHighNibble(dataBits));
                    this.MarkReceived(MidiTimecode.QuarterFrameMessages.SecondMsb);
                    break;
                case (byte)MidiTimecode.QuarterFrameMessages.MinuteLsb:
                    this.minutes = (byte)((this.minutes & 0b11110000) | dataBits);
                    this.MarkReceived(MidiTimecode.QuarterFrameMessages.MinuteLsb);
                    break;
                case (byte)MidiTimecode.QuarterFrameMessages.MinuteMsb:
                    this.minutes = (byte)((this.minutes & 0b00001111) | ToHighNibble(dataBits));
                    this.MarkReceived(MidiTimecode.QuarterFrameMessages.MinuteMsb);
                    break;
                case (byte)MidiTimecode.QuarterFrameMessages.HourLsb:
                    this.hours = (byte)((this.hours & 0b11110000) | dataBits);
                    this.MarkReceived(MidiTimecode.QuarterFrameMessages.HourLsb);
                    break;
                case (byte)MidiTimecode.QuarterFrameMessages.RateAndHourMsb:
                    // Only bit 0 belongs to the hour, where it becomes bit 4; bits 1–2 are the
                    // rate. HourLsb data 7 with this data 0b0111 gives hours 0x17 (23) and rate
                    // key 6.
                    byte hourMsb = (byte)((dataBits & 0b1) << 4);
                    this.hours = (byte)((this.hours & 0b00001111) | hourMsb);
                    this.frameRate = TimecodeFrameBuilder.DecodeFrameRate(dataBits);
                    this.MarkReceived(MidiTimecode.QuarterFrameMessages.RateAndHourMsb);
                    break;
                default:
                    // A type with no case leaves all state unchanged; this trace is not throttled.
                    TimecodeFrameBuilder.trace.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Invalid quarter frame message" );
                    break;
            }
        }

        private static CFrameRate DecodeFrameRate(byte rateBits)
        {
            // Keeps bits 1 and 2 only; bit 0, which a quarter frame uses for the hour, is dropped.
            byte d = (byte)(rateBits & 0b00000110);

            if (TimecodeFrameBuilder.frameRates.TryGetValue(d, out CFrameRate e))
            {
                return e;
            }
            else
            {
                TimecodeFrameBuilder.trace.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Invalid frame rate data received." );

                return CFrameRate.DefaultFrameRate;
            }
        }

        private void RaiseTimecode(CFrameRate frameRate, byte hours, byte minutes, byte seconds, byte frames)
        {
            // Checks the parameter rather than the field, since a full frame may arrive after a
            // reset, when the field is null.
            PriroraAssert.Assert(frameRate != null);
            Timecode sbp = new Timecode( frameRate, hours, minutes, seconds, frames );

            this.TimecodeBuilt?.Invoke( this, new TimecodeEventArgs( frameRate, sbp ) );
        }

        private static byte ToHighNibble(byte value)
        {
            return (byte)(value << 4);
        }

        private static byte GetMessageType(byte value)
        {
            return (byte)(value >> 4);
        }

        private static byte GetDataBits(byte value)
        {
            return (byte)(value & 0b00001111);
        }

        private void MarkReceived(MidiTimecode.QuarterFrameMessages message)
        {
            lock (this.receivedLock)
            {
                this.receivedMessages.Add( message );
            }

            // Either of these two types closes a frame. If it is the only type seen so far, it
            // begins a new set and nothing is reset. Otherwise the frame is raised when every type
            // is present, or dropped with a throttled warning, and state is reset in both cases.
            // For example, starting with SecondLsb through RateAndHourMsb collects six types, so
            // that frame is dropped and the next set starts clean.
            if ((message == MidiTimecode.QuarterFrameMessages.FrameNumberLsb) || (message == MidiTimecode.QuarterFrameMessages.RateAndHourMsb))
            {
                if (this.receivedMessages.Count == 1)
                {
                    return;
                }
                else if (this.receivedMessages.Count == TimecodeFrameBuilder.messageTypeCount)
                {
                    this.RaiseTimecode(this.frameRate, this.hours, this.minutes, this.seconds, this.frames );
                }
                else
                {
                    if (!TimecodeFrameBuilder.throttler.ShouldThrottle())
                    {
                        TimecodeFrameBuilder.trace.TraceEvent( System.Diagnostics.TraceEventType.Warning, 0, "Dropping timecode frame as some quarter frame messages were not received." );
                    }
                }

                this.Reset();
            }
        }

        private void Reset()
        {
            // Clearing the nibbles keeps old digits out of the next partial set.
            hours = minutes = seconds = frames = 0;
            this.frameRate = null;
            this.receivedMessages.Clear();
        }

        #endregion Methods
    }
}
