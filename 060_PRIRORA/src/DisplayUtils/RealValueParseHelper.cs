/*
 * Parses typed text back into a real control value. TryParseRealValue first tries text special to
 * the DisplayAs kind, then infinity text where the travel range allows it. Failing both, it reads
 * a plain number after stripping all but digits, dots and minus signs. The parsed value is turned
 * into a function value by DisplayAsUnitsConverterExtensions and clamped to the travel range.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.DisplayStrings;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.DisplayUtils
{
    internal static class RealValueParseHelper
    {
        private static SeverityTraceSource traceSource = new SeverityTraceSource("RealValueEventArgsParseHelper");

        #region Functions

        /// <summary>
        /// The result is set whenever conversion succeeds, even when the value had to be clamped to
        /// TravelMin or TravelMax. True is returned only for a value already inside the range, so a
        /// false return can still carry a clamped result, and a failed conversion leaves the result
        /// null.
        /// </summary>
        internal static bool TryParseRealValue(this string text, RealPrepareEventArgs prepareArgs, out RealValueEventArgs result)
        {
            result = null;
            bool inRange = false;
            double? value = null;
            // The frequency case sets this to 1000 when the text holds a "k"; it is applied only
            // in the plain-number parse.
            double multiplier = 1;

            switch (prepareArgs.DisplayAs)
            {
                // A failure from a special-case parser ends the parse at once. A success that
                // leaves value null falls through to the plain-number parse.
                case DisplayAs.DisplayAsPanLeftRight:
                    if (!TryParseBalance(text, -1, 1, out value))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.DisplayAsPanFrontRear:
                    if (!TryParseBalance(text, 0, 1, out value))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.DisplayAsPanBottomTop:
                    if (!TryParseBalance(text, 0, 1, out value))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.DisplayAsPercentRatio:
                    if (!TryParseRatio(text, out value))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.DisplayAsFreq:
                    if (!TryParseFrequency(text, prepareArgs, out value, ref multiplier))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.DisplayAsGain:
                    // "Off" is stored as −10000 before conversion; other gain text goes to the
                    // plain-number parse.
                    if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
                    {
                        value = -10000;
                    }
                    break;
                case DisplayAs.DisplayAsAutoPanNumberOfSteps:
                    if (string.Equals(text, "Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        value = int.MaxValue;
                    }
                    break;
                case DisplayAs.LookaheadPeriod:
                    if (string.Equals(text, "None", StringComparison.OrdinalIgnoreCase))
                    {
                        value = 1;
                    }
                    break;
            }

            if (value == null)
            {
                // Infinity text is accepted only when the travel end is infinite or, for the
                // pseudo-infinite kind, beyond ±1e11. A pseudo-infinite match is stored as ±1e12,
                // not as a true infinity.
                bool isPseudoInfinite = prepareArgs.DisplayAs == DisplayAs.DisplayAsRealWithPseudoInfinity;
                if (double.IsPositiveInfinity(prepareArgs.TravelMax) || (isPseudoInfinite && prepareArgs.TravelMax > 100000000000))
                {
                    value = ParseInfinity(double.PositiveInfinity, text);
                    if (isPseudoInfinite && value.HasValue)
                    {
                        value = 1000000000000;
                    }
                }
                // This runs after the positive check and only when that check found nothing, so a
                // control that is infinite at both ends accepts either infinity text.
                if (value == null && (double.IsNegativeInfinity(prepareArgs.TravelMin) || (isPseudoInfinite && prepareArgs.TravelMin < -100000000000)))
                {
                    value = ParseInfinity(double.NegativeInfinity, text);
                    if (isPseudoInfinite && value.HasValue)
                    {
                        value = -1000000000000;
                    }
                }
            }

            if (value == null)
            {
                // The culture's decimal separator becomes a dot and everything but digits, dots
                // and minus signs is removed. In a culture that uses a comma, "-3,5 dB" becomes
                // "-3.5", which is parsed with the invariant culture and scaled by multiplier.
                string digits = Regex.Replace(text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."), "[^.0-9-]", "");
                try
                {
                    value = (double.Parse(digits, CultureInfo.InvariantCulture) * multiplier);
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            double functionValue;
            if (value.HasValue && DisplayAsUnitsConverterExtensions.GetFunctionValue(prepareArgs.DisplayAs, value.Value, prepareArgs.DisplayUnits, out functionValue))
            {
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
        /// Matches text that begins with the string double.ToString gives for this infinity in the
        /// current culture, ignoring case, so trailing units are allowed.
        /// </summary>
        private static double? ParseInfinity(double infinity, string text)
        {
            string infinityText = infinity.ToString();
            if (text.StartsWith(infinityText, StringComparison.InvariantCultureIgnoreCase))
            {
                return infinity;
            }

            return null;
        }

        /// <summary>
        /// Reads the number before any slash as the low-label percentage, with signs and other
        /// characters stripped. It maps 0% to atZeroPercent and 100% to atFullPercent. For
        /// left/right (atFull −1, atZero 1), "L25/75R" reads 25 and gives 1 − 2·0.25 = 0.5.
        /// </summary>
        private static bool TryParseBalance(string text, double atFullPercent, double atZeroPercent, out double? value)
        {
            value = null;

            int slashIndex = text.IndexOf('/');
            string digits = Regex.Replace(slashIndex == -1 ? text : text.Substring(0, slashIndex), "[^.0-9]", "");
            try
            {
                var percent = double.Parse(digits);
                value = atZeroPercent + ((atFullPercent - atZeroPercent) * (percent / 100));
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Text without a colon returns true with a null value, so the plain-number parse takes
        /// over. "70:30" gives 100·30/(70+30) = 30, while "0:0" gives NaN and fails.
        /// </summary>
        private static bool TryParseRatio(string text, out double? value)
        {
            value = null;

            int colonIndex = text.IndexOf(':');
            if (colonIndex == -1)
            {
                return true;
            }

            string leftText = text.Substring(0, colonIndex);
            string rightText = text.Remove(0, colonIndex + 1);
            try
            {
                var left = double.Parse(leftText);
                var right = double.Parse(rightText);
                value = (100 * right) / (left + right);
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
        /// "Off" picks whichever travel end lies beyond the scaled range, checking the low end
        /// first, and fails when neither does. Any other text is left to the plain-number parse,
        /// where a "k" anywhere makes it kilohertz, so "2.5 kHz" becomes 2500.
        /// </summary>
        private static bool TryParseFrequency(string text, RealPrepareEventArgs prepareArgs, out double? value, ref double multiplier)
        {
            if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
            {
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
