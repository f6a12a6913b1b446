/*
 * Converts fader gain between a console level in dB and a controller value in 0..1023 by
 * piecewise-linear interpolation over the six points in ValueMap. It supplies the two conversions
 * that OptionsTable calls for received and sent write messages. ExitPackage maps dB to a
 * controller value and InsertControl maps back; each first clamps inputs at or beyond the table
 * ends, then scans the segments in order. At the ends the result jumps to the fixed limits: below
 * -100 dB the output is 0 rather than 40, and at 10 dB or above it is 1023 rather than 1004.
 */
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.ProductionAutomation
{
    internal class ActivityService : OptionsTable
    {
        private const ushort MinControllerValue = 0;
        private const ushort MaxControllerValue = 1023;

        private const double MinDb = -100;
        private const double MaxDb = 10;

        private struct MemorySite
        {
            public double ConsoleValue
            {
                get;
                set;
            }
            public ushort ControllerValue
            {
                get;
                set;
            }
        }

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("OneDimensionalFaderGainCommandHandler");

        /// <summary>
        /// Both columns must rise strictly from row to row. Each method picks its segment by
        /// scanning upward for the first upper bound above the input, so an unordered table would
        /// give a wrong segment or none.
        /// </summary>
        private static readonly MemorySite[] ValueMap =
        {
            new MemorySite { ConsoleValue = -100, ControllerValue = 40 },
            new MemorySite { ConsoleValue = -60, ControllerValue = 80 },
            new MemorySite { ConsoleValue = -40, ControllerValue = 162 },
            new MemorySite { ConsoleValue = -10, ControllerValue = 519 },
            new MemorySite { ConsoleValue = 0, ControllerValue = 760 },
            new MemorySite { ConsoleValue = 10, ControllerValue = 1004 },
        };

        public ActivityService(ProdAutoSystem system, ushort readId, ushort nextId, int size)
            : base(system, readId, nextId, size)
        {
        }

        protected override ushort ExitPackage(double inVal)
        {
            ushort? outVal = null;
            if (inVal <= ValueMap[0].ConsoleValue)
            {
                outVal = MinControllerValue;
            }
            else if (inVal >= ValueMap[ValueMap.Length - 1].ConsoleValue)
            {
                outVal = MaxControllerValue;
            }
            else
            {
                // Example: -20 dB falls in the -40..-10 segment, giving 162 + (20 / 30) * 357 =
                // 400.
                for (var i = 1; i < ValueMap.Length; i++)
                {
                    var x0 = ValueMap[i - 1].ConsoleValue;
                    var x1 = ValueMap[i].ConsoleValue;
                    var y0 = ValueMap[i - 1].ControllerValue;
                    var y1 = ValueMap[i].ControllerValue;

                    if (inVal < x1)
                    {
                        // The cast truncates toward zero, so fractional results round down.
                        outVal = (ushort)(y0 + (((inVal - x0) / (x1 - x0)) * (y1 - y0)));
                        break;
                    }
                }

                // Reached only when no segment matched. With this table that happens for NaN,
                // because every comparison with NaN is false and so NaN passes both range checks.
                if (!outVal.HasValue)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "Failed to map contsole value {0} onto controller value.", inVal);
                    outVal = MinControllerValue;
                    PriroraAssert.Assert(false);
                }
            }

            return outVal.Value;
        }

        protected override double InsertControl(ushort inVal)
        {
            double? outVal = null;
            if (inVal <= ValueMap[0].ControllerValue)
            {
                outVal = MinDb;
            }
            else if (inVal >= ValueMap[ValueMap.Length - 1].ControllerValue)
            {
                outVal = MaxDb;
            }
            else
            {
                for (var i = 1; i < ValueMap.Length; i++)
                {
                    var x0 = ValueMap[i - 1].ConsoleValue;
                    var x1 = ValueMap[i].ConsoleValue;
                    ushort y0 = ValueMap[i - 1].ControllerValue;
                    ushort y1 = ValueMap[i].ControllerValue;

                    if (inVal < y1)
                    {
                        // Casting the divisor to double makes the division fractional; integer
                        // division here would give 0 for every input inside a segment. Example:
                        // 400 gives -40 + 238 / 357 * 30 = -20 dB.
                        outVal = x0 + ((inVal - y0) / (double)(y1 - y0) * (x1 - x0));
                        break;
                    }
                }

                // A ushort inside the range always finds a segment with this table, so this
                // fallback only guards against a reordered ValueMap.
                if (!outVal.HasValue)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "Failed to map controller value {0} onto console value.", inVal);
                    outVal = MinDb;
                    PriroraAssert.Assert(false);
                }
            }

            return outVal.Value;
        }
    }
}
