/*
 * Assembles MIDI timecode from quarter-frame messages and from full-frame values, and publishes
 * each result through the activeManager event. ReplaceResource splits each byte into a piece index
 * and a 4-bit value, writes that nibble into the frame, second, minute or hour field, and records
 * the piece in receivedPieces. AddPiece publishes a timecode when a boundary piece closes a
 * complete set, whichever direction the pieces arrive in. Between sets it also tracks a stepping
 * direction and, midway through a set, republishes the last timecode moved by one frame.
 * SaveTreeNode and CopyWindow first discard any partly built set and all stepping state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IpMidi.MidiTimecode;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace IpMidi
{
    internal class BookmarkManagerDatabaseEditor
    {
        private enum StepDirection
        {
            Forward,
            Backward
        }

        static readonly SeverityTraceSource Log = new SeverityTraceSource("TimecodeFrameBuilder");
        /// <summary>
        /// Number of QuarterFrameMessages values. A set is complete only when this many distinct
        /// pieces are held, and half of it picks the piece at which StepIfDue fires.
        /// </summary>
        static readonly int QuarterFrameCount = System.Enum.GetValues(typeof (QuarterFrameMessages)).Length;
        static readonly HotThrottler ErrorThrottler = new HotThrottler(0.1, 1000u, 0.5);
        private const int SinglePieceCount = 1;
        /// <summary>
        /// Keyed by the rate bits already masked with 6, so the only keys a lookup can see are the
        /// four listed here.
        /// </summary>
        static readonly Dictionary<byte, CFrameRate> FrameRatesByCode = new Dictionary<byte, CFrameRate>(){{0, new CFrameRate(24, false)}, {2, new CFrameRate(25, false)}, {4, new CFrameRate(30, true)}, {6, new CFrameRate(30, false)}} ;
        /// <summary>
        /// Filled a nibble at a time by ReplaceResource; ClearPieces zeroes them after every
        /// boundary piece that closes a set.
        /// </summary>
        private byte frames;
        private byte seconds;
        private byte minutes;
        private byte hours;
        private CFrameRate frameRate;

        public event EventHandler<VectorTypeDatabaseEditor> activeManager;

        /// <summary>
        /// Environment.TickCount of the last complete set; UpdateDirection clears the direction
        /// when more than 100 ms have passed since then.
        /// </summary>
        private long lastFrameTick;
        private QuarterFrameMessages lastPiece;
        private StepDirection? direction;
        /// <summary>
        /// Most recently published timecode. StepLastTimecode steps a clone of it rather than the
        /// object already handed to listeners.
        /// </summary>
        private VectorTypeDatabaseEditor lastTimecode;

        private readonly object piecesLock = new object();
        /// <summary>
        /// Distinct pieces seen since the last clear; because this is a set, a repeated piece does
        /// not raise the count.
        /// </summary>
        private readonly HashSet<QuarterFrameMessages> receivedPieces;

        public BookmarkManagerDatabaseEditor()
        {
            receivedPieces = new HashSet<QuarterFrameMessages>();
        }

        /// <summary>
        /// Full-frame entry: hours come from the low five bits and the rate from bits 5 and 6. E.g.
        /// 0x61 gives hours 1, and 0x61 &gt;&gt; 4 = 6, masked with 6 gives 6, the (30, false)
        /// rate. The published value becomes the new base for stepping.
        /// </summary>
        public void SaveTreeNode(byte rateAndHours, byte minutes, byte seconds, byte frames)
        {
            ResetAll();

            var hourValue = (byte)(rateAndHours & 31);
            var rate = DecodeFrameRate((byte)(rateAndHours >> 4));

            BuildTimecode(rate, hourValue, minutes, seconds, frames);
        }

        public void ReplaceResource(byte[] message)
        {
            // The length check only logs, and only when not throttled; processing continues with
            // the first byte.
            if (message.Length != 1 && !ErrorThrottler.ShouldThrottle())
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Quarter frame message has an incorrect number of bytes.");
            }

            byte typeValue = message[0];
            // High nibble selects the piece (0 to 15), and the low nibble carries its data. E.g.
            // 0x35 is piece 3 with value 5, giving seconds = (seconds & 15) | 0x50.
            byte partition = GetPieceIndex(typeValue);
            byte value = GetLowNibble(typeValue);

            switch (partition)
            {
                // Even pieces replace the low nibble of their field and keep the high one; odd
                // pieces shift the value into the high nibble and keep the low one.
                case 0:
                    this.frames = (byte)(this.frames & 240 | value);
                    AddPiece(QuarterFrameMessages.FrameNumberLsb);
                    break;
                case 1:
                    byte component2 = ToHighNibble(value);
                    this.frames = (byte)(this.frames & 15 | component2);
                    AddPiece(QuarterFrameMessages.FrameNumberMsb);
                    break;
                case 2:
                    this.seconds = (byte)(this.seconds & 240 | value);
                    AddPiece(QuarterFrameMessages.SecondLsb);
                    break;
                case 3:
                    byte component3 = ToHighNibble(value);
                    this.seconds = (byte)(this.seconds & 15 | component3);
                    AddPiece(QuarterFrameMessages.SecondMsb);
                    break;
                case 4:
                    this.minutes = (byte)(this.minutes & 240 | value);
                    AddPiece(QuarterFrameMessages.MinuteLsb);
                    break;
                case 5:
                    byte component4 = ToHighNibble(value);
                    this.minutes = (byte)(this.minutes & 15 | component4);
                    AddPiece(QuarterFrameMessages.MinuteMsb);
                    break;
                case 6:
                    this.hours = (byte) (this.hours & 240 | value);
                    AddPiece(QuarterFrameMessages.HourLsb);
                    break;
                case 7:
                    // This piece carries bit 4 of the hours in bit 0 and the rate in bits 1 and 2.
                    // E.g. value 7 sets hours bit 4 and decodes rate code 6.
                    var component5 = (byte) (value & 1);
                    this.hours = (byte) (this.hours & 15 | component5 << 4);
                    this.frameRate = DecodeFrameRate(value);
                    AddPiece(QuarterFrameMessages.RateAndHourMsb);
                    break;
                // Pieces 8 to 15 are logged without throttling and otherwise ignored, so
                // receivedPieces is left unchanged.
                default:
                    Log.TraceEvent(TraceEventType.Error, 0, "Invalid quarter frame message");
                    break;
            }
        }

        public void CopyWindow()
        {
            ResetAll();
        }

        /// <summary>
        /// Masking with 6 drops the hour bit in bit 0 and any bits above bit 2 before the lookup.
        /// </summary>
        private static CFrameRate DecodeFrameRate(byte code)
        {
            var key = (byte)(code & 6);
            if (!FrameRatesByCode.TryGetValue(key, out var cFrameRate))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate data received.");
                return CFrameRate.DefaultFrameRate;
            }
            return cFrameRate;
        }

        private void BuildTimecode(CFrameRate frameRate, byte hours, byte minutes, byte seconds, byte frames)
        {
            var timecode = new Timecode(frameRate, hours, minutes, seconds, frames);
            PublishTimecode(frameRate, timecode);
        }

        /// <summary>
        /// Listeners are invoked before lastTimecode is updated. Every published value, stepped
        /// ones included, becomes the base for the next step, and isPositionalLocate is always
        /// false here.
        /// </summary>
        private void PublishTimecode(CFrameRate rate, Timecode timecode)
        {
            PriroraAssert.Assert(timecode != null);
            PriroraAssert.Assert(rate != null);

            var ev = new VectorTypeDatabaseEditor(rate, timecode, false);
            activeManager?.Invoke(this, ev);
            lastTimecode = ev;
        }

        private static byte ToHighNibble(byte value)
        {
            return (byte)(value << 4);
        }

        private static byte GetPieceIndex(byte rxBuffer)
        {
            return (byte)(rxBuffer >> 4);
        }

        private static byte GetLowNibble(byte rxBuffer)
        {
            return (byte)(rxBuffer & 15);
        }

        /// <summary>
        /// Direction is updated and a step may fire before lastPiece is overwritten, because
        /// UpdateDirection compares against the previous piece. Only the two boundary pieces can
        /// close a set, so the same logic serves forward (0 up to the last) and backward (last down
        /// to 0) runs.
        /// </summary>
        private void AddPiece(QuarterFrameMessages thisPiece)
        {
            lock (piecesLock)
            {
                receivedPieces.Add(thisPiece);
            }

            UpdateDirection(thisPiece);
            StepIfDue(thisPiece);
            this.lastPiece = thisPiece;

            if (!IsBoundaryPiece(thisPiece))
            {
                return;
            }

            // A boundary piece alone in the set opens a new run rather than closing one, so
            // collection continues.
            if (receivedPieces.Count == 1)
            {
                return;
            }

            // E.g. in a forward run the last piece arrives with all the others held, so the set is
            // complete. Any missing piece drops the whole set with a throttled warning.
            if (receivedPieces.Count == QuarterFrameCount)
            {
                lastFrameTick = Environment.TickCount;
                BuildTimecode(frameRate, this.hours, minutes, seconds, this.frames);
            }
            else if (!ErrorThrottler.ShouldThrottle())
            {
                Log.TraceEvent(TraceEventType.Warning, 0,
                    "Dropping timecode frame as some quarter frame messages were not received.");
            }

            // Every closing boundary clears the fields and the set, whether the frame was
            // published or dropped.
            ClearPieces();
        }

        /// <summary>
        /// Direction is known only within 100 ms of the last complete set. For piece 0 it is
        /// Forward only when the previous piece was also 0, otherwise Backward; for any other piece
        /// it is Forward when the index rose.
        /// </summary>
        private void UpdateDirection(QuarterFrameMessages thisPiece)
        {
            if (Environment.TickCount - lastFrameTick > 100)
            {
                direction = null;
                return;
            }

            if (thisPiece == 0)
            {
                direction = this.lastPiece == 0 ? StepDirection.Forward : StepDirection.Backward;
                return;
            }

            direction = thisPiece > lastPiece ? StepDirection.Forward : StepDirection.Backward;
        }

        /// <summary>
        /// Steps once per set at its midpoint: forward at piece QuarterFrameCount/2 - 1, backward
        /// at QuarterFrameCount/2. With eight pieces that is piece 3 or piece 4.
        /// </summary>
        private void StepIfDue(QuarterFrameMessages thisPiece)
        {
            if (direction == null)
                return;

            switch (direction.Value)
            {
                case StepDirection.Backward:
                    if ((int) thisPiece == QuarterFrameCount / 2)
                        StepLastTimecode();
                    break;
                case StepDirection.Forward:
                    if ((int) thisPiece == QuarterFrameCount / 2 - 1)
                        StepLastTimecode();
                    break;
            }
        }

        /// <summary>
        /// Does nothing until a timecode has been published since the last reset; the stepped copy
        /// keeps the frame rate of the timecode it came from.
        /// </summary>
        private void StepLastTimecode()
        {
            if (lastTimecode == null)
                return;

            Timecode modified = (Timecode) lastTimecode.Timecode.Clone();

            if (direction == StepDirection.Forward)
            {
                modified.ForwardOneFrame();
            }
            else
            {
                modified.BackOneFrame();
            }

            PublishTimecode(lastTimecode.FrameRate, modified);
        }

        /// <summary>
        /// Piece 0 and RateAndHourMsb are the two ends of a set.
        /// </summary>
        private bool IsBoundaryPiece(QuarterFrameMessages typeValue)
        {
            return typeValue == 0 || typeValue == QuarterFrameMessages.RateAndHourMsb;
        }

        /// <summary>
        /// Also clears the stepping state, so no step happens until a new timecode is published.
        /// </summary>
        private void ResetAll()
        {
            ClearPieces();
            lastFrameTick = 0;
            direction = null;
            lastTimecode = null;
        }

        /// <summary>
        /// A complete set always includes RateAndHourMsb, which sets frameRate again before any
        /// build.
        /// </summary>
        private void ClearPieces()
        {
            this.minutes = this.seconds = this.frames = this.hours = 0;
            frameRate = null;
            receivedPieces.Clear();
        }
    }
}
