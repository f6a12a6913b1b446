/*
 * Parses user-typed text back into a real parameter value, mirroring the display formatting.
 * ClearCommand first tries a parser for the DisplayAs kind: balance, ratio, frequency or the dB
 * "Off" word. If that leaves no value, it tries an infinity word when the travel range allows one.
 * Failing that, it strips the text down to digits and parses it in the invariant culture. The
 * parsed number is converted with GetFunctionValue and clamped to the travel range. The method
 * returns true only when no clamping was needed, and it may still set the result when it returns
 * false.
 */
namespace PRIRORA.DisplayUtils
{
    using System;
    using System.Text.RegularExpressions;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal static class OptionsSet
    {

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RealValueEventArgsParseHelper", true);


        /// <summary>
        /// Returns true only for an in-range value. A converted value beyond the range is clamped
        /// into result and false is returned: with TravelMax 10 and a converted 12, result holds 10
        /// and the call returns false. Parse or conversion failure leaves result null.
        /// </summary>
        internal static bool ClearCommand(this string text, RealPrepareEventArgs prepareArgs, out RealValueEventArgs result)
        {
            result = null;
            var withinRange = false;
            double? parsedValue = null;
            // ParseFrequency sets this to 1000 when the text contains 'k'. It is applied only in
            // the generic digit parse below.
            var multiplier = 1.0;

            switch (prepareArgs.DisplayAs)
            {
                case DisplayAs.Pan:
                    if (!ParseBalance(text, -1.0, 1.0, out parsedValue))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.FB:
                    if (!ParseBalance(text, 0.0, 1.0, out parsedValue))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.Ratio:
                    if (!ParseRatio(text, out parsedValue))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.Hz:
                    if (!ParseFrequency(text, prepareArgs, out parsedValue, ref multiplier))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.dB:
                    if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
                    {
                        // "Off" becomes a very low level that then goes through conversion and
                        // clamping like any typed number.
                        parsedValue = -10000.0;
                    }
                    break;
            }


            // Infinity is only tried when the type-specific parsers left no value. A
            // negative-infinite minimum is checked last, only when the positive check found no
            // value.
            if (!parsedValue.HasValue)
            {
                var isString = prepareArgs.DisplayAs == DisplayAs.String;
                if (double.IsPositiveInfinity(prepareArgs.TravelMax) || (isString && prepareArgs.TravelMax > 1E+11))
                {
                    parsedValue = ParseInfinity(double.PositiveInfinity, text);
                    if (isString && parsedValue.HasValue)
                    {
                        // For String the matched infinity is replaced by finite 1e12 (or -1e12
                        // below), matching the threshold test on the travel bounds.
                        parsedValue = 1e+12;
                    }
                }
                if (!parsedValue.HasValue && (double.IsNegativeInfinity(prepareArgs.TravelMin) || (isString && prepareArgs.TravelMin < -1E+11)))
                {
                    parsedValue = ParseInfinity(double.NegativeInfinity, text);
                    if (isString && parsedValue.HasValue)
                    {
                        parsedValue = -1e+12;
                    }
                }
            }
            if (!parsedValue.HasValue)
            {
                // The current culture's decimal separator becomes '.', then everything but digits,
                // '.' and '-' is removed. In a comma culture, "2,5 kHz" gives "2.5", and after the
                // 'k' multiplier that is 2500. Empty or malformed leftovers such as "1-2" throw
                // FormatException, so the method returns false.
                var digits = Regex.Replace(text.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, "."), @"[^.0-9-]", "");
                try
                {
                    parsedValue = double.Parse(digits, System.Globalization.CultureInfo.InvariantCulture)*multiplier;
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            double functionValue;
            // If GetFunctionValue cannot convert the number, result stays null and false is
            // returned.
            if (parsedValue.HasValue && DisplayAsUnitsConverterExtensions.GetFunctionValue(prepareArgs.DisplayAs, parsedValue.Value, prepareArgs.DisplayUnits, out functionValue))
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
                    withinRange = true;
                }
                result = new RealValueEventArgs(functionValue);
            }
            return withinRange;
        }

        /// <summary>
        /// Matches when the text starts with the current culture's infinity symbol, ignoring case;
        /// the text may continue after it.
        /// </summary>
        private static double? ParseInfinity(double infinity, string text)
        {
            var infinityText = infinity.ToString();
            if (text.StartsWith(infinityText, StringComparison.InvariantCultureIgnoreCase))
            {
                return infinity;
            }
            return null;
        }

        /// <summary>
        /// Reads only the number before '/', which is the start-side percentage, and maps it
        /// linearly so 0% gives maximum and 100% gives minimum. For Pan, "L25/75R" gives 25, and 1
        /// + (-2)(0.25) = 0.5, which FormatBalance shows as "L25/75R" again. Minus signs are
        /// stripped, and no digits means false.
        /// </summary>
        private static bool ParseBalance(string text, double minimum, double maximum, out double? value)
        {
            value = null;
            var slashIndex = text.IndexOf('/');
            var firstPart = slashIndex == -1 ? text : text.Substring(0, slashIndex);
            var digits = Regex.Replace(firstPart, @"[^.0-9]", "");

            try
            {
                var percent = double.Parse(digits);
                value = maximum + (minimum - maximum)*(percent/100.0);
            }
            catch (FormatException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Text without ':' returns true with no value, so the generic parse handles it. "75:25"
        /// gives 100·25/(75+25) = 25, the right-hand share FormatRatio prints. "0:0" yields NaN and
        /// fails.
        /// </summary>
        private static bool ParseRatio(string text, out double? value)
        {
            value = null;
            var index = text.IndexOf(':');
            if (index == -1)
            {
                return true;
            }

            var leftText = text.Substring(0, index);
            var rightText = text.Remove(0, index + 1);

            try
            {
                var left = double.Parse(leftText);
                var right = double.Parse(rightText);
                value = (100.0*right)/(left + right);
                if (double.IsNaN(value.Value))
                {
                    value = null;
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
        /// "Off" (exact, case-insensitive) maps to TravelMin when that lies below ScaledMin.
        /// Otherwise it maps to TravelMax when that lies above ScaledMax, and fails if neither
        /// holds. Any other text sets no value; a 'k' anywhere sets the multiplier, so "1.5k" later
        /// parses to 1500.
        /// </summary>
        private static bool ParseFrequency(string text, RealPrepareEventArgs prepareArgs, out double? value, ref double multiplier)
        {
            if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
            {
                if (prepareArgs.TravelMin < prepareArgs.ScaledMin)
                {
                    value = prepareArgs.TravelMin;
                }
                else
                {
                    if (!(prepareArgs.TravelMax > prepareArgs.ScaledMax))
                    {
                        value = null;
                        return false;
                    }

                    value = prepareArgs.TravelMax;
                }
            }
            else
            {
                if (text.ToLower().Contains("k"))
                {
                    multiplier = 1000.0;
                }
                value = null;
            }
            return true;
        }
    }
}
