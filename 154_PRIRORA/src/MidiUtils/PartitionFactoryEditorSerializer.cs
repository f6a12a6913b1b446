/*
 * Decodes a four-byte full-frame timecode into event args. Bits 5–6 of the first byte pick a frame
 * rate and its low five bits give the hours. The middle two bytes go to Timecode unchanged, and
 * the low five bits of the last byte give the frame number.
 */
using JetBrains.Annotations;
using PRIRORA.MidiUtilsLib.MidiTimecode;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;

namespace MidiUtils
{
    static class PartitionFactoryEditorSerializer
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("MidiSelvoRioMessageProcessor");

        /// <summary>
        /// Indexed by the two frame-rate bits; index 2 is the only entry built with the second
        /// argument true.
        /// </summary>
        [NotNull] 
        private static readonly CFrameRate[] FrameRatesArray =
        {
            new CFrameRate(24, false), 
            new CFrameRate(25, false), 
            new CFrameRate(30, true), 
            new CFrameRate(30, false)
        };

        private const int MaximumIndex = 3;

        [NotNull]
        public static TimecodeAndFrameRateEventArgs UncheckStream(byte info,
            byte timecodePiece1, byte timecodePiece2, byte timecodePiece3)
        {
            CFrameRate frameRate;
            // Example: info 0x61 gives (0x61 >> 5) & 3 = 3, the last array entry, and hours 0x61 &
            // 0x1F = 1.
            var fullHoursByte = DecodeFrameRateAndHours(info, out frameRate);
            var positionByte = (byte)(timecodePiece3 & 0x1F);
            var timecode = new Timecode(frameRate, fullHoursByte, timecodePiece1, timecodePiece2, positionByte);
            return new TimecodeAndFrameRateEventArgs(frameRate, timecode, true);
        }

        private static byte DecodeFrameRateAndHours(byte priorityByte, [NotNull] out CFrameRate frameRate)
        {
            byte frameRateBits = (byte)((priorityByte >> 5) & 3);
            if (frameRateBits <= MaximumIndex)
            {
                frameRate = FrameRatesArray[frameRateBits];
            }
            else
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid frame rate.");
                frameRate = CFrameRate.DefaultFrameRate;
            }

            return (byte)(priorityByte & 0x1F);
        }

    }
}
