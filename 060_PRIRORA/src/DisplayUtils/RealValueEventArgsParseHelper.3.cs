/*
 * Turns text typed into an edit box back into a real value event, the reverse of the display
 * helper. TryParse first tries special words and formats chosen by DisplayAs, then infinity text
 * when the travel range is open, and then a general number read that applies a units multiplier.
 * The value found is converted with GetFunctionValue and limited to the travel range. Each small
 * helper either sets a value, leaves it null so the later steps read the text, or returns false to
 * stop.
 */
using System;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using System.Text.RegularExpressions;

namespace PRIRORA.DisplayUtils
{
    internal static class RealValueEventArgsParseHelper
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RealValueEventArgsParseHelper");

        #region Parsing

        /// <summary>
        /// Make sense of a edit box string input and transform it into a value that
        /// the internal logical representation can understand.
        /// </summary>
        /// <param name="text">Edit box string as entered by the user</param>
        /// <param name="prepareArgs">Describes how the value is displayed and the range it may take</param>
        /// <param name="result">The parsed value, limited to the travel range</param>
        /// <returns>True if the text was parsed to a value within the travel range.</returns>
        internal static bool TryParse(this string text, RealPrepareEventArgs prepareArgs, out RealValueEventArgs result)
        {
            // result stays null unless a value is found and converted, and inRange becomes true
            // only when no clamping was needed.
            result = null;
            bool inRange = false;

            double? value = null;
            // Only TryParseFrequency changes the multiplier, and only the general number read
            // applies it.
            double multiplier = 1;

            //
            // Special cases of strings
            //
            var displayAs = prepareArgs.DisplayAs;
            // Each case either fills value, returns false on bad text, or leaves value null so the
            // later steps read the text.
            switch (displayAs)
            {
                case DisplayAs.BalancePercentageLeft_NoUnits:
                    if (!TryParseBalance(text, -1, 1, out value))
                    {
                        return false;
                    }
                    break;
                // Both frequency balances use the range 0 to 1, the same range their display
                // format uses.
                case DisplayAs.HighFrequencyBalance_NoUnits:
                    if (!TryParseBalance(text, 0, 1, out value))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.LowFrequencyBalance_NoUnits:
                    if (!TryParseBalance(text, 0, 1, out value))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.HighVsLow_Percentage_Audio:
                    if (!TryParseHighVsLow(text, out value))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.FilterFrequency:
                    if (!TryParseFrequency(text, prepareArgs, out value, ref multiplier))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.LinearGain:
                    if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
                    {
                        // Off becomes -10000, far below the -85 under which the display helper
                        // shows Off.
                        value = -10000.0;
                    }
                    break;
                case DisplayAs.Autopan_Steps:
                    if (string.Equals(text, "Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        value = int.MaxValue;
                    }
                    break;
                case DisplayAs.NumberedListWithNone:
                    if (string.Equals(text, "None", StringComparison.OrdinalIgnoreCase))
                    {
                        // None maps to 1, the number the display helper shows as None.
                        value = 1;
                    }
                    break;
                default:
                    break;
            }

            if (!value.HasValue)
            {
                bool isPseudoInfinite = displayAs == DisplayAs.PseudoInfinite;

                // Infinity text is sought only when that end of the travel range is infinite, or
                // for pseudo infinite values whose limit lies beyond 1e11; a pseudo infinite match
                // is then replaced by the finite 1e12 or -1e12.
                if (double.IsPositiveInfinity(prepareArgs.TravelMax) || (isPseudoInfinite && prepareArgs.TravelMax > 100000000000.0))
                {
                    value = MatchInfinity(double.PositiveInfinity, text);
                    if (isPseudoInfinite && value.HasValue)
                    {
                        value = 1000000000000.0;
                    }
                }
                // This check runs after the positive one and only when that one found no match, so
                // on a range open at both ends a positive match is kept.
                if (!value.HasValue && (double.IsNegativeInfinity(prepareArgs.TravelMin) || (isPseudoInfinite && prepareArgs.TravelMin < -100000000000.0)))
                {
                    value = MatchInfinity(double.NegativeInfinity, text);
                    if (isPseudoInfinite && value.HasValue)
                    {
                        value = -1000000000000.0;
                    }
                }
            }
            if (!value.HasValue)
            {
                // The current culture's decimal separator becomes a dot, then every character
                // other than digits, dots and minus is dropped, so with a comma separator -3,5 dB
                // becomes -3.5 before the invariant parse.
                var digits = Regex.Replace(text.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, "."), "[^.0-9-]", "");
                try
                {
                    // A string with no digits left, or with extra dots or minus signs, throws here
                    // and the method returns false; a k found by TryParseFrequency turns 2.5 into
                    // 2500.
                    value = double.Parse(digits, System.Globalization.CultureInfo.InvariantCulture) * multiplier;
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            // If GetFunctionValue fails, result stays null and false is returned.
            if (value.HasValue && prepareArgs.DisplayAs.GetFunctionValue(value.Value, prepareArgs.DisplayUnits, out var functionValue))
            {
                // Out of range values are clamped and still returned in result, but the method
                // returns false; with TravelMax 10, a function value of 12 yields a result of 10
                // and false.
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
                result = new RealValueEventArgs(functionValue);
            }
            return inRange;
        }

        /// <summary>
        /// Returns the given infinity if the text starts with its written form.
        /// </summary>
        /// <param name="infinity">Positive or negative infinity.</param>
        /// <param name="text">Text entered by the user.</param>
        /// <returns>The infinity if it matches, otherwise null.</returns>
        private static double? MatchInfinity(double infinity, string text)
        {
            // The written infinity comes from double.ToString in the current culture, and the
            // typed text only has to start with it, ignoring case.
            var infinityText = infinity.ToString();
            return (!text.StartsWith(infinityText, StringComparison.InvariantCultureIgnoreCase)) ? null : (double?)infinity;
        }
        #endregion

        #region Specific Routines to check for Special Cases and Formatting

        private static bool TryParseBalance(string text, double minValue, double maxValue, out double? value)
        {
            value = null;

            int slashIndex = text.IndexOf('/');
            // Only the part before a slash is read, with everything but digits and dots removed,
            // so L75/25R reads 75.
            string digits = Regex.Replace(slashIndex == -1 ? text : text.Substring(0, slashIndex), "[^.0-9]", "");
            try
            {
                // An empty digit string throws FormatException here and the method returns false.
                double percent = double.Parse(digits);
                // The number is the min side percentage, so 100 gives minValue and 0 gives
                // maxValue; with -1..1, 75 gives 1 + (-2)(0.75) = -0.5, which the display shows as
                // L75/25R.
                value = maxValue + (minValue - maxValue) * (percent / 100);
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        private static bool TryParseHighVsLow(string text, out double? value)
        {
            value = null;

            int colonIndex = text.IndexOf(':');
            if (colonIndex == -1)
            {
                // Text without a colon is not in the two part form; value stays null and returning
                // true lets the general number read handle it.
                return true;
            }
            string firstText = text.Substring(0, colonIndex);
            string secondText = text.Remove(0, colonIndex + 1);
            try
            {
                double first = double.Parse(firstText);
                double second = double.Parse(secondText);
                // The value is the second part's share of the sum in percent, so 70:30 gives 30,
                // matching FormatHighVsLow; 0:0 gives NaN and fails.
                value = 100 * second / (first + second);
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

        private static bool TryParseFrequency(string text, RealPrepareEventArgs prepareArgs, out double? value, ref double multiplier)
        {
            if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
            {
                // Off picks whichever travel end lies outside the scaled range, the lower end
                // first, since the display shows Off outside ScaledMin..ScaledMax; if neither end
                // does, Off cannot be entered and false is returned.
                if (prepareArgs.TravelMin < prepareArgs.ScaledMin)
                {
                    value = prepareArgs.TravelMin;
                }
                else if (prepareArgs.TravelMax > prepareArgs.ScaledMax)
                {
                    value = prepareArgs.TravelMax;
                }
                else
                {
                    value = null;
                    return false;
                }
            }
            else
            {
                // Any k in the text, as in 2.5k or kHz, sets a multiplier of 1000 for the general
                // read, so 2.5k becomes 2500.
                if (text.ToLower().Contains("k"))
                {
                    multiplier = 1000;
                }
                value = null;
            }
            return true;
        }

        #endregion
    }
}
