/*
 * Splits the packed hours-and-rate byte into an hour value and one of four frame rates, keeps the
 * low five bits of the frame byte, and wraps the resulting timecode with its rate in event args
 * whose third argument is true.
 */
using PRIRORA.MidiUtilsLib.MidiTimecode;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;


namespace MidiUtils {
  /// <summary>
  /// Converts the four timecode bytes of a selvorio message into a timecode and its frame
  /// rate.
  /// </summary>
  internal static class SelvoRioTimecodeParser {
    private static readonly SeverityTraceSource Trace = new SeverityTraceSource ("MidiSelvoRioMessageProcessor");
    /// <summary>
    /// Indexed by the two rate bits, so the order of entries fixes which code means which rate.
    /// </summary>
    private static readonly CFrameRate[] FrameRates = {
      new CFrameRate (24, false), 
      new CFrameRate (25, false), 
      new CFrameRate (30, true), 
      new CFrameRate (30, false)
    };
    private const int MaxFrameRateIndex = 3;
    public static TimecodeAndFrameRateEventArgs ParseTimecode (byte hoursAndRate, byte minutes, byte seconds, byte framesByte) {
      byte hours;
      CFrameRate frameRate;
      hours = ReadHoursAndFrameRate (hoursAndRate, out frameRate);
      byte frames = (byte)(framesByte & 31);
      Timecode timecode = new Timecode (frameRate, hours, minutes, seconds, frames);
      return new TimecodeAndFrameRateEventArgs (frameRate, timecode, true);
    }
    private static byte ReadHoursAndFrameRate (byte hoursAndRate, out CFrameRate frameRate) {
      // Bits 5 and 6 pick the rate and the low five bits give hours: 0x45 gives (0x45 >> 5) & 3 =
      // 2, the 30 drop-frame entry, and hours 5.
      byte rateIndex = (byte)(hoursAndRate >> 5 & 3);
      switch (rateIndex) {
        case 0:
        case 1:
        case 2:
        case 3:
          frameRate = FrameRates[rateIndex];
          break;
        default: 
          Trace.TraceEvent (System.Diagnostics.TraceEventType.Error, 0, "Invalid frame rate.");
          frameRate = CFrameRate.DefaultFrameRate;
          break;
      }
      return (byte)(hoursAndRate & 31);
    }
  }
}
