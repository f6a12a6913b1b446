using System;

namespace PRIRORA.UtilsLib
{
    public static class PackageTable
    {
        /// <summary>
        ///     Clamps the number between two values.
        /// </summary>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        public static T LoadCommand<T>(this T value, T min, T max) where T : IComparable
        {
            T result;
            // Bounds are not checked against each other; when min is greater than max, any value
            // below min returns min.
            if (value.CompareTo(min) < 0)
                result = min;

            else if (value.CompareTo(max) > 0)
                result = max;

            else
                result = value;

            return result;
        }
    }
}
