/*
 * Turns the four time bytes of a locate message into timecode event args. The top bits of the
 * hours byte pick one of four fixed frame rates. The low five bits of hours and frames are kept,
 * and minutes and seconds pass through unchanged. Results are always marked as positional locates.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MidiUtils
{
	internal static class MmcLocateDecoder
	{
		private static readonly SeverityTraceSource TheTraceSource = new SeverityTraceSource("MidiSelvoRioMessageProcessor");


		/// <summary>
		/// Each entry corresponds to a 2-bit frame rate decoded from the MTC.
		/// </summary>
		private static readonly CFrameRate[] FrameRates =
			{
				new CFrameRate(24, false), // 0
				new CFrameRate(25, false), // 1
				new CFrameRate(30, true),  // 2
				new CFrameRate(30, false)  // 3
			};

		private const int MaxFrameRateIndex = 3;

		public static PRIRORA.MidiUtilsLib.MidiTimecode.TimecodeAndFrameRateEventArgs DecodeLocate(byte hoursAndRate, byte minutes,
		                                                                                       byte seconds, byte frames)
		{
			var hours      = DecodeHoursAndFrameRate(hoursAndRate, out CFrameRate frameRate);
			// Only the low five bits are kept, so 0x3F becomes 31.
			var frameCount = (byte) (frames & 0x1F);

			var newTimecode = new Timecode(frameRate, hours, minutes, seconds, frameCount);

			return new PRIRORA.MidiUtilsLib.MidiTimecode.TimecodeAndFrameRateEventArgs(frameRate, newTimecode, true);
		}

		private static byte DecodeHoursAndFrameRate(byte hoursAndRate, out CFrameRate frameRate)
		{
			// Bits 5 and 6 select the rate. For example, 0x61 gives (0x61 >> 5) & 3 = 3, so
			// FrameRates[3] is used, while 0x61 & 0x1F leaves 1 hour.
			var rateIndex = (byte) ((hoursAndRate >> 5) & 0x03);

			if (rateIndex <= MaxFrameRateIndex)
			{
				frameRate = FrameRates[rateIndex];
			}
			else
			{
				TheTraceSource.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate.");
				frameRate = CFrameRate.DefaultFrameRate;
			}

			return (byte) (hoursAndRate & 0x1F);
		}
	}
}
