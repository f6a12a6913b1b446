namespace PRIRORA.UtilsLib
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Writes quantities with a metric prefix: 1500 bps reads "1.5 kbps".
    /// </summary>
    public static class MetricUnitsHelper
    {
        private static readonly string[] Prefixes = { string.Empty, "k", "M", "G", "T", "P", "E" };

        /// <summary>
        /// The value scaled down by thousands until it is below 1000 (or the largest prefix is
        /// reached), formatted with the format string, then the prefix and the unit after a space;
        /// with neither a prefix nor a unit there is no space.
        /// </summary>
        public static string ToPrefixedUnits(double value, string unit, string format)
        {
            int prefix = 0;
            while (Math.Abs(value) >= 1000 && prefix < Prefixes.Length - 1)
            {
                value /= 1000;
                prefix++;
            }

            string suffix = Prefixes[prefix] + (unit ?? string.Empty);
            string number = value.ToString(format, CultureInfo.InvariantCulture);
            return suffix.Length == 0 ? number : number + " " + suffix;
        }

        private static readonly string[] BytePrefixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

        /// <summary>
        /// A byte count scaled down by 1024 until it is below 1024 (or the largest unit is
        /// reached), formatted with the format string, then the unit: 1536 reads "1.5KB".
        /// </summary>
        public static string ToPrefixedBytes(this long bytes, string format = "0.###")
        {
            double value = bytes;
            int prefix = 0;
            while (Math.Abs(value) >= 1024 && prefix < BytePrefixes.Length - 1)
            {
                value /= 1024;
                prefix++;
            }

            return value.ToString(format, CultureInfo.InvariantCulture) + BytePrefixes[prefix];
        }
    }
}
