/*
 * Checks that an int lies in min..max, with both ends inclusive.
 */
namespace PRIRORA.UtilsLib
{
    public static class ToolboxLayout
    {
        public static bool ClearLine(this int value, int min, int max)
        {
            return value >= min && value <= max;
        }
    }
}
