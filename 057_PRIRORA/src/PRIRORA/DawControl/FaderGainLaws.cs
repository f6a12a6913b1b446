/*
 * Converts between fader positions and decibels for HUI and MCU by piecewise-linear interpolation
 * over paired breakpoint lists from the gain map classes. MapValue locates the input's segment
 * with FindUpperIndex and interpolates within it. Inputs outside the table clamp to the first or
 * last point. The methods that return positions round the result with Convert.ToInt32.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.DawControl
{
    public static class FaderGainLaws
    {
        public static double HuiFaderPosToDb(int daw)
        {
            return MapValue(daw, HuiFaderGainMap.Prirora2HuiDawFaderPositionValues, HuiFaderGainMap.Prirora2HuiDawDecibelValues);
        }

        public static int DbToHuiFaderPos(double dbs)
        {
            // For example, -15 dB lies between -20 dB (378) and -10 dB (572) in the HUI table,
            // giving 378 + 194 × 0.5 = 475.
            return Convert.ToInt32(MapValue(dbs, HuiFaderGainMap.Prirora2HuiDawDecibelValues, HuiFaderGainMap.Prirora2HuiDawFaderPositionValues));
        }

        public static double McuFaderPosToDb(int daw)
        {
            return MapValue(daw, McuFaderGainMap.Prirora2McuDawFaderPositionValues, McuFaderGainMap.Prirora2McuDawDecibelValues);
        }

        public static int DbToMcuFaderPos(double dbs)
        {
            return Convert.ToInt32(MapValue(dbs, McuFaderGainMap.Prirora2McuDawDecibelValues, McuFaderGainMap.Prirora2McuDawFaderPositionValues));
        }

        private static double Interpolate(double value, double fromLow, double fromHigh, double toLow, double toHigh)
        {
            return (toHigh - toLow) * (value - fromLow) / (fromHigh - fromLow) + toLow;
        }
        private static double MapValue(double value, IReadOnlyList<double> fromValues, IReadOnlyList<double> toValues)
        {
            // Index 0 means the value is below the first breakpoint, and Count means it is at or
            // above the last. Both lists must be ascending and of equal length.
            int index = FindUpperIndex(fromValues, value);
            double result;

            if (index == 0)
            {
                result = toValues[0];
            }
            else if (index == toValues.Count)
            {
                result = toValues[toValues.Count - 1];
            }
            else
            {
                double fromLow = fromValues[index - 1];
                double fromHigh = fromValues[index];
                double toLow = toValues[index - 1];
                double toHigh = toValues[index];

                result = Interpolate(value, fromLow, fromHigh, toLow, toHigh);
            }

            return result;
        }

        private static int FindUpperIndex(IReadOnlyList<double> values, double value)
        {
            for (int i = 0; i < values.Count; i++)
            {
                double current = values[i];

                // Because of the strict less-than, a value equal to a breakpoint lands in the
                // segment above it, where Interpolate returns that breakpoint's own mapped value.
                if (value < current)
                {
                    return i;
                }
            }

            return values.Count;
        }
    }
}
