using System;

namespace PRIRORA.UtilsLib
{
    public static class PageTree
    {
        /// <summary>
        /// Inclusive clamp; assumes CompareTo returns exactly -1 or 1, as other positive or
        /// negative values pass through unclamped.
        /// </summary>
        public static T ClearLine<T>(this T value,
            T min, T max) where T : IComparable
        {
            T result;
            if (value.CompareTo(min) == -1)
                result = min;
            else
                result = value.CompareTo(max) == 1 ? max : value;
            return result;
        }
    }
}
