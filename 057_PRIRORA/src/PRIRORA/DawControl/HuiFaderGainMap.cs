/*
 * Holds the HUI fader table as dB-to-position pairs and exposes its keys and values as two
 * parallel read-only lists for FaderGainLaws.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DawControl
{
    public static class HuiFaderGainMap
    {
        /// <summary>
        /// Both columns must stay ascending for FaderGainLaws' search. The -10000 dB key is a
        /// floor: positions from 0 to 16 interpolate towards it, so position 8 maps to -5042 dB.
        /// </summary>
        private static readonly Dictionary<double, double> gainMap = new Dictionary<double, double>()
        {
            { -10000.0, 0 },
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
            { 10, 1022 }
        };

        private static readonly IReadOnlyList<double> decibelValues;
        private static readonly IReadOnlyList<double> faderPositionValues;
        public static IReadOnlyList<double> Prirora2HuiDawDecibelValues
        {
            get
            {
                return decibelValues;
            }
        }
        public static IReadOnlyList<double> Prirora2HuiDawFaderPositionValues
        {
            get
            {
                return faderPositionValues;
            }
        }

        static HuiFaderGainMap()
        {
            // Keys and Values enumerate in matching order, which keeps the two lists paired by
            // index.
            decibelValues = gainMap.Keys.ToList().AsReadOnly();
            faderPositionValues = gainMap.Values.ToList().AsReadOnly();
        }
    }
}
