/*
 * Turns user-entered display text back into a clamped real value. ReplaceDomain first tries a
 * parser chosen by the DisplayAs format. It then falls back to matching the culture's infinity
 * label, and finally to a generic numeric parse scaled by any multiplier the decibel parser set.
 * The display value is converted by GetFunctionValue and clamped to the travel range. The format
 * parsers signal a hard failure by returning false, and some return true with a null value to mean
 * the generic parse should decide.
 */
namespace PRIRORA.DisplayUtils
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using PRIRORA.DisplayUtils.DisplayStrings;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal static class ActivatorLayoutDirectoryManager
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RealValueEventArgsParseHelper");

        /// <summary>
        /// Returns true only when the converted value lies within TravelMin..TravelMax inclusive.
        /// An out-of-range value is clamped and still returned in valueArgs with a false result,
        /// while any parse or conversion failure leaves valueArgs null.
        /// </summary>
        internal static bool ReplaceDomain(this string text, RealPrepareEventArgs prepareArgs, out RealValueEventArgs valueArgs)
        {
            valueArgs = null;
            bool inRange = false;
            double? displayValue = null;
            // Only the decibel parser changes this, to 1000 for a "k" in the text, and it is
            // applied only in the generic numeric parse.
            double multiplier = 1.0;
            switch (prepareArgs.DisplayAs)
            {
                // Here 0% maps to 1 and 100% to -1, so "50%" gives 0.
                case DisplayAs.Hz:
                    if (!text.ExtractNumericPercentage(-1, 1, out displayValue))
                    {
                        return false;
                    }

                    break;
                // Here 0% maps to 1 and 100% to 0, so "25%" gives 0.75; the Y case below uses the
                // same mapping.
                case DisplayAs.Percent:
                    if (!text.ExtractNumericPercentage(0, 1, out displayValue))
                    {
                        return false;
                    }

                    break;
                case DisplayAs.Y:
                    if (!text.ExtractNumericPercentage(0, 1, out displayValue))
                    {
                        return false;
                    }

                    break;
                // Text without a colon leaves displayValue null and falls through to the later
                // parses.
                case DisplayAs.Ratio:
                    if (!text.ExtractAspectRatio(out displayValue))
                    {
                        return false;
                    }

                    break;
                case DisplayAs.Decibel:
                    if (!text.ExtractMultiLabelDecibelString(prepareArgs, out displayValue, ref multiplier))
                    {
                        return false;
                    }

                    break;
                // In this case and the two below, only the exact label (ignoring case) is special;
                // any other text is left for the infinity and numeric parses below.
                case DisplayAs.Seconds:
                    if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
                    {
                        displayValue = -10000;
                    }

                    break;
                case DisplayAs.TimeMs:
                    if (string.Equals(text, "Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        displayValue = int.MaxValue;
                    }

                    break;
                case DisplayAs.TimeSample:
                    if (string.Equals(text, "None", StringComparison.OrdinalIgnoreCase))
                    {
                        displayValue = 1;
                    }

                    break;
            }

            // Infinity labels are checked only when no format-specific value was found, and the
            // negative label is checked only when the positive one did not match.
            if (!displayValue.HasValue)
            {
                bool isPlainText = prepareArgs.DisplayAs == DisplayAs.PlainText;
                // Besides a truly infinite bound, a PlainText range above 1e11 also accepts the
                // infinity label, and a match is then stored as the finite 1e12 rather than
                // infinity.
                if (double.IsPositiveInfinity(prepareArgs.TravelMax) || (isPlainText && prepareArgs.TravelMax > 1e+11))
                {
                    displayValue = text.ResolveInfinityLabelForValue(double.PositiveInfinity);
                    if (isPlainText && displayValue.HasValue)
                    {
                        displayValue = 1e+12;
                    }
                }

                // Mirrors the positive case for the lower bound, using -1e11 and -1e12.
                if (!displayValue.HasValue && (double.IsNegativeInfinity(prepareArgs.TravelMin) || (isPlainText && prepareArgs.TravelMin < -1e+11)))
                {
                    displayValue = text.ResolveInfinityLabelForValue(double.NegativeInfinity);
                    if (isPlainText && displayValue.HasValue)
                    {
                        displayValue = -1e+12;
                    }
                }
            }

            if (!displayValue.HasValue)
            {
                // The culture's decimal separator becomes a dot, then only digits, dots and minus
                // signs are kept; text with no digits throws FormatException.
                string numericText = Regex.Replace(text.Replace(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, "."), "[^.0-9-]", string.Empty);
                try
                {
                    // Minus signs survive here, unlike in the percentage parser, so "-6" parses as
                    // -6, while text such as "1-2" fails the parse and returns false.
                    displayValue = double.Parse(numericText, CultureInfo.InvariantCulture) * multiplier;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            if (displayValue.HasValue)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "RealParseString has display value of {0}", displayValue.Value);
            }

            if (!displayValue.HasValue)
            {
                return inRange;
            }

            // A conversion failure also returns false with valueArgs left null.
            if (!prepareArgs.DisplayAs.GetFunctionValue(displayValue.Value, prepareArgs.DisplayUnits, out double functionValue))
            {
                return inRange;
            }

            // Values equal to a bound count as in range; with TravelMin 0 and TravelMax 10, a
            // value of 12 becomes 10 and the method returns false while valueArgs holds 10.
            if (functionValue < prepareArgs.TravelMin)
            {
                functionValue = prepareArgs.TravelMin;
            }
            else if (functionValue > prepareArgs.TravelMax)
            {
                functionValue = prepareArgs.TravelMax;
            }
            else
            {
                inRange = true;
            }

            valueArgs = new RealValueEventArgs(functionValue);
            return inRange;
        }

        /// <summary>
        /// Matches when the text begins with the current culture's string for that infinity,
        /// ignoring case, so text after the label is allowed; returns the infinity itself or null.
        /// </summary>
        private static double? ResolveInfinityLabelForValue(this string text, double infinity)
        {
            string label = infinity.ToString(CultureInfo.CurrentCulture);
            return !text.StartsWith(label, StringComparison.InvariantCultureIgnoreCase) ? null : new double?(infinity);
        }

        /// <summary>
        /// Only the text before any '/' is read, and every character other than digits and dots is
        /// dropped, so a minus sign is lost. The percentage is interpolated linearly from zeroValue
        /// at 0% to fullValue at 100%, and text with no digits returns false.
        /// </summary>
        private static bool ExtractNumericPercentage(this string text, double fullValue, double zeroValue, out double? value)
        {
            value = null;
            int slashIndex = text.IndexOf('/');
            string numericText = Regex.Replace(slashIndex == -1 ? text : text.Substring(0, slashIndex), "[^.0-9]", string.Empty);
            try
            {
                double numericValue = double.Parse(numericText, CultureInfo.CurrentCulture);
                value = zeroValue + ((fullValue - zeroValue) * (numericValue / 100.0));
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses "w:h" with each side read as a whole number string in the current culture, so
        /// units or other extra text on either side give a false result.
        /// </summary>
        private static bool ExtractAspectRatio(this string text, out double? value)
        {
            value = null;
            int colon = text.IndexOf(':');
            if (colon == -1)
            {
                return true;
            }

            string wCompPart = text.Substring(0, colon);
            string hCompPart = text.Remove(0, colon + 1);
            try
            {
                double wCompNum = double.Parse(wCompPart, CultureInfo.CurrentCulture);
                double hCompNum = double.Parse(hCompPart, CultureInfo.CurrentCulture);
                // Yields the height share as a percent: "3:1" gives 100 * 1 / 4 = 25. Equal zero
                // parts give 0/0, which is NaN and is rejected.
                value = 100.0 * hCompNum / (wCompNum + hCompNum);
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

        /// <summary>
        /// For "Off", the value becomes TravelMin when the travel range extends below the scaled
        /// range, otherwise TravelMax when it extends above it, and the method fails when it
        /// extends past neither. The lower side wins if both apply.
        /// </summary>
        private static bool ExtractMultiLabelDecibelString(this string text, RealPrepareEventArgs prepareArgs, out double? value, ref double multiplier)
        {
            if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
            {
                if (prepareArgs.TravelMin < prepareArgs.ScaledMin)
                {
                    value = prepareArgs.TravelMin;
                    return true;
                }

                if (!(prepareArgs.TravelMax > prepareArgs.ScaledMax))
                {
                    value = null;
                    return false;
                }

                value = prepareArgs.TravelMax;
            }
            else
            {
                // A "k" anywhere in the text, in either case, sets the multiplier, and the number
                // itself is left to the generic parse, so "2.5k" becomes 2500.
                if (text.ToLower(CultureInfo.CurrentCulture).Contains("k"))
                {
                    multiplier = 1000.0;
                }

                value = null;
            }

            return true;
        }
    }
}
