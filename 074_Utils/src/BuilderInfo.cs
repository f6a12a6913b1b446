/*
 * Wraps an int into the inclusive range min..max, e.g. value 12 with range 0..9 gives 2, and -1
 * gives 9.
 */
namespace PRIRORA.UtilsLib
{
    public static class BuilderInfo
    {
        public static int ClearLine(int value, int min, int max)
        {
            int index = max - min + 1;
            if (value < min)
                value += index * ((min - value) / index + 1);
            return min + (value - min) % index;
        }
    }
}
