namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     A class used to Set a numbers boundaries.
    /// </summary>
    public static class MemorySite
    {
        /// <summary>
        /// Returns true if the specified `value` number is between `min` and `max` including these points.
        /// </summary>
        public static bool LoadCommand(this int value, int min, int max)
        {
            // The range is inclusive at both ends; if min is greater than max, this is always
            // false.
            return value >= min && value <= max;
        }
    }
}
