/*
 * Decodes the four time bytes of a locate message into MtcTimecodeEventArgs marked as a positional
 * locate. ParseLocate hands the first byte to ParseHoursAndRate, which takes the frame rate from
 * bits 5 and 6 and the hours from the low five bits. It then builds a Timecode from those, the
 * minutes, the seconds and the frames byte trimmed to its low five bits.
 */
using PRIRORA.Severity;
using PRIRORA.TalbeVikLib;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace IpMidi
{
    static class MidiSelvoRioMessageProcessor
    {
        static readonly SeverityTraceSource trace = new SeverityTraceSource("MidiSelvoRioMessageProcessor");

        /// <summary>
        /// Indexed directly by the two-bit rate code, so the order matters: code 0 maps to 24, 1 to
        /// 25, and 2 and 3 to the two 30 entries that differ only in their flag.
        /// </summary>
        static readonly CFrameRate[] frameRates = new CFrameRate[]{new CFrameRate(24, false), 
                                                                                 new CFrameRate(25, false),
                                                                                 new CFrameRate(30, true),
                                                                                 new CFrameRate(30, false)};

        const int FrameRateMask = 3; // Frame rate is bits 5 and 6 of the hours byte (indexed at bit 0)

        public static MtcTimecodeEventArgs ParseLocate(byte hoursAndRate,
                                               byte minutes,
                                               byte seconds,
                                               byte framesAndFlags)
        {
            byte hours;
            CFrameRate frameRate;
            hours = ParseHoursAndRate(
                hoursAndRate,
                out frameRate);

            // Only the low five bits hold the frame number and the higher bits are dropped, for
            // example 0x6A gives frame 10.
            byte frames = (byte)(framesAndFlags & 0x1f);
            Timecode timecode = new Timecode(
                frameRate,
                hours,
                minutes,
                seconds,
                frames);

            return new MtcTimecodeEventArgs(frameRate, timecode, true);
        }

        static byte ParseHoursAndRate(byte hoursAndRate,
            out CFrameRate frameRate)
        {
            // Example: 0x61 shifts right by five to rate code 3, the 30 entry with flag false, and
            // its low five bits give hours 1.
            byte rateCode = (byte)((hoursAndRate >> 5) & 0x3);
            if (rateCode <= 3)
            {
                frameRate = MidiSelvoRioMessageProcessor.frameRates[rateCode];
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid frame rate.");
                frameRate = CFrameRate.DefaultFrameRate;
            }
            return (byte)(hoursAndRate & 0x1f);
        }
    }
}
