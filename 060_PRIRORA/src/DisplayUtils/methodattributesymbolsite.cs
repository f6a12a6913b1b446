namespace PRIRORA.DisplayUtils
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using DisplayUtils_DisplayStrings = PRIRORA.DisplayUtils.DisplayStrings;

    /// <summary> Parses display strings into real values. </summary>
    internal static class MethodAttributeSymbolSite
    {
        /// <summary> Trace source for the real value parsing. </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RealValueEventArgsParseHelper");

        /// <summary> Parses a display string into a real value. </summary>
        /// <param name="text">        The text to parse. </param>
        /// <param name="prepareArgs"> The RealPrepareEventArgs describing the value. </param>
        /// <param name="valueArgs">   [out] The parsed value. </param>
        /// <returns> True if the value was parsed and lies within the travel limits, false otherwise. </returns>
        internal static bool SaveStream(this string text, RealPrepareEventArgs prepareArgs, out RealValueEventArgs valueArgs)
        {
            // Cleared first so every early false return leaves valueArgs null.
            valueArgs = null;
            var isWithinLimits = false;

            // Display value and the factor applied to a parsed number.
            double? value = null;
            // Stays 1 unless a time case changes it, so non-time numbers are used as typed.
            double factor = 1;

            switch (prepareArgs.DisplayAs)
            {
                case DisplayAs.FrequencyHertz:

                    // Ratio values may be specified by a text string.
                    if (!ParseRatio(ref text, prepareArgs, out value))
                    {
                        return false;
                    }

                    break;

                case DisplayAs.SpectrumMeasurementDecibel: goto case DisplayAs.DecibelMilliWatt;

                case DisplayAs.DecibelMilliWatt:
                    if (!ParsePercentage(text, -1, 1, out value))
                    {
                        return false;
                    }

                    break;

                case DisplayAs.DecibelVolt: goto case DisplayAs.DecibelSpectrumMeasurement;

                case DisplayAs.DecibelSpectrumMeasurement:
                    if (!ParsePercentage(text, 0, 1, out value))
                    {
                        return false;
                    }

                    break;

                case DisplayAs.FrequencyMetricOffsetSpectrumMeasurement:
                    if (!ParseRatioPercentage(text, out value))
                    {
                        return false;
                    }

                    break;

                case DisplayAs.TimeMilliseconds: goto case DisplayAs.TimeSeconds;

                case DisplayAs.TimeSeconds:
                    if (!ParseTime(text, prepareArgs, out value, ref factor))
                    {
                        return false;
                    }

                    if (prepareArgs.DisplayAs == DisplayAs.TimeMilliseconds)
                    {
                        // For millisecond displays the factor from ParseTime is divided by 1000,
                        // so "2k" becomes 2 * 1000 / 1000 = 2 and plain "2" becomes 0.002.
                        factor /= 1000;
                    }

                    break;

                case DisplayAs.RatioValueInverted:
                    if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
                    {
                        // "Off" maps to a fixed display value that then goes through the same unit
                        // conversion and clamping as typed numbers.
                        value = -10000;
                    }

                    break;

                case DisplayAs.RatioPercentage:
                    if (string.Equals(text, "Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        // int.MaxValue stands for infinity here, and clamping pulls it back to
                        // TravelMax.
                        value = int.MaxValue;
                    }

                    break;

                case DisplayAs.Fractionality:
                    if (string.Equals(text, "None", StringComparison.OrdinalIgnoreCase))
                    {
                        value = 1;
                    }

                    break;
            }

            // Check for infinite values.
            if (!value.HasValue)
            {
                var isFraction = prepareArgs.DisplayAs == DisplayAs.Fraction;

                // Infinity text is accepted only if the travel range is itself unbounded, or, for
                // fractions, reaches beyond 1e11.
                if (double.IsPositiveInfinity(prepareArgs.TravelMax) || (isFraction && (prepareArgs.TravelMax > 1e11)))
                {
                    value = ParseInfinity(double.PositiveInfinity, text);

                    if (isFraction && value.HasValue)
                    {
                        value = 1E+12;
                    }
                }

                // Runs after the positive check, and only if the positive check found no match.
                if (!value.HasValue && (double.IsNegativeInfinity(prepareArgs.TravelMin) || (isFraction && (prepareArgs.TravelMin < -1e11))))
                {
                    value = ParseInfinity(double.NegativeInfinity, text);

                    if (isFraction && value.HasValue)
                    {
                        value = -1E+12;
                    }
                }
            }

            // Handle other values.
            if (!value.HasValue)
            {
                // Every character other than digits, '.' and '-' is dropped before parsing, so
                // unit text such as "1.5 s" parses as 1.5; the factor then rescales it.
                if (double.TryParse(Regex.Replace(text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."), "[^.0-9-]", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
                {
                    value = parsed * factor;
                }
                else
                {
                    traceSource.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "RealParseString could not parse a valid real value from string '{0}'", text);
                    return false;
                }
            }

            traceSource.TraceEvent(
                TraceEventType.Verbose, 0, "RealParseString has valid display value of {0}", value.Value);

            // Convert to function value.
            if (DisplayUtils_DisplayStrings.DisplayAsUnitsConverterExtensions.GetFunctionValue(prepareArgs.DisplayAs, value.Value, prepareArgs.DisplayUnits, out var result))
            {
                // Check for limits.
                if (result < prepareArgs.TravelMin)
                {
                    // Clamped to the lower limit; isWithinLimits stays false even though valueArgs
                    // is set.
                    result = prepareArgs.TravelMin;
                }
                else if (result > prepareArgs.TravelMax)
                {
                    result = prepareArgs.TravelMax;
                }
                else
                {
                    isWithinLimits = true;
                }

                valueArgs = new RealValueEventArgs(result);
            }

            // The return value and valueArgs answer different questions: a value outside the
            // travel range is still handed back, clamped to the nearest limit, yet the method
            // returns false; valueArgs stays null only when parsing or unit conversion fails.
            return isWithinLimits;
        }

        /// <summary> Returns the infinity if the text starts with its display string. </summary>
        /// <param name="infinity"> The infinity to look for. </param>
        /// <param name="text">     The text to check. </param>
        /// <returns> The infinity, or null if the text does not start with it. </returns>
        private static double? ParseInfinity(double infinity, string text)
        {
            // The symbol comes from the current culture, so the text to match changes with the
            // user's locale.
            var symbol = infinity.ToString(CultureInfo.CurrentCulture);

            if (text.StartsWith(symbol, StringComparison.InvariantCultureIgnoreCase))
            {
                return infinity;
            }

            return default(double?);
        }

        /// <summary> Maps a limit string to a travel limit beyond the scaled range. </summary>
        /// <param name="prepareArgs"> The value description. </param>
        /// <param name="text">        The text to check. </param>
        /// <param name="limitString"> The string naming the limit. </param>
        /// <param name="useMin">      true to allow the minimum travel value. </param>
        /// <param name="useMax">      true to allow the maximum travel value. </param>
        /// <param name="value">       [out] The limit value, or null if the text does not name the limit. </param>
        /// <returns> False if the text names the limit but no usable limit exists, true otherwise. </returns>
        private static bool TryMatchLimitString(RealPrepareEventArgs prepareArgs, string text, string limitString, bool useMin, bool useMax, out double? value)
        {
            value = default(double?);
            if (string.Equals(text, limitString, StringComparison.OrdinalIgnoreCase))
            {
                // When both limits are allowed, the minimum is preferred; a limit is used only if
                // it lies beyond the scaled range.
                if (useMin && prepareArgs.TravelMin < prepareArgs.ScaledMin)
                {
                    value = prepareArgs.TravelMin;
                }
                else if (useMax && prepareArgs.TravelMax > prepareArgs.ScaledMax)
                {
                    value = prepareArgs.TravelMax;
                }
                else
                {
                    // The text names the limit but there is no travel space beyond the scaled
                    // range to map it to.
                    return false;
                }
            }

            // True with a null value means the text is not the limit string and should be parsed
            // as a number.
            return true;
        }

        /// <summary> Parses a percentage and maps it between two values. </summary>
        /// <param name="text">               The text to parse. </param>
        /// <param name="hundredPercentValue"> The value at one hundred percent. </param>
        /// <param name="zeroPercentValue">    The value at zero percent. </param>
        /// <param name="value">              [out] The mapped value. </param>
        /// <returns> True if it succeeds, false if it fails. </returns>
        private static bool ParsePercentage(string text, double hundredPercentValue, double zeroPercentValue, out double? value)
        {
            value = default(double?);
            var slash = text.IndexOf('/');
            // Only the part before a '/' is read, so "25/100" is taken as 25 percent.
            var valueText = slash == -1 ? text : text.Substring(0, slash);
            // The minus sign is stripped here as well, so the percentage is always read as
            // non-negative.
            var correctString = Regex.Replace(valueText, "[^.0-9]", string.Empty);

            try
            {
                var percentage = double.Parse(correctString, CultureInfo.CurrentCulture);
                // Linear mapping from 0..100 percent onto zeroPercentValue..hundredPercentValue;
                // with -1 and 1, 50 percent gives 1 + (-2 * 0.5) = 0.
                value = zeroPercentValue + ((hundredPercentValue - zeroPercentValue) * (percentage / 100.0));
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        /// <summary> Parses a ratio of the form a:b into the percentage of b. </summary>
        /// <param name="text">  The text to parse. </param>
        /// <param name="value"> [out] The percentage, or null if the text holds no ratio. </param>
        /// <returns> True if it succeeds, false if it fails. </returns>
        private static bool ParseRatioPercentage(string text, out double? value)
        {
            value = default(double?);
            var separator = text.IndexOf(':');
            if (separator == -1)
            {
                // No colon is not an error: value stays null and the caller falls through to the
                // general number parse.
                return true;
            }

            var first = text.Substring(0, separator);
            var second = text.Remove(0, separator + 1);
            try
            {
                var firstValue = double.Parse(first, CultureInfo.CurrentCulture);
                var secondValue = double.Parse(second, CultureInfo.CurrentCulture);
                // Gives the second part as a share of the whole: "1:3" gives 100 * 3 / 4 = 75.
                value = 100.0 * secondValue / (firstValue + secondValue);
                if (double.IsNaN(value.Value))
                {
                    return false;
                }
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        /// <summary> Parses a ratio string, keeping the part before the colon. </summary>
        /// <param name="text">        [in,out] The text to parse. </param>
        /// <param name="prepareArgs"> The value description. </param>
        /// <param name="value">       [out] The limit value for an infinite ratio. </param>
        /// <returns> True if it succeeds, false if it fails. </returns>
        private static bool ParseRatio(ref string text, RealPrepareEventArgs prepareArgs, out double? value)
        {
            var index = text.IndexOf(':');
            if (index >= 0)
            {
                // Only the part before the colon is kept, so "2:1" is parsed later as 2; the
                // change is passed back through ref.
                text = text.Substring(0, index);
            }

            return TryMatchLimitString(prepareArgs, text, DisplayUtils_DisplayStrings.DisplayStringConstants.InfiniteRatioString, false, true, out value);
        }

        /// <summary> Parses a time string. </summary>
        /// <param name="text">        The text to parse. </param>
        /// <param name="prepareArgs"> The value description. </param>
        /// <param name="value">       [out] The limit value for an off string. </param>
        /// <param name="factor">      [in,out] The time factor. </param>
        /// <returns> True if it succeeds, false if it fails. </returns>
        private static bool ParseTime(string text, RealPrepareEventArgs prepareArgs, out double? value, ref double factor)
        {
            if (!TryMatchLimitString(prepareArgs, text, DisplayUtils_DisplayStrings.DisplayStringConstants.FreqOffString, true, true, out value))
            {
                return false;
            }

            // Only consulted when the text did not name the off limit; any 'k' anywhere in the
            // text multiplies the parsed number by 1000.
            if ((!value.HasValue) && text.ToLower(CultureInfo.CurrentCulture).Contains("k"))
            {
                factor = 1000;
            }

            return true;
        }
    }
}
