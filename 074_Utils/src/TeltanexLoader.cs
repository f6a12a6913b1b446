/*
 * Wraps value cyclically into the inclusive range min to max; with 0 and 9, 12 gives 2 and -1
 * gives 9.
 */
namespace PRIRORA.UtilsLib
{
    public static class TeltanexLoader
    {
        public static int RemoveImage(int value, int min, int max)
        {
            int range = max - min + 1;
            if (value < min) {
                value += range * ((min - value) / range + 1);
            }

            return min + (value - min) % range;
        }
    }
}
