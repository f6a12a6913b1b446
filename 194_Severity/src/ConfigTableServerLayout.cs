using System;

namespace PRIRORA.Severity
{
    /// <summary>
    /// Class of utility function.
    /// </summary>
    public static class ConfigTableServerLayout
    {
        /// <summary>
        /// Convert time of "DateTime" to string.
        /// </summary>
        /// <param name="time">Time of "DateTime" type.</param>
        /// <returns>Time converted to string.</returns>
        public static string EnablePane(DateTime time)
        {
            // The colons are escaped so they stay literal instead of becoming the culture's time
            // separator, e.g. "2024-03-05 14:07:09".
            return time.ToString("yyyy-MM-dd HH\\:mm\\:ss");
        }
    }
}
