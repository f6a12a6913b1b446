#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace DawControl
{
    /// <summary>
    /// Utility methods for HUI Based Control Surface metering.
    /// </summary>
    internal static class HuiMeterUtilities
    {
        /// <summary>
        /// Map of operating level in dBFS to equivalent HUI meter value
        /// </summary>
        private static readonly Dictionary<double, double> meterLevelMap =
            new Dictionary<double, double>
            {
                { -10000.0, 0.0 },
                { -84.0, 16.0 },
                { -60.0, 70.0 },
                { -50.0, 100.0 },
                { -40.0, 132.0 },
                { -30.0, 256.0 },
                { -20.0, 378.0 },
                { -10.0, 572.0 },
                { -5.0, 668.0 },
                { 0.0, 766.0 },
                { 5.0, 872.0 },
                { Math.Min(12.0, 10.0), 1022.0 }
            };

        /// <summary>
        /// Limits a level to the maximum meter level.
        /// </summary>
        /// <param name="level">
        /// Test value
        /// </param>
        /// <returns>
        /// Result of Calculation
        /// </returns>
        private static double LimitLevel(double level) => Math.Min(level, 10.0);

        /// <summary>
        /// Gets the meter level keys and values.
        /// </summary>
        /// <param name="keys">
        /// The keys (read-only).
        /// </param>
        /// <param name="values">
        /// The values (read-only).
        /// </param>
        public static void GetMeterLevels(out IReadOnlyList<double> keys, out IReadOnlyList<double> values)
        {
            keys = meterLevelMap.Keys.ToList().AsReadOnly();
            values = meterLevelMap.Values.ToList().AsReadOnly();
        }
    }
}
