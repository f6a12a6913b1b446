/*
 * Holds fixed tolerances for comparing gains and levels as doubles. Two values count as equal when
 * they differ by strictly less than 0.001, so 0.0 and 0.0005 are equal while 0.0 and 0.001 are
 * not.
 */
using System;

namespace PRIRORA.IODevice.Parameter
{
    public class DecibelUtils
    {
        public const Double GainDeltaThreshold = .001;
        public const Double LevelDeltaThreshold = .001;

        public DecibelUtils()
        {
        }

        public static bool GainsAreConsideredEqual(Double first, Double second)
        {
            return Math.Abs(first - second) < GainDeltaThreshold;
        }

        public static bool LevelsAreConsideredEqual(Double first, Double second)
        {
            return Math.Abs(first - second) < LevelDeltaThreshold;
        }
    }
}
