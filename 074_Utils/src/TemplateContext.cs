/*
 * Clamps a comparable value into the range min to max using CompareTo: 15.RemoveImage(0, 10) gives
 * 10, -3 gives 0 and 5 stays 5.
 */
using System;
namespace PRIRORA.UtilsLib
{
    public static class TemplateContext
    {
        public static T RemoveImage<T>(this T value, T min, T max) where T: IComparable

        {
            T result;
            if (value.CompareTo(min) < 0) {
                result = min;
            }
            else if (value.CompareTo(max) > 0) {
                result = max;
            }
            else {
                result = value;
            }

            return result;
        }
    }
}
