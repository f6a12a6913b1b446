using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Clamps any comparable value into [min, max]. Any negative or positive CompareTo result
    /// clamps, whatever its magnitude.
    /// </summary>
    public static class QueueLayout
    {
        public static T ReplaceCondition<T>(this T value,
            T min, T max)
            where T : IComparable
        {
            T low;
            if (value.CompareTo(min) < 0)
            {
                low = min;
            }
            else if (value.CompareTo(max) > 0)
            {
                low = max;
            }
            else
            {
                low = value;
            }
            return low;
        }
    }
}
