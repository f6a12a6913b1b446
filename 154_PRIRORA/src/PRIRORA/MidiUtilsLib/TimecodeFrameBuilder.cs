namespace PRIRORA.MidiUtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.MidiUtilsLib.MidiTimecode;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Receives quarter frame messages and assembles them into timecode frames from MIDI timecode.
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class TimecodeFrameBuilder
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("TimecodeFrameBuilder");
        /// <summary>
        /// The number of quarter-frame messages in one complete frame.
        /// </summary>
        private static readonly int MessagesPerFrame = Enum.GetValues(typeof(QuarterFrameMessages)).Length;
        private static readonly HotThrottler Throttler = new HotThrottler(0.1, 1000, 0.5);

        /// <summary>
        /// The quarter frame messages received. This is an unordered collection.
        /// </summary>
        private readonly HashSet<QuarterFrameMessages> receivedMessages;

        /// <summary>
        /// The number of received messages when only the first message of a frame has arrived.
        /// </summary>
        private const int SingleMessageCount = 1;

        /// <summary>
        /// This object is used for synchronizing access to <see cref="receivedMessages"/>.
        /// </summary>
        private readonly object receivedMessagesLock = new object();

        /// <summary>
        /// Maps from frame rate bits to frame rates.
        /// </summary>
        private static readonly Dictionary<byte, CFrameRate> FrameRates = new Dictionary<byte, CFrameRate>
        {
            {0, new CFrameRate(24, false)},
            {2, new CFrameRate(25, false)},
            {4, new CFrameRate(30, true)},
            {6, new CFrameRate(30, false)}
        };

        public TimecodeFrameBuilder()
        {
            this.receivedMessages = new HashSet<QuarterFrameMessages>();
        }

        /// <summary>
        /// Fires an event with the timecode and frame rate when they are received over SMPTE Quarter Frame Messages
        /// </summary>
        public event EventHandler<TimecodeAndFrameRateEventArgs> TimecodeReceived;
        private byte frames;
        private byte seconds;
        private byte minutes;
        private byte hours;
        private CFrameRate frameRate;
        private long lastFrameTickCount;
        private QuarterFrameMessages previousMessage;
        private TimecodeLocationInSequence? sequenceDirection;
        private TimecodeAndFrameRateEventArgs lastTimecodeArgs;

        /// <summary>
        /// Processes a full frame timecode and notifies subscribers of it.
        /// </summary>
        /// <param name="rateAndHours">Frame Rate/Hours: bits 0..4 = hours, bits 5-6 = frame rate: 24=0, 25=1, 30DF=2, 30NDF=3</param>
        /// <param name="minutes">The minutes.</param>
        /// <param name="seconds">The seconds.</param>
        /// <param name="frames">The frames.</param>
        public void ProcessFullFrame(byte rateAndHours, byte minutes, byte seconds, byte frames)
        {
            // Start again from a clean state.
            this.ResetState();
            // Bits 0 to 4 hold the hours. For example 0x41 gives 1 hour.
            byte tmpValue = (byte)(rateAndHours & 31);
            // Shifting by 4 leaves the rate bits in bits 1 and 2, the same layout GetFrameRate
            // expects from a rate and hour quarter frame. For example 0x41 >> 4 is 4, which is 30
            // drop frame. Bit 0 is the hours high bit and is masked off.
            CFrameRate frameRate = GetFrameRate((byte)(rateAndHours >> 4));
            this.BuildTimecode(frameRate, tmpValue, minutes, seconds, frames);
        }

        public void ProcessQuarterFrame(byte[] message)
        {
            // Each message is represented by a single byte.
            if (message.Length != 1)
            {
                if (!Throttler.ShouldThrottle())
                {
                    TimecodeFrameBuilder.Tracer.TraceEvent(TraceEventType.Error, 0, "Quarter frame message has an incorrect number of bytes.");
                }

                if (message.Length == 0)
                {
                    return;
                }
            }

            byte data = message[0];
            byte messageType = TimecodeFrameBuilder.GetMessageType(data);
            byte data1 = TimecodeFrameBuilder.GetLowNibble(data);
            switch (messageType)
            {
                case 0:
                    // Each quarter frame fills one nibble and keeps the other nibble already
                    // received. For example a low of 0x5 and a high of 0x1 give frame 0x15, which
                    // is 21.
                    this.frames = (byte)((this.frames & 0xF0) | data1);
                    this.AddMessage(QuarterFrameMessages.FrameNumberLsb);
                    break;
                case 1:
                    byte frameMsb = TimecodeFrameBuilder.ToHighNibble(data1);
                    this.frames = (byte)((this.frames & 0xF) | frameMsb);
                    this.AddMessage(QuarterFrameMessages.FrameNumberMsb);
                    break;
                case 2:
                    this.seconds = (byte)((this.seconds & 0xF0) | data1);
                    this.AddMessage(QuarterFrameMessages.SecondLsb);
                    break;
                case 3:
                    byte secondMsb = TimecodeFrameBuilder.ToHighNibble(data1);
                    this.seconds = (byte)((this.seconds & 0xF) | secondMsb);
                    this.AddMessage(QuarterFrameMessages.SecondMsb);
                    break;
                case 4:
                    this.minutes = (byte)((this.minutes & 0xF0) | data1);
                    this.AddMessage(QuarterFrameMessages.MinuteLsb);
                    break;
                case 5:
                    byte minuteMsb = TimecodeFrameBuilder.ToHighNibble(data1);
                    this.minutes = (byte)((this.minutes & 0xF) | minuteMsb);
                    this.AddMessage(QuarterFrameMessages.MinuteMsb);
                    break;
                case 6:
                    this.hours = (byte)((this.hours & 0xF0) | data1);
                    this.AddMessage(QuarterFrameMessages.HourLsb);
                    break;
                case 7:
                    // The rate and hour message carries hours bit 4 in bit 0 and the frame rate in
                    // bits 1 and 2. For example data 0x7 gives hours bit 16 and 30 non-drop.
                    byte value = (byte)(data1 & 1);
                    this.hours = (byte)((this.hours & 0xF) | (value << 4));
                    this.frameRate = GetFrameRate(data1);
                    this.AddMessage(QuarterFrameMessages.RateAndHourMsb);
                    break;
                // The type is a high nibble, so it can be 8 to 15 here. Such a message changes no
                // state.
                default:
                    TimecodeFrameBuilder.Tracer.TraceEvent(TraceEventType.Error, 0, "Invalid quarter frame message");
                    break;
            }
        }

        public void Reset()
        {
            this.ResetState();
        }

        /// <summary>
        /// Gets the frame rate.
        /// </summary>
        /// <param name="frameRateBits">Value is frame rate bits from the quarter frame message.</param>
        /// <returns>Returns the frame rate corresponding to the frame rate bits.</returns>
        private static CFrameRate GetFrameRate(byte frameRateBits)
        {
            // Masking with 6 gives only 0, 2, 4 or 6, which are all keys in the table. The
            // fallback is kept in case the table changes.
            byte index = (byte)(frameRateBits & 6);
            // Ignore bit 0, which holds the most significant bit of the hours.
            if (!FrameRates.TryGetValue(index, out var frameRate))
            {
                TimecodeFrameBuilder.Tracer.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate data received.");
                // If the quarter frame has invalid data, don't use the frame rate.
                return CFrameRate.DefaultFrameRate;
            }

            return frameRate;
        }

        private void BuildTimecode(CFrameRate frameRate, byte hours, byte minutes, byte seconds, byte frames)
        {
            Timecode timecode = new Timecode(frameRate, hours, minutes, seconds, frames);
            this.OnTimecodeReceived(frameRate, timecode);
        }

        /// <summary>
        /// Notifies subscribers when a timecode for a frame has been received.
        /// </summary>
        /// <param name="frameRate">The frame rate.</param>
        /// <param name="timecode">The received timecode.</param>
        private void OnTimecodeReceived(CFrameRate frameRate, Timecode timecode)
        {
            PriroraAssert.Assert(timecode != null);
            PriroraAssert.Assert(frameRate != null);

            TimecodeAndFrameRateEventArgs args = new TimecodeAndFrameRateEventArgs(frameRate, timecode, false);
            this.TimecodeReceived?.Invoke(this, args);
            // The last sent timecode, including a predicted one, becomes the base for the next
            // prediction.
            this.lastTimecodeArgs = args;
        }

        /// <summary>
        /// Shifts a nibble into the 4 most significant bits of a byte.
        /// </summary>
        /// <param name="nibble">The nibble.</param>
        /// <returns>The nibble moved into the 4 most significant bits as a byte.</returns>
        private static byte ToHighNibble(byte nibble)
        {
            return (byte)(nibble << 4);
        }

        /// <summary>
        /// Converts a MIDI byte to its relative type (the 4 most significant bits in the byte).
        /// </summary>
        /// <param name="midiByte">The MIDI byte.</param>
        /// <returns>The 4 most significant bits in midiByte as a byte.</returns>
        private static byte GetMessageType(byte midiByte)
        {
            return (byte)(midiByte >> 4);
        }

        /// <summary>
        /// Converts a MIDI byte to its relative nibble value.
        /// </summary>
        /// <param name="midiByte">The MIDI byte.</param>
        /// <returns>The 4 least significant bits in midiByte.</returns>
        private static byte GetLowNibble(byte midiByte)
        {
            return (byte)(midiByte & 0xF);
        }

        private void AddMessage(QuarterFrameMessages message)
        {
            lock (this.receivedMessagesLock)
            {
                // Insert a message into the collection of timecode messages.
                this.receivedMessages.Add(message);
            }

            // Check to see if the received quarter frame message was in sequence.
            this.UpdateSequenceDirection(message);

            // This can send a predicted frame before the set of eight is complete, so listeners
            // get the timecode without waiting for the last message.
            this.CheckForEarlyTimecode(message);

            // If we need to wait for another message, we are done right now.
            this.previousMessage = message;
            // A frame ends on FrameNumberLsb when messages arrive backwards, or on RateAndHourMsb
            // when they arrive forwards.
            if (!IsFrameBoundary(message))
            {
                return;
            }

            // A message must be received to calculate the timecode.
            if (this.receivedMessages.Count == SingleMessageCount)
            {
                return;
            }

            // There is enough information to return a received timecode.
            if (this.receivedMessages.Count == TimecodeFrameBuilder.MessagesPerFrame)
            {
                // This is the time of the last complete frame. UpdateSequenceDirection uses it to
                // decide whether the direction is still current.
                this.lastFrameTickCount = Environment.TickCount;
                this.BuildTimecode(this.frameRate, this.hours, this.minutes, this.seconds, this.frames);
            }
            else if (!Throttler.ShouldThrottle())
            {
                TimecodeFrameBuilder.Tracer.TraceEvent(TraceEventType.Warning, 0, "Dropping timecode frame as some quarter frame messages were not received.");
            }

            // The data is cleared after every boundary that had more than one message, whether it
            // was built or dropped. Otherwise nibbles from a partial frame would mix into the next
            // one.
            this.ClearFrameData();
        }

        private void UpdateSequenceDirection(QuarterFrameMessages message)
        {
            // If more than 100 ms have passed since the last complete frame, the direction is
            // unknown, so no prediction is made. TickCount wraps, but the subtraction still gives
            // the elapsed time.
            if (unchecked(Environment.TickCount - (int)this.lastFrameTickCount) > 100)
            {
                // MIDI quarter frames holds relative timecode data. The previously stored timecode doesn't 
                // relate to the current message so ignore it
                this.sequenceDirection = null;
            }
            else if (message == QuarterFrameMessages.FrameNumberLsb)
            {
                // Set state to know if frames are forwards or backwards.
                this.sequenceDirection = previousMessage == QuarterFrameMessages.RateAndHourMsb
                    ? TimecodeLocationInSequence.Forwards
                    : TimecodeLocationInSequence.Backwards;
            }
            else if (message == QuarterFrameMessages.FrameNumberMsb)
            {
                // Set state to know if frames are forwards or backwards.
                this.sequenceDirection = previousMessage == QuarterFrameMessages.FrameNumberLsb
                    ? TimecodeLocationInSequence.Forwards
                    : TimecodeLocationInSequence.Backwards;
            }
            else
            {
                // Set state to know if frames are forwards or backwards.
                this.sequenceDirection =
                    message > previousMessage
                        ? TimecodeLocationInSequence.Forwards
                        : TimecodeLocationInSequence.Backwards;
            }
        }

        private void CheckForEarlyTimecode(QuarterFrameMessages message)
        {
            if (this.sequenceDirection == null)
            {
                return;
            }

            switch (this.sequenceDirection.Value)
            {
                case TimecodeLocationInSequence.Forwards:
                    // With eight messages this is index 3, which is MinuteMsb when forwards. That
                    // is halfway through the frame, so the prediction is sent once per frame.
                    if (message == (QuarterFrameMessages)(TimecodeFrameBuilder.MessagesPerFrame / 2 - 1))
                    {
                        // This occurs for the same quarter frame message we know will arrive last. This means we can calculate the timecode without
                        // sending the quarter frame message we are currently processing.
                        this.SendPredictedTimecode();
                    }

                    break;
                case TimecodeLocationInSequence.Backwards:
                    // Backwards this is index 4, MinuteLsb, which is the matching halfway point in
                    // reverse order.
                    if (message == (QuarterFrameMessages)(TimecodeFrameBuilder.MessagesPerFrame / 2))
                    {
                        // This occurs for the same quarter frame message we know will arrive last. This means we can calculate the timecode without
                        // sending the quarter frame message we are currently processing.
                        this.SendPredictedTimecode();
                    }

                    break;
            }
        }

        /// <summary>
        /// Checks the received timecode is correct.
        /// </summary>
        private void SendPredictedTimecode()
        {
            // Nothing is predicted until at least one frame has been built in full.
            if (this.lastTimecodeArgs == null)
            {
                return;
            }

            // A clone is used so that stepping one frame does not change the timecode already
            // given to listeners.
            Timecode processedTime = (Timecode)this.lastTimecodeArgs.Timecode.Clone();
            // Adjust for the fact that the quarter frame messages will be in the wrong order.
            if (this.sequenceDirection == TimecodeLocationInSequence.Forwards)
            {
                processedTime.ForwardOneFrame();
            }
            else
            {
                processedTime.BackOneFrame();
            }

            this.OnTimecodeReceived(this.lastTimecodeArgs.FrameRate, processedTime);
        }

        /// <summary>
        /// Determines if a message represents the first message in a sequence.
        /// </summary>
        /// <param name="message">The message to check.</param>
        /// <returns>True if the message is the first in a sequence, otherwise false.</returns>
        private bool IsFrameBoundary(QuarterFrameMessages message)
        {
            return message == QuarterFrameMessages.FrameNumberLsb || message == QuarterFrameMessages.RateAndHourMsb;
        }

        /// <summary>
        /// Resets the timecode builder to a clean state.
        /// </summary>
        private void ResetState()
        {
            // Clearing lastTimecodeArgs and the direction stops predictions until a new complete
            // frame is received.
            this.ClearFrameData();
            this.lastFrameTickCount = 0;
            this.sequenceDirection = null;
            this.lastTimecodeArgs = null;
        }

        private void ClearFrameData()
        {
            this.frames = 0;
            this.seconds = 0;
            this.minutes = 0;
            this.hours = 0;
            this.frameRate = null;
            this.receivedMessages.Clear();
        }

        #region Nested type: TimecodeLocationInSequence

        /// <summary>
        /// Represents the position of a quarter frame within a command, in SMPTE forwards or backwards order.
        /// </summary>
        private enum TimecodeLocationInSequence
        {
            Forwards,
            Backwards,
        }

        #endregion
    }
}
