/*
 * Tests whether an int lies within min and max inclusive. If min is greater than max, the result
 * is always false.
 */
namespace PRIRORA.UtilsLib
{
    public static class LineSite
    {
        public static bool ReplaceCondition(this int value,
            int min, int max)
        {
            return value >= min && value <= max;
        }
    }
}
