using System;
using System.Text.RegularExpressions;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    internal static class RealValueEventArgsParseHelper
    {
        // Common logic for parsing values that are displayed in a numeric format.
        // Returns false if parsing fails.
        internal static bool SetDataFromTextInput(this string input, RealPrepareEventArgs prepareEventArgs, out RealValueEventArgs valueEventArgs)
        {
            valueEventArgs = null;
            var ret = false;
            double? val = null; // dB, mm, or unitless value depending on DisplayUnits
            double multiplier = 1; // will be 1000 for kHz

            // Display formats with their own entry format are parsed first.
            switch (prepareEventArgs.DisplayAs)
            {
                case DisplayAs.SsbBalance:
                    // Balance is entered as x/y; only the value before the slash is used.
                    if (!Parse7327Balance(input, out val, -1, 1))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.WidthBalance:
                    if (!Parse7327Balance(input, out val, 0, 1))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.HeightBalance:
                    if (!Parse7327Balance(input, out val, 0, 1))
                    {
                        return false;
                    }
                    break;
                // Text without a colon leaves val null, so it falls through to the plain numeric
                // parse below.
                case DisplayAs.BmpPercent:
                    if (!Parse7327Percentage(input, out val))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.FrequencyHz:
                    // Parse7327Freq returns with val null for ordinary numbers; only the
                    // multiplier is set, and the numeric parse below applies it.
                    if (!Parse7327Freq(input, prepareEventArgs, out val, ref multiplier))
                    {
                        return false;
                    }
                    break;
                case DisplayAs.Db:
                    // "Off" maps to -10000, below the -85 level that FormatLevel shows as "Off",
                    // so the text round-trips.
                    if (String.Equals(input, "Off", StringComparison.OrdinalIgnoreCase))
                    {
                        val = -10000;
                    }
                    break;
                case DisplayAs.Infinity:
                    if (String.Equals(input, "Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        // int.MaxValue stands for "Infinity" so the value passed on still matches
                        // FormatApfLfoStep's infinite test.
                        val = int.MaxValue;
                    }
                    break;
                case DisplayAs.Enumeration:
                    if (String.Equals(input, "None", StringComparison.OrdinalIgnoreCase))
                    {
                        // Matches FormatLevel, which shows an enumeration value of 1 as "None".
                        val = 1;
                    }
                    break;
                default:
                    break;
            }

            // Infinity is accepted only when the matching travel limit is itself infinite, or, for
            // this time format, beyond ±1e11.
            if (!val.HasValue)
            {
                // Infinite travel limits may be entered as infinity. Time values use
                // large finite numbers in place of infinity.
                var isTime = prepareEventArgs.DisplayAs == DisplayAs.IntervalTimeWithNonCompliantExpressionOfInfinity;
                if (double.IsPositiveInfinity(prepareEventArgs.TravelMax) ||
                         (isTime && prepareEventArgs.TravelMax > 1e11))
                {
                    // The text is compared with the current culture's spelling of infinity, so
                    // what is accepted depends on the culture.
                    val = LooksLikeInfinity(double.PositiveInfinity, input);
                    if (isTime && val != null)
                    {
                        // Time parameters take ±1e12, which is past the ±1e11 test above, instead
                        // of a true infinity.
                        val = 1e12;
                    }
                }

                if (!val.HasValue && (double.IsNegativeInfinity(prepareEventArgs.TravelMin) ||
                         (isTime && prepareEventArgs.TravelMin < -1e11)))
                {
                    val = LooksLikeInfinity(double.NegativeInfinity, input);
                    if (isTime && val != null)
                    {
                        val = -1e12;
                    }
                }
            }
            if (!val.HasValue)
            {
                // Strip all characters except for minus, period, and 0-9 and
                // convert the resulting numeric string.
                var numericString = Regex.Replace(input.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, "."), "[^.0-9-]", "");
                try
                {
                    // The culture's decimal separator became a period above, and double.Parse
                    // reads the period as the decimal separator in every culture.
                    val = double.Parse(numericString, System.Globalization.CultureInfo.InvariantCulture) * multiplier;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            // A failed unit conversion returns false with valueEventArgs still null.
            if (val.HasValue && DisplayAsUnitsConverterExtensions.GetFunctionValue(prepareEventArgs.DisplayAs, val.Value, prepareEventArgs.DisplayUnits, out double internalValue))
            {
                // apply parameter bounding to the display format
                if (internalValue < prepareEventArgs.TravelMin)
                {
                    internalValue = prepareEventArgs.TravelMin;
                }
                else if (internalValue > prepareEventArgs.TravelMax)
                {
                    internalValue = prepareEventArgs.TravelMax;
                }
                else
                {
                    ret = true;
                }

                valueEventArgs = new RealValueEventArgs(internalValue);
            }
            return ret;
        }

        private static double? LooksLikeInfinity(double val, string testString)
        {
            // Culture-dependent text of the infinity value; the prefix match below is
            // case-insensitive.
            var infinityStr = val.ToString();
            return testString.StartsWith(infinityStr, StringComparison.InvariantCultureIgnoreCase) ? val : (double?)null;
        }

        #region Common custom format parsing

        // Parse a balance entered as a percentage of the first side.
        // Does not include % sign.
        private static bool Parse7327Balance(string input, out double? val, double minOutput, double maxOutput)
        {
            val = null;
            var udbIndex = input.IndexOf('/');
            // Non-digit characters are removed, including any minus sign, so negative percentages
            // cannot be entered.
            var numericString = Regex.Replace((udbIndex == -1) ? input : input.Substring(0, udbIndex), "[^.0-9]", "");
            try
            {
                var percent = double.Parse(numericString);
                // Linear: 0% gives maxOutput and 100% gives minOutput, the inverse of
                // FormatBalanceDisplay.
                val = maxOutput + (minOutput - maxOutput) * (percent / 100.0);
            }
            catch (FormatException)
            {
                return false;
            }
            return true;
        }

        // Similar to Parse7327Balance, but colon delimited instead of slash delimited
        private static bool Parse7327Percentage(string input, out double? val)
        {
            val = null;
            var colonIndex = input.IndexOf(':');
            if (colonIndex == -1)
            {
                // colon is not present
                return true;
            }
            var firstNum = input.Substring(0, colonIndex);
            var secondNum = input.Remove(0, colonIndex + 1);
            try
            {
                var n1 = double.Parse(firstNum);
                var n2 = double.Parse(secondNum);
                // Example: "25:75" gives 100 * 75 / 100 = 75. This is the inverse of FormatBPM.
                // "0:0" divides zero by zero and gives NaN, which is rejected.
                val = 100.0 * n2 / (n1 + n2);
                if (double.IsNaN(val.Value))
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

        // "Off" selects the travel limit that lies outside the scaled range;
        // otherwise a 'k' in the text sets the multiplier for kHz.
        private static bool Parse7327Freq(string input, RealPrepareEventArgs prepareEventArgs, out double? val, ref double multiplier)
        {
            if (String.Equals(input, "Off", StringComparison.OrdinalIgnoreCase))
            {
                // "Off" resolves to whichever travel limit lies outside the scaled range, which
                // FormatLevel displays as "Off". If neither limit lies outside, "Off" is rejected.
                if (prepareEventArgs.TravelMin < prepareEventArgs.ScaledMin)
                {
                    val = prepareEventArgs.TravelMin;
                }
                else if (prepareEventArgs.TravelMax > prepareEventArgs.ScaledMax)
                {
                    val = prepareEventArgs.TravelMax;
                }
                else
                {
                    val = null;
                    return false;
                }
            }
            else
            {
                // Any 'k', in any case, scales by 1000, so both "2.5k" and "2.5 kHz" give 2500.
                if (input.ToLower().Contains("k"))
                {
                    multiplier = 1000;
                }
                val = null;
            }

            return true;
        }
        #endregion
    }
}
