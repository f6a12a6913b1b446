/*
 * Assembles timecode from quarter-frame bytes and from full four-byte frames, and raises
 * activeCategory with each result. ListPackage splits a byte into a type (high nibble) and a data
 * nibble, writes the nibble into the low or high half of frames_, seconds_, minutes_ or hours_,
 * and records the type in a set. When a boundary type arrives and the set holds every
 * QuarterFrameMessages value, a timecode is built; otherwise the partial frame is dropped. Within
 * 100 ms of a complete frame it also tracks message order and raises a copy of the last timecode
 * stepped by one frame, halfway through each frame. DisableClient and NavigateDomain reset all of
 * this state first.
 */
using PRIRORA.IpMidi.MidiTimecode;
using System;
using PRIRORA.NetworkTypes.TimecodeLib;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace IpMidi
{
    internal class QueueLayoutConditionSet
    {
        /// <summary>
        /// Raised with isPositionalLocate false for every frame built here: full frames, complete
        /// quarter-frame sets and stepped frames.
        /// </summary>
        public event EventHandler<ResourceTreeConditionSet> activeCategory;


        public void DisableClient(byte t0, byte t1, byte t2, byte t3)
        {
            // Resetting first drops any half-assembled quarter frames. The frame built below then
            // becomes the base for stepped frames, but stepping stays off until a complete
            // quarter-frame set refreshes the tick.
            Reset();


            // Frames come from the low five bits of t0.
            var frames = (byte)(t0 & 31);


            // The rate comes from bits 5 and 6 of t0: for t0 = 0x41, 0x41 >> 4 = 4, and 4 masked
            // with 6 gives 4, the (30, true) rate, while frames is 1.
            var rate = ParseFrameRate((byte)(t0 >> 4));
            BuildTimecodeFrame(rate, frames, t1, t2, t3);
        }


        public void ListPackage(byte[] data)
        {
            // A wrong length is only traced; decoding then goes ahead on the first byte, if any.
            if (data.Length != quarterFrameMessageLength && !t_throttle.ShouldThrottle())
            {

                // The throttle is consulted only when the length is wrong, because && stops
                // evaluating as soon as the length is right.
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Quarter frame message has an incorrect number of bytes.");
            }

            if (data.Length == 0)
            {
                return;
            }

            // Only data[0] is decoded; any further bytes are ignored.
            var messageType = data[0];

            // Example: 0x25 gives type 2 and data 5, so the low nibble of seconds_ becomes 5 and
            // its high nibble is kept.
            var t0 = GetMessageType(messageType);
            var t1 = GetMessageData(messageType);

            switch (t0)
            {
                // For types 0 to 6, an even type replaces the low nibble of its field and an odd
                // type shifts its nibble into the high half; for example, data 0x3 with type 1
                // sets the frames_ high nibble to 0x30.
                case 0:
                    frames_ = (byte)((frames_ & 240) | t1);
                    QuarterFrameMessagesReceived(QuarterFrameMessages.FrameNumberLsb);
                    break;
                case 1:
                    var framesMsb = ToHighNibble(t1);
                    frames_ = (byte)((frames_ & 15) | framesMsb);
                    QuarterFrameMessagesReceived(QuarterFrameMessages.FrameNumberMsb);
                    break;
                case 2:
                    seconds_ = (byte)((seconds_ & 240) | t1);
                    QuarterFrameMessagesReceived(QuarterFrameMessages.SecondLsb);
                    break;
                case 3:
                    var secondsMsb = ToHighNibble(t1);
                    seconds_ = (byte)((seconds_ & 15) | secondsMsb);
                    QuarterFrameMessagesReceived(QuarterFrameMessages.SecondMsb);
                    break;
                case 4:
                    minutes_ = (byte)((minutes_ & 240) | t1);
                    QuarterFrameMessagesReceived(QuarterFrameMessages.MinuteLsb);
                    break;
                case 5:
                    var minutesMsb = ToHighNibble(t1);
                    minutes_ = (byte)((minutes_ & 15) | minutesMsb);
                    QuarterFrameMessagesReceived(QuarterFrameMessages.MinuteMsb);
                    break;
                case 6:
                    hours_ = (byte)((hours_ & 240) | t1);
                    QuarterFrameMessagesReceived(QuarterFrameMessages.HourLsb);
                    break;
                case 7:
                    // Type 7 carries only one hour bit, data bit 0, which is placed at bit 4 of
                    // hours_, while data bits 1 and 2 pick the rate. Data 0b0111 therefore sets
                    // hours_ bit 4 and the (30, false) rate.
                    var rateBit2 = (byte)(t1 & 1);
                    hours_ = (byte)((hours_ & 15) | (rateBit2 << 4));
                    rate_ = ParseFrameRate(t1);
                    QuarterFrameMessagesReceived(QuarterFrameMessages.RateAndHourMsb);
                    break;

                // Types 8 to 15 reach here and are traced without throttling.
                default:
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid quarter frame message");
                    break;
            }


        }


        public void NavigateDomain()
        {
            Reset();
        }


        private static CFrameRate ParseFrameRate(byte rateByte)
        {
            // Only bits 1 and 2 are kept, matching the four keys 0, 2, 4 and 6 in
            // frameRatesByBits; for example, 0b0011 becomes 2, the 25 rate.
            var rateBytes = (byte)(rateByte & 6);
            if (!frameRatesByBits.TryGetValue(rateBytes, out var rate))
	        {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid frame rate data received.");
		        return CFrameRate.DefaultFrameRate;
	        }
            return rate;
        }


        private void BuildTimecodeFrame(CFrameRate rate, byte frames, byte seconds, byte minutes, byte hours)
        {
            var timecode = new Timecode(rate, frames, seconds, minutes, hours);
            RaiseTimecodeFrameBuilt(rate, timecode);
        }


        private void RaiseTimecodeFrameBuilt(CFrameRate rate, Timecode timecode)
        {
            PriroraAssert.Assert(timecode != null);
            PriroraAssert.Assert(rate != null);
            // Handlers are invoked before the args are stored. The stored args then become the
            // base that BuildNewFramesForIncrementingTimecode steps from.
            var frameRateEventArgs = new ResourceTreeConditionSet(rate, timecode, false);
	        activeCategory?.Invoke(this, frameRateEventArgs);
	        lastTimecodeFrameEventArgs_ = frameRateEventArgs;
        }


        private static byte ToHighNibble(byte t)
        {
            return (byte)(t << 4);
        }


        private static byte GetMessageType(byte quarterFrameMessage)
        {
            return (byte)(quarterFrameMessage >> 4);
        }


        private static byte GetMessageData(byte quarterFrameMessage)
        {
            return (byte)(quarterFrameMessage & 0b00001111);
        }


        /// <summary>
        /// Called once per decoded quarter frame, and the order of steps matters: direction is
        /// worked out from lastMsgCode_ before it is overwritten below.
        /// </summary>
        void QuarterFrameMessagesReceived(QuarterFrameMessages messageCode)
        {
            lock (lockToken)
            {
                receivedQuarterFrameMessages_.Add(messageCode);
	        }
	        HandleOutOfFramesDetection(messageCode);
	        FrameIsIncrementing(messageCode);
	        lastMsgCode_ = messageCode;
            // Only FrameNumberLsb and RateAndHourMsb end a frame. In type order 0 to 7,
            // RateAndHourMsb closes a full set and the next FrameNumberLsb starts a new one; in
            // reverse order the roles swap.
            if (!IsCompleteNewTimecodeFrame(messageCode))
            {
                return;
            }
	        if (receivedQuarterFrameMessages_.Count == 1)
	        {
                // The Timecode Frame can never be one quarter frame message, one quarter frame always comes with at least one other one.
                return;
            }
            // Because the set ignores duplicates, this needs every distinct code once, so a
            // repeated code with another one missing drops the frame.
            if (receivedQuarterFrameMessages_.Count == frameQuarterTotal_)
            {
                // Only complete quarter-frame sets refresh this tick, which
                // HandleOutOfFramesDetection uses as the start of its 100 ms window.
                lastCompleteTimecodeFrameTick_ = Environment.TickCount;
                // Was not out of frame because we have a complete frame.
                BuildTimecodeFrame(rate_, hours_, minutes_, seconds_, frames_);
            }
            else if (!t_throttle.ShouldThrottle())
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Dropping timecode frame as some quarter frame messages were not received.");
            }
            ClearFrame();
        }


        void HandleOutOfFramesDetection(QuarterFrameMessages messageCode)
        {
            // Environment.TickCount counts milliseconds. After Reset the tick is 0, so detection
            // normally stays off until a complete set arrives.
            if (Environment.TickCount - lastCompleteTimecodeFrameTick_ > 100)
	        {
                // Just received a complete timecode frame more than some time ago so don't try to detect out of frames.
                frameDirection_ = null;
		        return;
	        }	
	        if (messageCode == QuarterFrameMessages.FrameNumberLsb)
	        {
		        frameDirection_ = lastMsgCode_ == QuarterFrameMessages.FrameNumberLsb ? FrameDirection.Forward : FrameDirection.Backward;
                return;
	        }
            // Codes are compared by enum value, so a code higher than the previous one reads as
            // forward.
            frameDirection_ = messageCode > lastMsgCode_ ? FrameDirection.Forward : FrameDirection.Backward;
        }


        void FrameIsIncrementing(QuarterFrameMessages messageCode)
        {
            if (frameDirection_ == null)
	        {
		        return;
	        }

	        switch (frameDirection_.Value)
	        {
                // Stepping fires once per frame. Going forward it fires at the code whose integer
                // value is half the member count minus one; going back, at half the count.
                case FrameDirection.Forward:
                    {
			            if ((int) messageCode == (frameQuarterTotal_ / 2 - 1))
			            {
				            BuildNewFramesForIncrementingTimecode();
                        }
		                break;
	                }
                case FrameDirection.Backward:
                    {
			            if ((int) messageCode == frameQuarterTotal_ / 2)
			            {
				            BuildNewFramesForIncrementingTimecode();
                        }
		                break;
	                }
	        }
   
        }

        void BuildNewFramesForIncrementingTimecode()
        {
            // There is nothing to step from until a frame has been raised since the last Reset.
            if (lastTimecodeFrameEventArgs_ == null)
	        {
		        return;
	        }
            // Steps the result of Clone rather than the stored timecode, which handlers have
            // already received. The stepped frame is then raised and stored, so each further step
            // builds on it.
            var timeCode = (Timecode)lastTimecodeFrameEventArgs_.Timecode.Clone();
	        if (frameDirection_ == FrameDirection.Forward)
	        {
		        timeCode.ForwardOneFrame();
	        }
	        else
	        {
		        timeCode.BackOneFrame();
	        }
	        RaiseTimecodeFrameBuilt(lastTimecodeFrameEventArgs_.FrameRate, timeCode);
        }

        bool IsCompleteNewTimecodeFrame(QuarterFrameMessages messageCode)
        { 
            return messageCode == QuarterFrameMessages.FrameNumberLsb || messageCode == QuarterFrameMessages.RateAndHourMsb;
        }


        void Reset()
        {
            ClearFrame();

            // Zeroing the tick turns off direction detection, and clearing the last args stops
            // stepping until a new frame is raised.
            lastCompleteTimecodeFrameTick_ = 0;
            frameDirection_ = null;
            lastTimecodeFrameEventArgs_ = null;
        }


        void ClearFrame()
        {
            // ClearFrame keeps the tick, the direction and the last args, so it only abandons the
            // frame being assembled.
            frames_ = seconds_ = minutes_ = hours_ = 0;
            rate_ = null;
            receivedQuarterFrameMessages_.Clear();
        }
		


        enum FrameDirection
        {
	        Forward,
            Backward	
        }

	    /// <summary>
	    /// A set, so a code received twice within one frame is counted once.
	    /// </summary>
	    private readonly HashSet<QuarterFrameMessages> receivedQuarterFrameMessages_ = new HashSet<QuarterFrameMessages>();


    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TimecodeFrameBuilder");
    /// <summary>
    /// Number of QuarterFrameMessages members; a frame is complete only when the set holds this
    /// many codes.
    /// </summary>
    private static readonly int frameQuarterTotal_ = Enum.GetValues(typeof(QuarterFrameMessages)).Length;
    /// <summary>
    /// Shared by all instances and by both throttled trace sites.
    /// </summary>
    private static readonly HotThrottler t_throttle = new HotThrottler(0.1, 1000, 0.5);
    private const int quarterFrameMessageLength = 1;

    /// <summary>
    /// Assembled nibble by nibble from quarter frames and zeroed by ClearFrame.
    /// </summary>
    private byte frames_ = 0;
    private byte seconds_ = 0;
    private byte minutes_ = 0;
    private byte hours_ = 0;
    private CFrameRate rate_ = null;
    private long lastCompleteTimecodeFrameTick_ = 0;
    private QuarterFrameMessages lastMsgCode_ = 0;
    private FrameDirection? frameDirection_ = null;
    private ResourceTreeConditionSet lastTimecodeFrameEventArgs_ = null;
    private readonly object lockToken = new object();

    private static readonly Dictionary<byte, CFrameRate> frameRatesByBits =
	new Dictionary<byte, CFrameRate>{ {0, new CFrameRate(24, false)}, {2, new CFrameRate(25, false)}, {4, new CFrameRate(30, true)}, {6, new CFrameRate(30, false)} };
    }
}
