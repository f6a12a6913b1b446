/*
 * Holds a fixed table of meter calibration points that pairs dB levels with meter values, and
 * GetScale hands these out as two matching lists. The top point uses the smaller of the two
 * limits, min(12, 10) = 10 dB, which maps to 1022. The -10000 dB entry acts as a floor mapped to
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DawControl
{
    internal static class MeterScale
    {
        private const double MaximumMeterDb = 12;
        private const double LargestMeterDb = 10;

        private static readonly Dictionary<double, double> DbToMeterValue;

        static MeterScale()
        {
            var largestMeterDisplayValueSupported = Math.Min(MaximumMeterDb, LargestMeterDb);

            DbToMeterValue = new Dictionary<double, double>
            {
                { -10000, 0 },
                { -84, 16 },
                { -60, 70 },
                { -50, 100 },
                { -40, 132 },
                { -30, 256 },
                { -20, 378 },
                { -10, 572 },
                { -5, 668 },
                { 0, 766 },
                { 5, 872 },
                {largestMeterDisplayValueSupported, 1022 }
            };
        }

        private static double LimitDb(double db)
        {
            return Math.Min(db, LargestMeterDb);
        }

        public static void GetScale(out IReadOnlyList<double> dbValues, out IReadOnlyList<double> meterValues)
        {
            // Dictionary Keys and Values enumerate in matching order, so index i of both lists
            // forms one calibration pair.
            dbValues = DbToMeterValue.Keys.ToList().AsReadOnly();
            meterValues = DbToMeterValue.Values.ToList().AsReadOnly();
        }
    }
}
