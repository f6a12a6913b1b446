using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// See <see cref="DawFaderPosToDb"/>
    /// </summary>
    public class DawFaderGainLaw
    {
        /// <summary>
        /// Both lists must be the same length and sorted ascending, with each position paired by
        /// index to a decibel value.
        /// </summary>
        private readonly IReadOnlyList<double> faderPositions;

        private readonly IReadOnlyList<double> faderPositionValues;

        /// <summary>
        /// Get <see cref="DawFaderGainLaw"/> instance for dawType
        /// </summary>
        public DawFaderGainLaw(DawType dawType)
        {
            // HUI hosts share one table regardless of host; MCU hosts each get their own fader
            // law, with a generic MCU table for any other MCU host.
            if (dawType.IsHuiProtocolBased())
            {
                global::DawControl.FaderLawTable.GetFaderLaw(out faderPositionValues, out faderPositions);
            }
            else if (dawType.IsMcuProtocolBased())
            {
                switch (dawType)
                {
                    case DawType.McuCubase:
                        McuFaderGainMap.GetPriroraToCubaseDecibelAndFaderPositionValues(out faderPositionValues,
                            out faderPositions);
                        break;

                    case DawType.McuLogicPro:
                        McuFaderGainMap.GetPriroraToLogicProDecibelAndFaderPositionValues(out faderPositionValues,
                            out faderPositions);
                        break;

                    case DawType.McuStudioOne:
                        McuFaderGainMap.GetPriroraToStudioOneDecibelAndFaderPositionValues(out faderPositionValues,
                            out faderPositions);
                        break;

                    case DawType.McuAbletonLive:
                        McuFaderGainMap.GetPriroraToAbletonLiveDecibelAndFaderPositionValues(out faderPositionValues,
                            out faderPositions);
                        break;

                    case DawType.McuLuna:
                        McuFaderGainMap.GetPriroraToLunaDecibelAndFaderPositionValues(out faderPositionValues,
                            out faderPositions);
                        break;

                    case DawType.McuPyramix:
                        McuFaderGainMap.GetPriroraToPyramixDecibelAndFaderPositionValues(out faderPositionValues,
                            out faderPositions);
                        break;

                    default:
                        McuFaderGainMap.GetPriroraToGenericMcuDecibelAndFaderPositionValues(out faderPositionValues,
                            out faderPositions);
                        break;
                }
            }
            else // DawType.None and default
            {
                // Tables are still filled before the assert so the lists are never null if the
                // assert does not stop execution.
                global::DawControl.FaderLawTable.GetFaderLaw(out faderPositionValues, out faderPositions);

                PriroraAssert.Fail($"No known fader law for DawType {dawType}");
            }
        }

        /// <summary>
        ///     Converts a DAW fader position to decibels.
        ///     Based on info from:
        ///     HUI: http://www.sksinc.com/resources/MIDI/HUI.pdf
        ///     MCU: http://www.mediatechandmusic.com/icontrol_resources/docs/mcu_protocol.htm,
        ///     https://www.image-line.com/controllers/pdfs/mcu_en.pdf
        /// </summary>
        /// <param name="dawPos"></param>
        /// <returns></returns>
        public double DawFaderPosToDb(int dawPos)
        {
            double nominalDb;
            // The out range-clamped value is not needed for this direction and is discarded.
            return MapValue(dawPos, faderPositions, faderPositionValues, out nominalDb);
        }

        /// <param name="dbs">
        ///     +12. Set higher to apply greater than unity gain. From -inf to +12Db but may only be supported by
        ///     some DAWs.
        /// </param>
        public int DbToDawFaderPos(double dbs) { double _; return DbToDawFaderPos(dbs, out _); }

        /// <param name="dbs">
        ///     +12. Set higher to apply greater than unity gain. From -inf to +12Db but may only be supported by
        ///     some DAWs.
        /// </param>
        public int DbToDawFaderPos(double dbs, out double dbsRestrictedToRange)
        {
            var ret = MapValue(dbs, faderPositionValues, faderPositions, out dbsRestrictedToRange);
            // Convert.ToInt32 rounds to the nearest integer, halves going to even.
            return System.Convert.ToInt32(ret);
        }

        /// <summary>
        ///     Y = Y1 + (X - X1) * ((Y2 - Y1) / (X2 - X1))
        /// </summary>
        /// <returns></returns>
        private static double Interpolate(double x, double x1, double x2, double y1, double y2) { return ((y2 - y1) * (x - x1) / (x2 - x1)) + y1; }

        /// <summary>
        /// Get output y value when given <paramref name="x"/> as x value
        /// 
        /// Pairs of points on the slopes of a mapping function.
        /// When we get x value, use y if an exact value, or interpolate between (piecewise) to get y. 
        /// For instance x's x1 and x2 will have known y's y1 and y2. And x value between them can use
        /// the interpolation function to get a good estimate for y. This is how HUI faders are mapped
        /// to db values.
        ///
        /// If you get this to do something 'clever', then comment why you think it works this way.
        /// </summary>
        private static double MapValue(double x, IReadOnlyList<double> xValues, IReadOnlyList<double> yValues, out double xRestrictedToRange)
        {
            // FindIndex returns the first index whose value exceeds x, so 0 means below the first
            // point and Count means at or above the last.
            var location = FindIndex(xValues, x);

            double retVal;
            // Inputs outside the table clamp to the end values, so out-of-range decibels never
            // give positions beyond the table.
            if (location == 0) // before the beginning, so use the first value
            {
                retVal = yValues[0];
                xRestrictedToRange = xValues[0];
            }
            else if (location == yValues.Count) // past the end, so use the last value
            {
                retVal = yValues[yValues.Count - 1];
                xRestrictedToRange = xValues[xValues.Count - 1];
            }
            else
            {
                //else needs interpolating
                var x1 = xValues[location - 1];
                var x2 = xValues[location];
                var y1 = yValues[location - 1];
                var y2 = yValues[location];
                retVal = Interpolate(x, x1, x2, y1, y2);
                // Example: points (0,-60) and (100,0) with x 50 give y -30.
                xRestrictedToRange = x;
            }

            return retVal;
        }

        /// <summary>
        ///     Returns index where input fits in between an series, indicates that there is an exact equality based on that.
        ///     Assumes input series y values in x axis are equal to their index.
        /// </summary>
        private static int FindIndex(IReadOnlyList<double> series, double value)
        {
            // Linear scan; relies on the series being sorted ascending, otherwise the bracketing
            // pair is wrong.
            for (var i = 0; i < series.Count; i++)
            {
                var seriesValue = series[i];
                if (value < seriesValue)
                {
                    return i;
                }
            }

            return series.Count;
        }
    }
}
