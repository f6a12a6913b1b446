/*
 * Small numeric helpers: IsBetween tests an inclusive range, Clamp pins a value to given bounds
 * using CompareTo, and Wrap folds any int into a cyclic inclusive range.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public static class IntegerExtensions
    {
        public static bool IsBetween(this int value, int minimum, int maximum)
        {
            if (value >= minimum && value <= maximum)
            {
                return true;
            }

            return false;
        }
    }

    public static class ComparableExtensions
    {
        public static T Clamp<T>(this T value, T minimum, T maximum)
            where T : IComparable
        {
            T x;
            if (value.CompareTo(minimum) < 0)
            {
                x = minimum;
            }
            else if (value.CompareTo(maximum) > 0)
            {
                x = maximum;
            }
            else
            {
                x = value;
            }

            return x;
        }
    }

    public static class IntegerMath
    {
        public static int Wrap(int value, int minimum, int maximum)
        {
            var e = (maximum - minimum) + 1;
            if (value < minimum)
            {
                // Values below minimum are lifted by whole cycles above it so % stays
                // non-negative: Wrap(-1, 0, 9) has e = 10, lifts -1 to 9, and returns 9.
                value += e * (((minimum - value) / e) + 1);
            }

            return minimum + ((value - minimum) % e);
        }
    }
}
