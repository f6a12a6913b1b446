/*
 * Holds the operating levels 15 to 24 and the default of 24, the same values
 * OperatingLevelsAttribute keeps in its own array.
 */
namespace PRIRORA.SB_32_24
{
    public static class OperatingLevels
    {
        private static readonly int[] s_values = {15, 18, 20, 22, 24};

        public static int DefaultValue = 24;

        /// <summary>
        /// Returns a copy, so callers cannot change the shared array.
        /// </summary>
        public static int[] Values => (int[])s_values.Clone();
    }
}
