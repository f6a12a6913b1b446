/*
 * Decodes an MMC locate position into event arguments marked as a positional locate. The rate
 * index comes from bits 5 and 6 of the rate-and-hours byte and selects one of four frame rates.
 * Hours are the low five bits of that byte, and frames are the low five bits of the frame byte.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;

namespace IpMidi
{
  internal static class MemoryInfoDatabaseEditor
  {
    private static readonly SeverityTraceSource Log = new SeverityTraceSource("MidiSelvoRioMessageProcessor");
    private static readonly CFrameRate[] FrameRates = new CFrameRate[4]
    {
      new CFrameRate(24, false),
      new CFrameRate(25, false),
      new CFrameRate(30, true),
      new CFrameRate(30, false)
    };
    private const int MaxFrameRateIndex = 3;

    public static VectorTypeDatabaseEditor InsertXmlFile(byte rateAndHours, byte minutes, byte seconds, byte frameByte)
    {
      var hours = DecodeRateAndHours(rateAndHours, out var frameRate);
      var frames = (byte)(frameByte & 31);

      Timecode timecode = new Timecode(frameRate, hours, minutes, seconds, frames);
      return new VectorTypeDatabaseEditor(frameRate, timecode, true);
    }

    private static byte DecodeRateAndHours(byte rateAndHours, out CFrameRate frameRate)
    {
      // E.g. 0x61 >> 5 = 3, masked with 3 gives index 3, the (30, false) rate, and hours are 0x61
      // & 31 = 1.
      byte rateIndex = (byte)(rateAndHours >> 5 & 3);
      if (rateIndex <= MaxFrameRateIndex)
      {
        frameRate = FrameRates[(int) rateIndex];
      }
      else
      {
        Log.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate.");
        frameRate = CFrameRate.DefaultFrameRate;
      }
      return (byte)(rateAndHours & 31);
    }
  }
}
