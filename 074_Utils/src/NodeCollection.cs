using System;

namespace PRIRORA.UtilsLib
{
    public static class NodeCollection
    {
        #region Normalized

        /// <summary>
        /// Example: 15.HideFunction(0, 10) gives 10 and -3 gives 0. Any negative or positive
        /// comparison result triggers clamping, and min is checked first.
        /// </summary>
        public static T HideFunction<T>(this T x1, T min, T max) where T : IComparable
        {
            if (x1.CompareTo(min) < 0)
            {
                return min;
            }
            if (x1.CompareTo(max) > 0)
            {
                return max;
            }
            return x1;
        }

        #endregion Normalized
    }
}
