/*
 * Turns the four raw bytes of a locate timecode into a TimecodeEventArgs. The hours byte carries
 * both the hour and a two-bit frame-rate code, which ExtractHours splits apart. Frames are trimmed
 * to five bits, and minutes and seconds pass through unchanged.
 */
using PRIRORA.IpMidi;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;

namespace IpMidi
{
	/// <summary>
	/// Decodes selvorio locate timecode, where the frame rate shares the hours byte.
	/// </summary>
	internal static class MidiSelvoRioMessageProcessor
    {
        #region Constants

        private const int frameRateBitmask = 3; // Frame rate in the two bits above the hours

        #endregion Constants

        #region Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MidiSelvoRioMessageProcessor");
        /// <summary>
        /// Indexed by the two-bit rate code: 0 gives 24, 1 gives 25, and 2 and 3 give the two 30
        /// entries that differ in the flag.
        /// </summary>
        private static readonly CFrameRate[] frameRates = { new CFrameRate(24, false), new CFrameRate(25, false), new CFrameRate(30, true), new CFrameRate(30, false) };

        #endregion Fields

        #region Methods

        public static TimecodeEventArgs ParseTimecode( byte hourByte, byte minutes, byte seconds, byte frameByte )
        {
            byte hours = MidiSelvoRioMessageProcessor.ExtractHours(hourByte, out CFrameRate frameRate);
            // Only the low five bits of the frame byte are kept, giving 0–31.
            byte frames = (byte)(frameByte & 0b11111);
            Timecode timecode = new Timecode( frameRate, hours, minutes, seconds, frames );

            return new TimecodeEventArgs( frameRate, timecode );
        }

        private static byte ExtractHours(byte hourByte, out CFrameRate frameRate)
        {
            // Bits 5 and 6 hold the rate code; for example, (0x61 >> 5) & 3 = 3 selects the
            // unflagged 30.
            byte f = (byte)((hourByte >> 5) & MidiSelvoRioMessageProcessor.frameRateBitmask);

            if (f <= 3)
            {
                frameRate = MidiSelvoRioMessageProcessor.frameRates[f];
            }
            else
            {
                MidiSelvoRioMessageProcessor.trace.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Invalid frame rate." );

                frameRate = CFrameRate.DefaultFrameRate;
            }

            // The low five bits are the hour, so 0x61 yields hour 1, in a range of 0–31.
            return (byte)(hourByte & 0b11111);
        }

        #endregion Methods
    }
}
