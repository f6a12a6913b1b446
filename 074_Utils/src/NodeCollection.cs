using System;

namespace PRIRORA.UtilsLib
{
    public static class NodeCollection
    {
        #region Normalized

        /// <summary>
        /// Example: 15.HideFunction(0, 10) gives 10 and -3 gives 0. Only results of exactly -1 and
        /// 1 trigger clamping, and min is checked first.
        /// </summary>
        public static T HideFunction<T>(this T x1, T min, T max) where T : IComparable
        {
            if (x1.CompareTo(min) == -1)
            {
                return min;
            }
            if (x1.CompareTo(max) == 1)
            {
                return max;
            }
            return x1;
        }

        #endregion Normalized
    }
}
