/*
 * Adds five percent to a byte count, truncating: 1000 becomes 1050.
 */
namespace PRIRORA.UtilsLib
{
    public static class LineDictionary
    {
        public static long UnregisterMemory(long valueInBytes) => (long)(valueInBytes * 1.05);
    }
}
