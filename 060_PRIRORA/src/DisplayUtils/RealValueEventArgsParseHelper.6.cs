/*
 * Parses typed text back into a RealValueEventArgs for a given display type and units, accepting
 * forms such as "L40/60R", "75:25", "Off" and "1.5k". TryParseRealValueEventArgs runs in stages.
 * Type-specific parsers come first, then infinity words for unbounded travel, then a generic
 * number parse. Last comes conversion back to function units and clamping to the travel range.
 * Each later stage runs only while no value has been found, and a type-specific parser that fails
 * ends the parse at once.
 */
namespace PRIRORA.DisplayUtils
{
    using System;
    using System.Text.RegularExpressions;

    using PRIRORA.Assigner;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Constants;
    using PRIRORA.Severity;

    internal static class RealValueEventArgsParseHelper
    {
        /// <summary>
        /// The tracer
        /// </summary>
        private static SeverityTraceSource tracer = new SeverityTraceSource("RealValueEventArgsParseHelper");

        /// <summary>
        /// Converts a string to an real value event.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="initialArgs">The initialArgs.</param>
        /// <param name="refinedArgs">The refinedArgs.</param>
        /// <returns><c>true</c> if successful.</returns>
        internal static bool TryParseRealValueEventArgs(this string s, RealPrepareEventArgs initialArgs, out RealValueEventArgs refinedArgs)
        {
            refinedArgs = null;
            bool result = false;
            double? value = null;
            // ParseFrequency raises this to 1000 when the text contains a k, so "1.5kHz" parses to
            // 1500.
            double bmultiplier = 1.0;

            // This matches the distinct values to start the parse process
            switch (initialArgs.DisplayAs)
            {
                case DisplayAs.Balance:
                    // A failing parser returns here with refinedArgs left null.
                    if (!ParsePercentageRange(s, -1.0, 1.0, out value)) return false;

                    break;
                case DisplayAs.Pan:
                    if (!ParsePercentageRange(s, 0.0, 1.0, out value)) return false;

                    break;
                case DisplayAs.Ratio:
                    if (!ParseRatio(s, out value)) return false;

                    break;
                case DisplayAs.Frequency:
                    if (!ParseFrequency(s, initialArgs, out value, ref bmultiplier)) return false;

                    break;
                case DisplayAs.DecibelsGeneric:
                    if (string.Equals(s, "Off", StringComparison.OrdinalIgnoreCase))
                    {
                        // Typed Off for a generic dB value becomes -10000, well below the -85 at
                        // which the display shows Off.
                        value = -10000;
                    }

                    break;
            }

            if (value == null)
            {
                // NormalisedFraction also treats travel limits beyond ±1e11 as unbounded, and a
                // matched infinity word then becomes ±1e12 instead of a true infinity.
                var extendedMode = initialArgs.DisplayAs == DisplayAs.NormalisedFraction;
                if (double.IsPositiveInfinity(initialArgs.TravelMax) || (extendedMode && (initialArgs.TravelMax > 1e+11)))
                {
                    value = ParseInfinity(double.PositiveInfinity, s);
                    if (extendedMode && value.HasValue)
                    {
                        value = 1e+12;
                    }
                }

                // This test runs only when the positive check did not match, so a positive match
                // is kept.
                if (value == null && (double.IsNegativeInfinity(initialArgs.TravelMin) || (extendedMode && (initialArgs.TravelMin < -1e+11))))
                {
                    value = ParseInfinity(double.NegativeInfinity, s);
                    if (extendedMode && value.HasValue)
                    {
                        value = -1e+12;
                    }
                }
            }

            if (value == null)
            {
                string numericRegionValue;

                // Swaps the current culture's decimal separator for '.', keeps only digits, dots
                // and minus signs, then parses invariantly: "-12,5 dB" in a comma culture becomes
                // "-12.5". Text left with no valid number throws FormatException and fails.
                numericRegionValue = Regex.Replace(s.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, "."), @"[^.0-9-]", string.Empty);
                try
                {
                    value = double.Parse(numericRegionValue, System.Globalization.CultureInfo.InvariantCulture) * bmultiplier;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            double outValue;
            // If converting the display value back to function units fails, the result is false
            // and refinedArgs stays null.
            if (value != null && DisplayAsUnitsConverterExtensions.GetFunctionValue(initialArgs.DisplayAs, value.Value, initialArgs.DisplayUnits, out outValue))
            {
                // Values outside the travel range are clamped and still returned in refinedArgs,
                // but the method reports false; only an in-range value reports true.
                if (outValue < initialArgs.TravelMin)
                {
                    outValue = initialArgs.TravelMin;
                }
                else if (outValue > initialArgs.TravelMax)
                {
                    outValue = initialArgs.TravelMax;
                }
                else
                {
                    result = true;
                }

                refinedArgs = new RealValueEventArgs(outValue);
            }

            return result;
        }

        /// <summary>
        /// Parses an infinity symbol.
        /// </summary>
        /// <param name="infinityTargetValue">The infinity target value.</param>
        /// <param name="s">The s.</param>
        /// <returns>System.Nullable&lt;System.Double&gt;.</returns>
        private static double? ParseInfinity(double infinityTargetValue, string s)
        {
            string infinitySymbol;

            // The current culture's text for the target infinity, matched case-insensitively as a
            // prefix of the input.
            infinitySymbol = infinityTargetValue.ToString();

            if (s.StartsWith(infinitySymbol, StringComparison.InvariantCultureIgnoreCase))
            {
                return infinityTargetValue;
            }

            return null;
        }

        /// <summary>
        /// Parses a percentage into the target range.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="targetMin">The target minimum.</param>
        /// <param name="targetMax">The target maximum.</param>
        /// <param name="result">The result.</param>
        /// <returns><c>true</c> if successful.</returns>
        private static bool ParsePercentageRange(string s, double targetMin, double targetMax, out double? result)
        {
            result = null;
            // Only the text before any '/' counts, with everything but digits and dots removed.
            // The share is measured down from the maximum: 40 in -1..1 gives 1 + (-2)·0.4 = 0.2.
            var modeSeparatorPos = s.IndexOf('/');
            string numericRegionValue;
            numericRegionValue = Regex.Replace(modeSeparatorPos == -1 ? s : s.Substring(0, modeSeparatorPos), @"[^.0-9]", string.Empty);
            try
            {
                var percentValue = double.Parse(numericRegionValue);
                result = targetMax + ((targetMin - targetMax) * (percentValue / 100));
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses a ratio.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="result">The result.</param>
        /// <returns><c>true</c> if successful.</returns>
        private static bool ParseRatio(string s, out double? result)
        {
            result = null;
            int modeSeparatorPos;
            modeSeparatorPos = s.IndexOf(':');
            // Text without ':' is not a ratio, so returning true with a null result hands it to
            // the generic numeric parse.
            if (modeSeparatorPos == -1)
            {
                return true;
            }

            var firstNumberText = s.Substring(0, modeSeparatorPos);
            var secondNumberText = s.Remove(0, modeSeparatorPos + 1);
            try
            {
                var firstNumber = double.Parse(firstNumberText);
                var secondNumber = double.Parse(secondNumberText);
                // Right-hand share of the total, in percent: "75:25" gives 100·25/100 = 25, while
                // "0:0" gives NaN and fails.
                result = 100 * secondNumber / (firstNumber + secondNumber);
                if (double.IsNaN(result.Value))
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

        /// <summary>
        /// Parses a frequency.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="initialArgs">The initialArgs.</param>
        /// <param name="result">The result.</param>
        /// <param name="bmultiplier">The bmultiplier.</param>
        /// <returns><c>true</c> if successful.</returns>
        private static bool ParseFrequency(string s, RealPrepareEventArgs initialArgs, out double? result, ref double bmultiplier)
        {
            // Off maps to the lower travel end if it lies below the scaled range, otherwise to the
            // upper end if it lies above. If neither does, the parse fails.
            if (string.Equals(s, "Off", StringComparison.OrdinalIgnoreCase))
            {
                if (initialArgs.TravelMin < initialArgs.ScaledMin)
                {
                    result = initialArgs.TravelMin;
                }
                else if (initialArgs.TravelMax > initialArgs.ScaledMax)
                {
                    result = initialArgs.TravelMax;
                }
                else
                {
                    result = null;
                    return false;
                }
            }
            else
            {
                // A k anywhere in the text sets the multiplier; the number itself is left to the
                // generic parse.
                if (s.ToLower().Contains("k"))
                {
                    bmultiplier = 1000;
                }

                result = null;
            }

            return true;
        }
    }
}
