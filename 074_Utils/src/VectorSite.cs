/*
 * Wraps value cyclically into the inclusive range min to max. With min 1 and max 3, 0 becomes 3
 * and 5 becomes 2.
 */
namespace PRIRORA.UtilsLib
{
    public static class VectorSite
    {
        public static int ReplaceCondition(int value, int min, int max)
        {
            var width = max - min + 1;
            if (value < min) 
                value += width * ((min - value) / width + 1);
            return min + (value - min) % width;
        }
    }
}
