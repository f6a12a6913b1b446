/*
 * Provides MIDI helpers and timecode assembly. Extension methods give labels and byte lengths for
 * message and SysEx kinds and split a status byte into its command. FullFrameDecoder turns the
 * four full-frame timecode bytes into a timecode with its rate. TimecodeFrameBuilder collects
 * quarter-frame nibbles into hour, minute, second and frame fields and tracks which message kinds
 * have arrived. At a boundary message with every kind present it builds a frame and raises
 * FrameBuilt. Between complete cycles it raises a frame stepped one frame on from the last one, in
 * the detected direction. ProcessFullFrame and Reset drop all collected state, so a full-frame
 * message restarts assembly.
 */
using System;
using System.Diagnostics;
using PRIRORA.MidiUtilsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MidiUtilsLib
{
    public static class SysExTypeExtensions
    {
        public const byte PriroraSysExId = 0x2b;
        public const byte RealTimeSysExId = 0x7f;

        /// <summary>
        /// Any value not listed yields "NA" instead of failing.
        /// </summary>
        public static string Desc(this SysexType sysexType)
        {
            switch (sysexType)
            {
                case SysexType.DawSysex:
                    return "Daw";
                case SysexType.PriroraSysex:
                    return "Prirora";
                case SysexType.RealtimeSysex:
                    return "Realtime";
                default:
                    return "NA";
            }
        }
    }

    public static class ChannelMessageTypeExtensions
    {
        /// <summary>
        /// Offsets into a raw message byte array: the status byte comes first and data bytes follow
        /// it.
        /// </summary>
        public const int StatusByteIndex = 0;
        public const int DataStartIndex = 1;

        /// <summary>
        /// The high nibble of a status byte selects the command and the low nibble the channel.
        /// </summary>
        public const byte MidiCommandMask = 0xF0;
        public const byte MidiChannelMask = 0x0F;

        public static int MidiMsgCode(this MidiMsgId message)
        {
            return (int)message;
        }

        /// <summary>
        /// Channel messages lose their channel bits, so 0x93 and 0x9F both map to 0x90.
        /// </summary>
        public static MidiMsgId GetMidiMsgId(int msgCode)
        {
            var maskedMsgCode = msgCode & MidiCommandMask;
            // Handle Sysex and Realtime separately because their message codes have their channel bits set.
            if (maskedMsgCode == MidiMsgId.Sysex.MidiMsgCode())
            {
                // For codes whose high nibble matches Sysex, the low bits are part of the message
                // identity, so the whole code is cast.
                return (MidiMsgId)msgCode;
            }
            return (MidiMsgId)maskedMsgCode;
        }

        /// <summary>
        /// Returns the total byte count including the status byte. -1 marks Sysex, whose length
        /// varies, and also any unsupported id, so callers must check for it before using the
        /// result as a length.
        /// </summary>
        public static int Len(this MidiMsgId message)
        {
            switch (message)
            {
                case MidiMsgId.NoteOff:
                case MidiMsgId.NoteOn:
                case MidiMsgId.AfterTouch:
                case MidiMsgId.Controller:
                case MidiMsgId.PitchWheel:
                    return 3;
                case MidiMsgId.ProgramChange:
                case MidiMsgId.ChannelPressure:
                case MidiMsgId.QuarterFrame:
                    return 2;
                case MidiMsgId.SystemReset:
                    return 1;
                case MidiMsgId.Sysex:
                    return -1;
                default:
                    PriroraAssert.Assert(false, "Unsupported MidiMsgId in MidiUtils.Len()");
                    return -1;
            }
        }

        public static string Desc(this MidiMsgId message)
        {
            switch (message)
            {
                case MidiMsgId.NoteOff:
                    return "NoteOff";
                case MidiMsgId.NoteOn:
                    return "NoteOn";
                case MidiMsgId.AfterTouch:
                    return "AfterTouch";
                case MidiMsgId.Controller:
                    return "Controller";
                case MidiMsgId.ProgramChange:
                    return "ProgramChange";
                case MidiMsgId.PitchWheel:
                    return "PitchWheel";
                case MidiMsgId.ChannelPressure:
                    return "ChannelPressure";
                case MidiMsgId.QuarterFrame:
                    return "QuarterFrame";
                case MidiMsgId.Sysex:
                    return "SysEx";
                case MidiMsgId.SystemReset:
                    return "SystemReset";
                default:
                    PriroraAssert.Assert(false, "Unsupported MidiMsgId in MidiUtils.Desc()");
                    return "Unknown";
            }
        }
    }

}

namespace MidiUtils
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.MidiUtilsLib.MidiTimecode;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Decodes full-frame timecode data into a timecode and its frame rate.
    /// </summary>
    internal static class FullFrameDecoder
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("MidiSelvoRioMessageProcessor");

        /// <summary>
        /// Indexed by the two-bit rate field 0 to 3, in this order.
        /// </summary>
        private static readonly CFrameRate[] FrameRates =
            {
                new CFrameRate(24, false),
                new CFrameRate(25, false),
                new CFrameRate(30, true),
                new CFrameRate(30, false)
            };

        private const int MaxFrameRateIndex = 3;

        /// <summary>
        /// Example: hoursAndRate 0x61 has rate bits 3 (30 fps, non-drop) and hours 1. Frames keep
        /// only their low five bits.
        /// </summary>
        public static TimecodeAndFrameRateEventArgs Decode(byte hoursAndRate, byte minutes, byte seconds, byte frames)
        {
            CFrameRate frameRate;
            var hours = GetHoursAndFrameRate(hoursAndRate, out frameRate);
            var frameNumber = (byte)(frames & 31);
            var timecode = new Timecode(frameRate, hours, minutes, seconds, frameNumber);
            return new TimecodeAndFrameRateEventArgs(frameRate, timecode, true);
        }

        private static byte GetHoursAndFrameRate(byte hoursAndRate, out CFrameRate frameRate)
        {
            // Bits 5 and 6 of the hours byte carry the rate index.
            var rateIndex = (byte)((hoursAndRate >> 5) & 3);
            if (rateIndex <= MaxFrameRateIndex)
            {
                frameRate = FrameRates[rateIndex];
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate.");
                frameRate = CFrameRate.DefaultFrameRate;
            }
            // The low five bits are the hours, 0 to 31.
            return (byte)(hoursAndRate & 31);
        }
    }

    /// <summary>
    /// TimecodeFrameBuilder builds consecutive timecode frames from the stream of quarter-frame messages.
    /// </summary>
    /// <remarks>
    /// To be notified of timecode frames that have been built from consecutive quarter frame messages, the client should subscribe to
    /// the TimecodeFrameBuilder.FrameBuilt event.
    /// </remarks>
    internal class TimecodeFrameBuilder
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("TimecodeFrameBuilder");

        /// <summary>
        /// Keys are 0, 2, 4 and 6 because GetFrameRate masks bits 1 and 2 without shifting them
        /// down. Both the type-7 quarter-frame nibble and the full-frame hours byte shifted right
        /// by four hold the rate in those bits.
        /// </summary>
        private static readonly Dictionary<byte, CFrameRate> FrameRates = new Dictionary
            <byte, CFrameRate>
            {
                {
                    0,
                    new CFrameRate(24, false)
                },
                {
                    2,
                    new CFrameRate(25, false)
                },
                {
                    4,
                    new CFrameRate(30, true)
                },
                {
                    6,
                    new CFrameRate(30, false)
                }
            };

        /// <summary>
        /// Guards additions to receivedMessages.
        /// </summary>
        private readonly object receivedLock = new object();

        /// <summary>
        /// A frame is built only once this many distinct quarter-frame kinds have been collected.
        /// </summary>
        private static readonly int QuarterFrameCount = Enum.GetValues(typeof (QuarterFrameMessages)).Length;
        /// <summary>
        /// Static, so every builder instance shares one throttle for its error and warning logs.
        /// </summary>
        private static readonly HotThrottler Throttler = new HotThrottler(0.1, 1000, 0.5);

        /// <summary>
        /// Each field is assembled from two nibbles, one per LSB and MSB message, and is zeroed
        /// after every boundary.
        /// </summary>
        private byte frames;
        private byte seconds;
        private byte minutes;

        private byte hours;
        private CFrameRate frameRate;

        /// <summary>
        /// Environment.TickCount when the last complete frame was built. It is used to judge
        /// whether direction is still known.
        /// </summary>
        private long lastFrameTick;

        private QuarterFrameMessages lastMessage;

        /// <summary>
        /// Null means the playback direction is unknown, which also disables mid-cycle prediction.
        /// </summary>
        private Direction? direction;

        private readonly HashSet
            <QuarterFrameMessages> receivedMessages = new HashSet<QuarterFrameMessages>();

        /// <summary>
        /// The most recently raised frame, which serves as the base for predicted frames.
        /// </summary>
        private TimecodeAndFrameRateEventArgs lastFrame;

        /// <summary>
        /// A timecode frame was built.
        /// </summary>
        public event EventHandler<TimecodeAndFrameRateEventArgs> FrameBuilt;

        /// <summary>
        /// Discards any partial quarter-frame cycle, direction and last frame, then raises the full
        /// frame at once.
        /// </summary>
        public void ProcessFullFrame(byte hoursAndRate, byte minutes, byte seconds, byte frames)
        {
            ResetState();

            var hours = (byte)(hoursAndRate & 31);
            // Example: 0x61 shifted right by four is 6, which GetFrameRate maps to 30 fps
            // non-drop.
            var frameRate = GetFrameRate((byte)(hoursAndRate >> 4));
            BuildFrame(frameRate, hours, minutes, seconds, frames);
        }

        public void ProcessQuarterFrame(byte[] data)
        {
            // A wrong length is only logged, throttled, and processing continues with the first
            // byte. ShouldThrottle is called only when the length is wrong.
            if (data.Length != 1 && !Throttler.ShouldThrottle())
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Quarter frame message has an incorrect number of bytes.");
            }

            byte messageData = data[0];
            // The high nibble names which field part follows, and the low nibble carries its
            // value.
            var msgType = GetMessageType(messageData);
            var nibble = GetNibble(messageData);

            switch (msgType)
            {
                case 0: // Frame number LSB
                    // Example: frames 0x00 gets LSB nibble 5 to become 0x05, then MSB nibble 1
                    // makes it 0x15, which is 21.
                    frames = (byte)((frames & 0xF0) | nibble);
                    OnQuarterFrameReceived(QuarterFrameMessages.FrameNumberLsb);
                    break;
                case 1: // Frame number MSB
                    {
                        var r = ToHighNibble(nibble);
                        frames = (byte)((frames & 0x0F) | r);
                        OnQuarterFrameReceived(QuarterFrameMessages.FrameNumberMsb);
                        break;
                    }
                case 2: // Second LSB
                    seconds = (byte)((seconds & 0xF0) | nibble);
                    OnQuarterFrameReceived(QuarterFrameMessages.SecondLsb);
                    break;
                case 3: // Second MSB
                    {
                        var r = ToHighNibble(nibble);
                        seconds = (byte)((seconds & 0x0F) | r);
                        OnQuarterFrameReceived(QuarterFrameMessages.SecondMsb);
                        break;
                    }
                case 4: // Minutes LSB
                    minutes = (byte)((minutes & 0xF0) | nibble);
                    OnQuarterFrameReceived(QuarterFrameMessages.MinuteLsb);
                    break;
                case 5: // Minutes MSB
                    {
                        var r = ToHighNibble(nibble);
                        minutes = (byte)((minutes & 0x0F) | r);
                        OnQuarterFrameReceived(QuarterFrameMessages.MinuteMsb);
                        break;
                    }
                case 6: // Hours LSB
                    hours = (byte)((hours & 0xF0) | nibble);
                    OnQuarterFrameReceived(QuarterFrameMessages.HourLsb);
                    break;
                case 7: // Rate and Hours MSB
                    {
                        // Bit 0 of this nibble is hours bit 4, and bits 1 and 2 are the rate.
                        // Example: nibble 0x7 adds 16 to the hours and selects 30 fps non-drop.
                        var r = (byte)(nibble & (1 << 0));
                        hours = (byte)((hours & 0x0F) | (byte)(r << 4));
                        frameRate = GetFrameRate(nibble);
                        OnQuarterFrameReceived(QuarterFrameMessages.RateAndHourMsb);
                        break;
                    }
                default:
                    Log.TraceEvent(TraceEventType.Error, 0, "Invalid quarter frame message");
                    break;
            }
        }

        public void Reset()
        {
            ResetState();
        }

        /// <summary>
        /// Unknown rate bits are logged and fall back to CFrameRate.DefaultFrameRate, so the result
        /// is never null.
        /// </summary>
        private static CFrameRate GetFrameRate(byte rateData)
        {
            var x = (byte)(rateData & 0x6);

            CFrameRate rate;
            if (!FrameRates.TryGetValue(x, out rate))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate data received.");
                return CFrameRate.DefaultFrameRate;
            }
            return rate;
        }

        private void BuildFrame(CFrameRate frameRate, byte hours, byte minutes, byte seconds, byte frames)
        {
            var timecode = new Timecode(frameRate, hours, minutes, seconds, frames);
            RaiseFrameBuilt(frameRate, timecode);
        }

        /// <summary>
        /// Handlers run synchronously before lastFrame is replaced. With no subscribers, only
        /// lastFrame changes.
        /// </summary>
        private void RaiseFrameBuilt(CFrameRate frameRate, Timecode timecode)
        {
            PriroraAssert.Assert(timecode != null);
            PriroraAssert.Assert(frameRate != null);

            var eventArgs = new TimecodeAndFrameRateEventArgs(frameRate, timecode, false);
            FrameBuilt?.Invoke(this, eventArgs);
            lastFrame = eventArgs;
        }

        private static byte ToHighNibble(byte value)
        {
            return (byte)(value << 4);
        }

        private static byte GetMessageType(byte value)
        {
            return (byte)(value >> 4);
        }

        private static byte GetNibble(byte value)
        {
            return (byte)(value & 0x0F);
        }

        /// <summary>
        /// Direction and mid-frame checks must run before lastMessage is overwritten, because both
        /// compare against the previous message.
        /// </summary>
        private void OnQuarterFrameReceived(QuarterFrameMessages message)
        {
            lock (receivedLock)
            {
                receivedMessages.Add(message);
            }

            UpdateDirection(message);
            CheckForMidFrame(message);

            lastMessage = message;

            // Only the first and last kinds in the cycle end a cycle, which covers both forward
            // and backward play.
            if (!IsFrameBoundary(message)) return;
            // A boundary that is the only kind collected has just started a new cycle, so its data
            // must not be cleared.
            if (receivedMessages.Count == 1) return;

            // Example: forward play sends kinds from FrameNumberLsb up to RateAndHourMsb. At
            // RateAndHourMsb the set is full and the frame is built. The next FrameNumberLsb then
            // starts fresh with a count of 1.
            if (receivedMessages.Count == QuarterFrameCount)
            {
                lastFrameTick = Environment.TickCount;
                BuildFrame(frameRate, hours, minutes, seconds, frames);
            }
            else if (!Throttler.ShouldThrottle())
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "Dropping timecode frame as some quarter frame messages were not received.");
            }

            // Runs after both a built frame and a dropped one, so a partial cycle never carries
            // into the next.
            ClearFrameData();
        }

        private void UpdateDirection(QuarterFrameMessages message)
        {
            // More than 100 ms since the last complete frame makes direction unknown. After
            // ResetState the tick is zero, so direction stays null until a frame is built.
            if (Environment.TickCount - lastFrameTick > 100L)
            {
                direction = null;
                return;
            }

            if (message == QuarterFrameMessages.FrameNumberLsb)
            {
                direction = lastMessage ==
                                QuarterFrameMessages.FrameNumberLsb
                    ? Direction.Forward
                    : Direction.Backward;
                return;
            }

            // Compares the enum's underlying values, so a later kind in declaration order than the
            // previous one means forward.
            direction = message > lastMessage
                ? Direction.Forward
                : Direction.Backward;
        }

        /// <summary>
        /// Casts counts to the enum, treating its members as numbered from zero. A prediction fires
        /// when the middle kind for the current direction arrives, roughly half a cycle after a
        /// complete frame.
        /// </summary>
        private void CheckForMidFrame(QuarterFrameMessages message)
        {
            if (direction == Direction.Forward)
            {
                if (message == (QuarterFrameMessages)(QuarterFrameCount / 2 - 1))
                {
                    EmitNextFrame();
                }
            }
            else if (direction == Direction.Backward)
            {
                if (message == (QuarterFrameMessages)(QuarterFrameCount / 2))
                {
                    EmitNextFrame();
                }
            }
        }

        /// <summary>
        /// Does nothing until a frame has been raised. The prediction then becomes lastFrame, so
        /// the next complete frame replaces it.
        /// </summary>
        private void EmitNextFrame()
        {
            if (lastFrame == null) return;

            // The clone keeps the stored frame's timecode from being stepped in place.
            var clonedTimecode = (Timecode)lastFrame.Timecode.Clone();
            if (direction == Direction.Forward)
            {
                clonedTimecode.ForwardOneFrame();
            }
            else
            {
                clonedTimecode.BackOneFrame();
            }
            RaiseFrameBuilt(lastFrame.FrameRate, clonedTimecode);
        }

        private bool IsFrameBoundary(QuarterFrameMessages message)
        {
            return message == QuarterFrameMessages.FrameNumberLsb
                   || message == QuarterFrameMessages.RateAndHourMsb;
        }

        /// <summary>
        /// Unlike ClearFrameData, this also forgets timing, direction and the last frame, so no
        /// predictions occur until a new frame is built.
        /// </summary>
        private void ResetState()
        {
            ClearFrameData();

            lastFrameTick = 0L;
            direction = null;
            lastFrame = null;
        }

        private void ClearFrameData()
        {
            frames =
                seconds = minutes = hours = 0;
            // Stays null until a rate-and-hours quarter frame arrives in the new cycle.
            frameRate = null;
            receivedMessages.Clear();
        }

        private enum Direction
        {
            Forward,
            Backward
        }
    }
}
