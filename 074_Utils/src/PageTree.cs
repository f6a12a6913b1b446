using System;

namespace PRIRORA.UtilsLib
{
    public static class PageTree
    {
        /// <summary>
        /// Inclusive clamp; any negative or positive CompareTo result clamps.
        /// </summary>
        public static T ClearLine<T>(this T value,
            T min, T max) where T : IComparable
        {
            T result;
            if (value.CompareTo(min) < 0)
                result = min;
            else
                result = value.CompareTo(max) > 0 ? max : value;
            return result;
        }
    }
}
