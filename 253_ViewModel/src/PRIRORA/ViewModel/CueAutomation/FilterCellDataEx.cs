namespace PRIRORA.ViewModel.CueAutomation
{
    using System;
    using System.Diagnostics;
    using System.Globalization;

    using NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>Filter state cell data extensions</summary>
    public static class FilterCellDataEx
    {
        /// <summary>The state change tolerance.</summary>
        private const double StateChangeTolerance = 0.000099999997473787516d;

        /// <summary>
        /// The number of rounding digits for when comparing the fade times.
        /// </summary>
        public const int NumRoundingDigits = 1;

        /// <summary>
        /// Gets the min time that a state time property can be.
        /// </summary>
        public const double MinValue = 0d;

        /// <summary>
        /// Gets the max time that a state time property can be.
        /// </summary>        
        public const double MaxValue = 60d;

        /// <summary>
        /// Trace source for failed string conversions.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("FilterCellDataEx");

        /// <summary>Converts the c# string double to real double</summary>
        /// <param name="doubleStr">The double STR.</param>
        /// <returns>System.Nullable{System.Double}.</returns>
        public static double ConvertStringToDouble(string doubleStr)
        {
            try
            {
                return Convert.ToDouble(doubleStr);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, string.Format("Failed to convert string to double value {0}", ex));
            }

            return 0.0d;
        }

        /// <summary>Values the match within a tolerance.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        public static bool ValuesMatchWithinTolerance(this double value1, double value2)
        {
            // The tolerance is strict, so values exactly the tolerance apart do not match.
            return Math.Abs(value1 - value2) < StateChangeTolerance;
        }

        /// <summary>Gets a value indicating whether [new time is valid].</summary>
        /// <param name="newTimeValue">The new time value.</param>
        /// <param name="curTimeValue">The cur time value.</param>
        public static bool NewTimeValueIsValid(double newTimeValue, double? curTimeValue)
        {
            // A missing current value always counts as different. Otherwise the new value must
            // differ by at least the tolerance.
            bool different = curTimeValue == null || !ValuesMatchWithinTolerance(curTimeValue.Value, newTimeValue);

            // A value equal to the current one is rejected even when it is in range, so an
            // unchanged entry is not reported as a change.
            return newTimeValue >= MinValue && newTimeValue <= MaxValue && different;
        }

        /// <summary>Gets the formatted string.</summary>
        /// <param name="value">The value.</param>
        public static string GetFormattedString(this double value)
        {
            // Shows up to two decimals in invariant culture: 2.50 gives "2.5" and 3.0 gives "3".
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>Valids the time value.</summary>
        /// <param name="newValue">The new value.</param>
        /// <returns><c>true</c> if the value is within the allowed range, <c>false</c> otherwise.</returns>
        public static bool ValidTimeValue(this double newValue)
        {
            // Both ends are inclusive: 0 and 60 are allowed.
            return newValue <= MaxValue && newValue >= MinValue;
        }

        /// <summary>Sets the time value from string.</summary>
        /// <param name="stringTimeValue">The string time value.</param>
        /// <param name="doubleValueToSet">The double value to set.</param>
        public static bool SetTimeValueFromString(string stringTimeValue, ref double? doubleValueToSet)
        {
            // Unparseable text gives 0, so it is accepted unless the current value is already 0.
            double convertedTimeValue = ConvertStringToDouble(stringTimeValue);
            // The range and difference checks use the unrounded value. With a current value of
            // 2.0, an input of 2.04 passes, but it is then stored as 2.0.
            bool isValidTimeValue = NewTimeValueIsValid(convertedTimeValue, doubleValueToSet);
            if (isValidTimeValue)
            {
                // The value is rounded to one digit only after validation, using banker's
                // rounding: 2.25 becomes 2.2.
                doubleValueToSet = Math.Round(convertedTimeValue, NumRoundingDigits);
            }

            // When this returns false, the ref value is left unchanged.
            return isValidTimeValue;
        }
    }
}
