/*
 * Clamps any IComparable value into the inclusive range from min to max.
 */
namespace PRIRORA.UtilsLib {

    using System;

    public static class ComparableExtensions {
        public static T Clamp<T>(this T value, T min, T max)
            where T : IComparable {
            T returnValue;
            // min is tested before max, so when min exceeds max the result depends on the side:
            // Clamp(5, 10, 0) returns 10, because 5 is below min and the max test is never
            // reached.
            if (value.CompareTo(min) < 0)
                returnValue = min;
            else if (value.CompareTo(max) > 0)
                returnValue = max;
            else
                returnValue = value;
            return returnValue;
        }
    }
}
