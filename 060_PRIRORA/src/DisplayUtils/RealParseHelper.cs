using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using PRIRORA.DisplayUtils.DisplayStrings;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Tools to aid parsing a Real number from a string
    /// </summary>
    internal static class RealParseHelper
    {
        /// <summary>
        /// Program Trace/Assert
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("RealValueEventArgsParseHelper");

        /// <summary>
        /// Parses a real value from the supplied string
        /// </summary>
        /// <param name="text">String to be parsed</param>
        /// <param name="prepareArgs">Description of real number to parse</param>
        /// <param name="result">Parsed value</param>
        /// <returns>True if the parsed value is within the allowed range</returns>
        /// <remarks>Parsing can be in differing reference systems, which can lead to some complication in parsing</remarks>
        internal static bool ParseRealString(this string text, RealPrepareEventArgs prepareArgs, out RealValueEventArgs result)
        {
            // the result to be returned
            result = null;
            // we will only return true it the result is in the allowed range for the parameter
            var outsideOfAllowedRange = false;
            // Display value parsed from the string
            double? displayValue = null;
            // Scale factor applied to a number parsed from the string, for example for a "k" suffix
            var scale = 1.0;
            // Each case may set a display value from a keyword or special form; if none is set,
            // the infinity check and then the plain number parse below run.
            switch (prepareArgs.DisplayAs)
            {
                case DisplayAs.Decibels:
                    {
                        if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
                        {
                            // "Off" on a decibel parameter maps to a fixed very low level rather
                            // than being parsed as a number.
                            displayValue = -10000.0;
                        }
                        break;
                    }
                case DisplayAs.Frequency:
                case DisplayAs.FrequencyKHz:
                    {
                        // The "Off" string maps to a travel limit; a "k" in the text sets scale to
                        // 1000, so "2k" gives 2000.
                        if (!ParseFrequencyOff(text, prepareArgs, out displayValue, ref scale))
                        {
                            return false;
                        }
                        if (prepareArgs.DisplayAs == DisplayAs.FrequencyKHz)
                        {
                            // For kHz display the value is divided by 1000 after the "k" scaling,
                            // so "2k" gives 2 and plain "500" gives 0.5.
                            scale /= 1000;
                        }
                        break;
                    }
                case DisplayAs.Proportion:
                    {
                        // Text with no ':' returns true with no value, so it falls through to the
                        // plain number parse.
                        if (!ParseRatio(text, out displayValue))
                        {
                            return false;
                        }
                        break;
                    }
                case DisplayAs.Real:
                    break;
                case DisplayAs.Pan:
                    {
                        // Percentage with fullValue -1 at 100 and zeroValue 1 at 0: "50" gives 1 +
                        // (-2 * 0.5) = 0, and "100" gives -1.
                        if (!ParsePercentage(text, -1, 1, out displayValue))
                        {
                            return false;
                        }
                        break;
                    }
                case DisplayAs.Power:
                case DisplayAs.Magnitude:
                    {
                        // "50" gives 1 + (0 - 1) * 0.5 = 0.5.
                        if (!ParsePercentage(text, 0, 1, out displayValue))
                        {
                            return false;
                        }
                        break;
                    }
                case DisplayAs.Hold:
                    {
                        if (string.Equals(text, "Infinity", StringComparison.OrdinalIgnoreCase))
                        {
                            // "Infinity" becomes int.MaxValue, a finite number that the function
                            // conversion can handle.
                            displayValue = int.MaxValue;
                        }
                        break;
                    }
                case DisplayAs.Multiplier:
                    {
                        if (string.Equals(text, "None", StringComparison.OrdinalIgnoreCase))
                        {
                            displayValue = 1.0;
                        }
                        break;
                    }
                case DisplayAs.Ratio:
                    {
                        // Text is passed by ref and is cut at the first ':', so a later number
                        // parse sees only the part before it.
                        if (!ParseInfiniteRatio(ref text, prepareArgs, out displayValue))
                        {
                            return false;
                        }
                        break;
                    }
            }
            if (!displayValue.HasValue)
            {
                // Bandwidth parameters use very large finite limits instead of true infinity, so
                // they are tested against a threshold of 1e11.
                var positiveInfinity = prepareArgs.DisplayAs == DisplayAs.BandwidthHzUsingKHz;
                if (double.IsPositiveInfinity(prepareArgs.TravelMax) || positiveInfinity && prepareArgs.TravelMax > 1e+11)
                {
                    displayValue = MatchInfinity(double.PositiveInfinity, text);
                    if (positiveInfinity && displayValue.HasValue)
                    {
                        // The matched infinity is replaced with a large finite value, 1e12, for
                        // bandwidth parameters.
                        displayValue = 1e+12;
                    }
                }
                // This runs after the positive check only when that check found no match.
                if (!displayValue.HasValue && (double.IsNegativeInfinity(prepareArgs.TravelMin) || positiveInfinity && prepareArgs.TravelMin < -1e+11))
                {
                    displayValue = MatchInfinity(double.NegativeInfinity, text);
                    if (positiveInfinity && displayValue.HasValue)
                    {
                        displayValue = -1e+12;
                    }
                }
            }
            // it has not been possible to parse a known value from the text, so try to parse a real number
            if (!displayValue.HasValue)
            {
                // get the digits and any decimal point
                var s = Regex.Replace(text, "[^0-9" + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) + "-]", "");

                double parsedResult;
                // Only digits, the culture's decimal separator and '-' are kept, so "1.5 kHz" becomes "1.5" and the scale from
                // the "k" is applied. This parse uses the current culture.
                if (double.TryParse(s, out parsedResult))
                {
                    displayValue = parsedResult * scale;
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "RealParseString could not parse a valid real value from string '{0}'", text);
                    return false;
                }
            }

            Trace.TraceEvent(TraceEventType.Verbose, 0, "RealParseString has valid display value of {0}", displayValue.Value);

            // now convert the display value back into a value in Raw units
            double parsedTravelValue;
            // When the conversion fails, result stays null and the method returns false.
            if (prepareArgs.DisplayAs.GetFunctionValue(displayValue.Value, prepareArgs.DisplayUnits, out parsedTravelValue))
            {
                // clamp to the parameter limits
                if (parsedTravelValue < prepareArgs.TravelMin)
                {
                    parsedTravelValue = prepareArgs.TravelMin;
                }
                else if (parsedTravelValue > prepareArgs.TravelMax)
                {
                    parsedTravelValue = prepareArgs.TravelMax;
                }
                else
                {
                    // This is reached only when no clamping was needed, so true means the value
                    // was already inside the travel limits.
                    outsideOfAllowedRange = true;
                }

                // return the travel value
                result = new RealValueEventArgs(parsedTravelValue);
            }

            return outsideOfAllowedRange;
        }

        /// <summary>
        /// If the string starts with the text of the given infinite value, returns that value
        /// </summary>
        /// <param name="infinity">The infinite value to look for</param>
        /// <param name="text">The string to be checked</param>
        /// <returns>The infinite value if recognised as such</returns>
        private static double? MatchInfinity(double infinity, string text)
        {
            // see if we are reading an expected value back
            var s = infinity.ToString(CultureInfo.CurrentCulture);
            // The match is on a prefix of the culture's infinity text, so extra trailing text
            // after it is still accepted.
            if (text.StartsWith(s, StringComparison.InvariantCultureIgnoreCase))
            {
                return infinity;
            }
            return null;
        }

        /// <summary>
        /// Check if the text equals the given limit string
        /// </summary>
        /// <param name="prepareArgs">Info about the parameter</param>
        /// <param name="text">first string</param>
        /// <param name="limitString">second string</param>
        /// <param name="allowMin">true Allow the text to match with the travel minimum value</param>
        /// <param name="allowMax">True Allow the text to match with the travel maximum value</param>
        /// <param name="value">The result of the match</param>
        /// <returns>false if the strings match but no limit applies, otherwise true</returns>
        private static bool MatchLimitString(RealPrepareEventArgs prepareArgs, string text, string limitString, bool allowMin, bool allowMax, out double? value)
        {
            value = null;
            // A string that does not match leaves the value null and returns true, so the caller
            // goes on parsing.
            if (string.Equals(text, limitString, StringComparison.OrdinalIgnoreCase))
            {
                // The minimum is preferred when both are allowed; a limit is used only when the
                // travel range goes beyond the scaled range.
                if (allowMin && prepareArgs.TravelMin < prepareArgs.ScaledMin)
                {
                    value = prepareArgs.TravelMin;
                }
                else if (allowMax && prepareArgs.TravelMax > prepareArgs.ScaledMax)
                {
                    value = prepareArgs.TravelMax;
                }
                else
                {
                    // The text matched, but neither limit lies outside the scaled range, so the
                    // keyword is rejected.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a value parsed from a percentage of a range given in the presentation (display)
        /// </summary>
        /// <param name="text">The presentation string</param>
        /// <param name="fullValue">Value at 100 percent</param>
        /// <param name="zeroValue">Value at 0 percent</param>
        /// <param name="value">value as estimated from presentation</param>
        /// <returns>true value parsed</returns>
        private static bool ParsePercentage(string text, double fullValue, double zeroValue, out double? value)
        {
            value = null;
            var slashIndex = text.IndexOf('/');
            // Only the part before any '/' is used, and the '-' sign is removed, so "-25%" is read
            // as 25.
            var beat = Regex.Replace(slashIndex == -1 ? text : text.Substring(0, slashIndex), @"[^.0-9]", "");
            try
            {
                // Empty text after filtering throws FormatException, and the method returns false.
                var deltaPercent = double.Parse(beat, CultureInfo.CurrentCulture);
                value = zeroValue + (fullValue - zeroValue) * (deltaPercent / 100);
            }
            catch (FormatException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parse a string expecting Max: Range value in format of MaxValue:RangeValue
        /// </summary>
        /// <param name="text">A string as read from the display</param>
        /// <param name="value">To be set as the range as parsed from the presentation (display)</param>
        /// <returns>true if the string was favorable</returns>
        private static bool ParseRatio(string text, out double? value)
        {
            value = null;

            // content will be formatted as MAX:VALUE
            var separatorIndex = text.IndexOf(':');
            if (separatorIndex == -1)
            {
                return true;
            }

            var e = text.Substring(0, separatorIndex);
            var rangeText = text.Remove(0, separatorIndex + 1);

            try
            {
                var parsedMaxValue = double.Parse(e, CultureInfo.CurrentCulture);
                var d3 = double.Parse(rangeText, CultureInfo.CurrentCulture);

                // "3:1" gives 100 * 1 / (3 + 1) = 25. "0:0" divides zero by zero and gives NaN,
                // which is rejected.
                value = 100 * d3 / (parsedMaxValue + d3);
                if (double.IsNaN(value.Value))
                {
                    return false;
                }
            }
            catch (FormatException)
            {
                // An OverflowException is not caught here.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if an "infinite ratio" was entered by seeing if the string matches the infinite ratio string
        /// </summary>
        /// <param name="text">The presentation string to be searched; truncated at the first ':'</param>
        /// <param name="prepareArgs">Info about the parameter</param>
        /// <param name="value">set to the travel maximum if the string is the infinite ratio string</param>
        /// <returns>false if the string matches but the parameter has no infinite ratio</returns>
        private static bool ParseInfiniteRatio(ref string text, RealPrepareEventArgs prepareArgs, out double? value)
        {
            var separatorIndex = text.IndexOf(':');
            if (separatorIndex >= 0)
            {
                text = text.Substring(0, separatorIndex);
            }
            if (!MatchLimitString(prepareArgs, text, DisplayStringConstants.InfiniteRatioString, false, true, out value))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if the presentation string is the frequency "off" string or carries a "k" multiplier
        /// </summary>
        /// <param name="text">presentation string to be parsed</param>
        /// <param name="prepareArgs">min and max</param>
        /// <param name="value">the display version of the value, if the string is the "off" string this will be set</param>
        /// <param name="scale">will be set to 1000 when the string contains a "k"</param>
        /// <returns>false if "FreqOffString" matches the presentation string but no limit applies</returns>
        private static bool ParseFrequencyOff(string text, RealPrepareEventArgs prepareArgs, out double? value, ref double scale)
        {
            if (!MatchLimitString(prepareArgs, text, DisplayStringConstants.FreqOffString, true, true, out value))
            {
                return false;
            }
            // Any 'k' in the text counts, wherever it appears, but only when the text was not the
            // "Off" string.
            if (!value.HasValue && text.ToLower(CultureInfo.CurrentCulture).Contains("k"))
            {
                scale = 1000;
            }
            return true;
        }
    }
}
