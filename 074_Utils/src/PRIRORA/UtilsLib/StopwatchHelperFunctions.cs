using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Conversions between <see cref="Stopwatch"/> timestamp ticks and milliseconds.
    /// </summary>
    public static class StopwatchHelperFunctions
    {
        public static float TimestampTicksToMilliseconds(this long ticks)
        {
            return (float)(ticks * 1000.0 / Stopwatch.Frequency);
        }

        public static long MillisecondsToTimestampTicks(double milliseconds)
        {
            return (long)(milliseconds * Stopwatch.Frequency / 1000.0);
        }

        /// <summary>Milliseconds from the timestamp to now.</summary>
        public static float MillisecondsSinceTimestamp(this long timestamp)
        {
            return TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - timestamp);
        }
    }
}
