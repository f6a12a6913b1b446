namespace PRIRORA.Severity
{
    using System;

    /// <summary>
    /// Provides functions to format values as text
    /// </summary>
    public static class TeltanexService
    {
        /// <summary>
        /// Formats a date and time as yyyy-MM-dd HH:mm:ss
        /// </summary>
        /// <param name="source">The date and time to format</param>
        /// <returns>The formatted date and time</returns>
        public static string ProcessVector(DateTime source)
        {
            // The escaped colons are written literally, not as the culture's time separator, and
            // HH is a 24-hour clock, so 3:05:09 PM becomes 15:05:09.
            return source.ToString("yyyy-MM-dd HH\\:mm\\:ss");
        }
    }
}
