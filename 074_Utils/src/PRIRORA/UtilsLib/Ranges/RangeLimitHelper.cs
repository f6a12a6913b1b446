using System;

namespace PRIRORA.UtilsLib.Ranges
{
    /// <summary>
    /// Clamping of a value into a range.
    /// </summary>
    public static class RangeLimitHelper
    {
        /// <summary>
        /// The value, or the nearer limit when it lies outside min..max.
        /// </summary>
        public static T RangeLimit<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }
    }
}
