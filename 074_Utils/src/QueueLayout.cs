using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Clamps any comparable value into [min, max]. It relies on CompareTo returning exactly -1 or
    /// 1, so an implementation returning other magnitudes is passed through unclamped.
    /// </summary>
    public static class QueueLayout
    {
        public static T ReplaceCondition<T>(this T value,
            T min, T max)
            where T : IComparable
        {
            T low;
            if (value.CompareTo(min) == -1)
            {
                low = min;
            }
            else if (value.CompareTo(max) == 1)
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
