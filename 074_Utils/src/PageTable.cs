using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.UtilsLib
{
    public static class PageTable
    {
        /// <summary>
        /// Wraps a value around into the inclusive range between a low and a high value.
        /// 
        /// For example, value = 12, low = 5, high = 10 gives 6,
        /// and value = 4, low = 5, high = 10 gives 10.
        /// </summary>
        /// <param name="value">The value to wrap.</param>
        /// <param name="low">The low end of the range.</param>
        /// <param name="high">The high end of the range.</param>
        /// <returns>The input value wrapped into the range of low and high.</returns>
        public static int RebuildDeployment(int value, int low, int high)
        {
            // high must be at least low. The range counts both ends, so 5 to 10 gives 6.
            int range = high - low + 1;
            if (value < low)
            {
                // Lifts a value below low by whole ranges until it is at least low. For 4 with 5
                // to 10, (1 / 6 + 1) * 6 adds 6, giving 10.
                value += range * ((low - value) / range + 1);
            }

            // For 12 with 5 to 10: 5 + 7 % 6 = 6.
            return low + (value - low) % range;
        }
    }
}
