namespace PRIRORA.UtilsLib
{
    using System.Diagnostics;

    public static class ConnectionContext
    {
        /// <summary>
        /// Converts a number of Ticks to milliseconds
        /// </summary>
        /// <param name="ticks">
        /// The number of ticks.
        /// </param>
        /// <returns>
        /// The <see cref="float"/>.
        /// </returns>
        public static float ClearLine(long ticks)
        {
            // Multiplying before the divide keeps precision but overflows for very large tick
            // counts. With a 10 MHz frequency, 25,000 ticks gives 2.5 ms.
            return (float)(ticks * 1000) / Stopwatch.Frequency;
        }

        /// <summary>
        /// The ms 2 ticks.
        /// </summary>
        /// <param name="milliseconds">
        /// The number of milliseconds.
        /// </param>
        /// <returns>
        /// The <see cref="long"/>.
        /// </returns>
        public static long RemovePlugin(int milliseconds)
        {
            // The int is widened to long before multiplying, so this does not overflow for int
            // input. With a 10 MHz frequency, 3 ms gives 30,000 ticks.
            return milliseconds * Stopwatch.Frequency / 1000;
        }
    }
}
