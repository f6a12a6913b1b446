/*
 * Decodes a four-byte full timecode into a ResourceTreeConditionSet flagged as a positional
 * locate. AttachDialog passes the hours byte to DecodeHoursAndFrameRate, which reads the rate from
 * bits 5 and 6 through the rates_ table and returns the low five bits as hours. AttachDialog then
 * masks the frames byte the same way.
 */
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;

namespace IpMidi
{
    internal static class FunctionScopeConditionSet
    {
        public static ResourceTreeConditionSet AttachDialog(byte hoursHalfFrameValue, byte minutes,
            byte seconds, byte frames)
        {
            // Example: 0x61 gives rate bits 3, which selects the (30, false) rate, and hours 1.
            var hours = DecodeHoursAndFrameRate(hoursHalfFrameValue, out var frameRate);
	
		    // Only the low five bits count as frames, so 0x7F becomes 31.
		    var framesWithoutRateBits = (byte)(frames & 0b00011111);
	
		    var timecode = new Timecode(frameRate, hours, minutes, seconds, framesWithoutRateBits);
            return new ResourceTreeConditionSet(frameRate, timecode, true);
        }


        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MidiSelvoRioMessageProcessor");


        /// <summary>
        /// Indexed by the two rate bits, 0 to 3, in this order.
        /// </summary>
        private static readonly CFrameRate[] rates_ = {new CFrameRate(24, false), new CFrameRate(25, false),
            new CFrameRate(30, true), new CFrameRate(30, false)};


        private const int maxRateBits = 3;


        private static byte DecodeHoursAndFrameRate(byte hoursHalfFrameValue, out CFrameRate rate)
        {
            var rateBits = (byte)((hoursHalfFrameValue & 0b01100000) >> 5);
            if (rateBits >= 0 && rateBits <= maxRateBits)
            {
                rate = rates_[rateBits];
            }
            else
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid frame rate.");
                rate = CFrameRate.DefaultFrameRate;
            }
            var hours = (byte)(hoursHalfFrameValue & 0b00011111);
            return hours;
        }
    }
}
