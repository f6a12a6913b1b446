namespace DawControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A utility holding the mapping between dB values and volume curve
    /// display coordinates.
    /// </summary>
    internal static class VolumeCurveCoordinates
    {
        /// <summary>
        /// X coordinates for specific dB values, for volume curve display
        /// </summary>
        private static readonly Dictionary<double, double> VolumeCurveMatrixRowCoordinate;

        /// <summary>
        /// Constructs the volume curve matrix, so it can be dynamically modified at class constructor time.
        /// </summary>
        static VolumeCurveCoordinates()
        {
            // Helper for +12dB value, so we can remove fixed value
            const int volumeCurveMaxDb = 12;

            // Lowest and highest fader levels supported
            const double supportedFaderMinimumDb = -10000;
            // The curve's top key is capped at this level. With 12 and 10 the top key is 10.
            const double supportedFaderMaximumDb = 10;

            // Here maxDb is Math.Min(12, 10), which gives 10. If it ever equalled 5, the duplicate
            // key would throw in the static constructor and the type could not be used.
            double maxDb = Math.Min(volumeCurveMaxDb, supportedFaderMaximumDb);

            // Keys are dB values and values are X coordinates from 0 to 1022. The entries are
            // listed in ascending order on both axes, and each GetMatrixRowMapping call returns
            // keys and values as parallel lists.
            VolumeCurveMatrixRowCoordinate = new Dictionary<double, double>
            {
                { supportedFaderMinimumDb, 0}, 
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
                { maxDb, 1022}
            };
        }

        /// <summary>
        /// Limits a dB value to the highest supported fader level.
        /// </summary>
        /// <param name="inDb">
        /// The dB value to limit.
        /// </param>
        /// <returns>
        /// The dB value, at most 10.
        /// </returns>
        private static double DbToXCoordinate(double inDb)
        {
            // Only the upper bound is applied. Very negative values pass through unchanged.
            return Math.Min(inDb, 10);
        }

        /// <summary>
        /// Gets the keys and values for matrix Row mapping table
        /// </summary>
        /// <param name="keys">
        /// out value for keys 
        /// </param>
        /// <param name="values">
        /// out value for values
        /// </param>
        public static void GetMatrixRowMapping(out IReadOnlyList<double> keys, out IReadOnlyList<double> values)
        {
            // Keys and Values of the same dictionary enumerate in matching order, so index i of
            // each list forms one pair. Each call builds new copies.
            keys = VolumeCurveMatrixRowCoordinate.Keys.ToList().AsReadOnly();
            values = VolumeCurveMatrixRowCoordinate.Values.ToList().AsReadOnly();
        }
    }
}
