namespace IpMidi
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using PRIRORA.IpMidi;
    using PRIRORA.IpMidi.MidiTimecode;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Accumulates the eight quarter-frame nibbles into a full timecode. A timecode is raised only
    /// when every piece of one cycle has arrived.
    /// </summary>
    internal class TimecodeFrameBuilder
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TimecodeFrameBuilder");

        // Number of quarter frame messages is derived at runtime from the number of values in the enum
        private static readonly int NumQtrFrameMessages = Enum.GetValues(typeof(QuarterFrameMessages)).Length;

        private static readonly HotThrottler FramesNotReceivedThrottler = new HotThrottler(0.1, 1000, 0.5);

        /// <summary>
        /// Keys are the rate bits already in position 1..2, which is why they are even.
        /// </summary>
        private static readonly Dictionary<byte, CFrameRate> FrameRateMap = new Dictionary<byte, CFrameRate>
            {
                { 0, new CFrameRate(24, false) },
                { 2, new CFrameRate(25, false) },
                { 4, new CFrameRate(30, true) },
                { 6, new CFrameRate(30, false) }
            };

        private readonly object syncRoot = new object();

        private readonly HashSet<QuarterFrameMessages> receivedMessages = new HashSet<QuarterFrameMessages>();

        private byte frame;
        private byte second;
        private byte minute;
        private byte hour;
        private CFrameRate frameRate;

        public event EventHandler<TimecodeEventArgs> TimecodeReceived;

        public void ApplyFullFrame(byte rateAndHour, byte minute, byte second, byte frame)
        {
            // The mask keeps 5 bits. Bit 4 may come from the rate field, so a non-zero rate can
            // raise the hour by 16.
            byte hourValue = (byte)(rateAndHour & 0x1F);
            // Shifting by 4 leaves the rate bits at positions 1..2, ready for ParseFrameRate. For
            // example, 0x61 >> 4 = 6 gives 30 fps non-drop.
            CFrameRate rate = ParseFrameRate((byte)(rateAndHour >> 4));

            // The rate parsed from this message is passed in, so the field being null between
            // quarter-frame cycles does not matter here.
            this.RaiseTimecode(rate, hourValue, minute, second, frame);
        }

        // Respond to a single quarter frame message.
        public void ProcessQuarterFrame(byte[] message)
        {
            if (message.Length != 1)
            {
                if (!FramesNotReceivedThrottler.ShouldThrottle())
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Quarter frame message has an incorrect number of bytes.");
                }

                // A message that is too long is still handled using only its first byte.
                if (message.Length == 0)
                {
                    return;
                }
            }

            // High nibble is the piece index 0..7, low nibble is its data. For example, 0x35 is
            // second MSB 5, which gives second 0x50 ORed with the LSB.
            byte rawMessage = message[0];

            // Populate whatever data we have, then get timecode if all quarter frame messages received
            byte messageType = GetMessageType(rawMessage);
            byte dataNibble = GetDataNibble(rawMessage);
            // Each case replaces one nibble and keeps the other, so LSB and MSB can arrive in
            // either order.
            switch (messageType)
            {
                case 0:
                    {
                        // Frame LSB
                        this.frame = (byte)((this.frame & 0xF0) | dataNibble);
                        this.MarkReceived(QuarterFrameMessages.FrameNumberLsb);
                        break;
                    }

                case 1:
                    {
                        // Frame MSB
                        byte msb = ToHighNibble(dataNibble);
                        this.frame = (byte)((this.frame & 0x0F) | msb);
                        this.MarkReceived(QuarterFrameMessages.FrameNumberMsb);
                        break;
                    }

                case 2:
                    {
                        // Second LSB
                        this.second = (byte)((this.second & 0xF0) | dataNibble);
                        this.MarkReceived(QuarterFrameMessages.SecondLsb);
                        break;
                    }

                case 3:
                    {
                        // Second MSB
                        byte msb = ToHighNibble(dataNibble);
                        this.second = (byte)((this.second & 0x0F) | msb);
                        this.MarkReceived(QuarterFrameMessages.SecondMsb);
                        break;
                    }

                case 4:
                    {
                        // Minute LSB
                        this.minute = (byte)((this.minute & 0xF0) | dataNibble);
                        this.MarkReceived(QuarterFrameMessages.MinuteLsb);
                        break;
                    }

                case 5:
                    {
                        // Minute MSB
                        byte msb = ToHighNibble(dataNibble);
                        this.minute = (byte)((this.minute & 0x0F) | msb);
                        this.MarkReceived(QuarterFrameMessages.MinuteMsb);
                        break;
                    }

                case 6:
                    {
                        // Hour LSB
                        this.hour = (byte)((this.hour & 0xF0) | dataNibble);
                        this.MarkReceived(QuarterFrameMessages.HourLsb);
                        break;
                    }

                case 7:
                    {
                        // Rate and hour MSB
                        byte msb = (byte)(dataNibble & 0x01); // Because the final hour bit is truncated in the dataNibble
                        this.hour = (byte)((this.hour & 0x0F) | (byte)(msb << 4));
                        // The whole nibble is passed in, and ParseFrameRate masks it down to the
                        // rate bits.
                        this.frameRate = ParseFrameRate(dataNibble);
                        this.MarkReceived(QuarterFrameMessages.RateAndHourMsb);
                        break;
                    }

                default:
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "Invalid quarter frame message");
                        break;
                    }
            }
        }

        private static CFrameRate ParseFrameRate(byte rawMessage)
        {
            // Only the two rate bits matter, so all four values map and the fallback cannot be
            // reached.
            byte rateBits = (byte)(rawMessage & 0x06);

            if (!FrameRateMap.TryGetValue(rateBits, out CFrameRate rate))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate data received.");
                return CFrameRate.DefaultFrameRate;
            }

            return rate;
        }

        private void RaiseTimecode(CFrameRate frameRate, byte hour, byte minute, byte second, byte frame)
        {
            // This asserts on the parameter that is actually used.
            PriroraAssert.Assert(frameRate != null);

            var tc = new Timecode(frameRate, hour, minute, second, frame);

            this.TimecodeReceived?.Invoke(this, new TimecodeEventArgs(frameRate, tc));
        }

        private static byte ToHighNibble(byte dataNibble)
        {
            // Shift the nibble into the upper 4 bits
            return (byte)(dataNibble << 4);
        }

        private static byte GetMessageType(byte rawMessage)
        {
            // We want the upper 4 bits
            return (byte)(rawMessage >> 4);
        }

        private static byte GetDataNibble(byte rawMessage)
        {
            // We want only the lowest 4 bits
            return (byte)(rawMessage & 0x0F);
        }

        private void MarkReceived(QuarterFrameMessages message)
        {
            lock (this.syncRoot)
            {
                this.receivedMessages.Add(message);
            }

            // Only the first or the last message of the frame can complete a timecode
            if (!(message == QuarterFrameMessages.FrameNumberLsb || message == QuarterFrameMessages.RateAndHourMsb))
            {
                return;
            }

            // A cycle that begins at this end starts collecting. It is not dropped as incomplete.
            if (this.receivedMessages.Count == 1)
            {
                // Only this message has been received so far, wait for the others.
                return;
            }

            if (this.receivedMessages.Count == NumQtrFrameMessages)
            {
                // Timing information updated with new timecode
                this.RaiseTimecode(this.frameRate, this.hour, this.minute, this.second, this.frame);
            }
            else
            {
                if (!FramesNotReceivedThrottler.ShouldThrottle())
                {
                    Trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Dropping timecode frame as some quarter frame messages were not received.");
                }
            }

            // Every closed cycle clears all fields, so pieces never carry over between frames.
            this.Reset();
        }

        private void Reset()
        {
            this.frame = this.second = this.minute = this.hour = 0; // Full reset of all timecode values sent
            this.frameRate = null; // Frame-rate no longer valid
            this.receivedMessages.Clear();
        }
    }
}
