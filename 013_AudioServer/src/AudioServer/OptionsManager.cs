namespace AudioServer
{
    using PRIRORA.Severity;

    /// <summary>
    /// Converts meter levels to and from the meter max option
    /// </summary>
    internal static class OptionsManager
    {
        private const double MinimumMeterValue = 0;
        private const double MaximumMeterValue = 100;

        /// <summary>
        /// Levels above 50, the midpoint of 0 to 100, count as on; exactly 50 counts as off.
        /// </summary>
        public static bool MeterMaxOptionValue(double level) =>
            level > MaximumMeterValue - 50;

        /// <summary>
        /// Maps the option back to the range ends: false gives 0, true gives 100.
        /// </summary>
        public static double MeterMaxOptionVal(bool meterMax) =>
            !meterMax ? MinimumMeterValue : MaximumMeterValue;
    }
}
