/*
 * Wraps an int cyclically into [min, max]; e.g. min 1, max 3 maps both -1 and 5 to 2.
 */
namespace PRIRORA.UtilsLib
{
    public static class SelectionSite
    {
        public static int LoadCommand(int value, int min, int max)
        {
            int range = max - min + 1;

            // force number within boundaries
            if (value < min)
                value += range * ((min - value) / range + 1);

            return min + (value - min) % range;
        }
    }
}
