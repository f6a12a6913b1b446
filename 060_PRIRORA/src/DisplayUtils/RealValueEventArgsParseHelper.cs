/*
 * Turns text typed into a real-valued control into a travel value event. TryParseRealValue first
 * lets a DisplayAs-specific helper read labels, ratios, angles, frequencies or the keywords Off,
 * Infinity and None. It then tries an infinity word when the travel range is very wide, and
 * finally a plain number stripped of units and scaled by any multiplier the frequency helper set.
 * A helper returns false to reject the text outright and leaves its value null to pass the text on
 * to the later steps. The display value is converted to travel units with GetFunctionValue and
 * clamped to TravelMin..TravelMax.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils.DisplayStrings;
using PRIRORA.Severity;

namespace PRIRORA.DisplayUtils
{
    internal static class RealValueEventArgsParseHelper
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RealValueEventArgsParseHelper");

        /// <summary>
        /// Returns true only when the converted travel value already lies in range. A value outside
        /// the range is clamped and still handed back in valueEventArgs while the method returns
        /// false; unparsable text or a failed GetFunctionValue leaves valueEventArgs null.
        /// </summary>
        internal static bool TryParseRealValue(this string text, RealPrepareEventArgs prepareEventArgs, out RealValueEventArgs valueEventArgs)
        {
            valueEventArgs = null;
            var valid = false;
            double? displayValue = null;
            // Only TryParseFrequency changes this, and it is applied only to the plain numeric
            // parse further down, never to a value a helper produced.
            var multiplier = 1.0;
            switch (prepareEventArgs.DisplayAs)
            {
                case DisplayAs.DecibelGainPolarityToggleButton:
                    if (!TryParseBalance(text, prepareEventArgs, out displayValue)) return false;
                    break;
                case DisplayAs.DecibelGainVerticalScrollBar:
                case DisplayAs.DecibelGainHorizontalScrollBar:
                    if (!TryParsePan(text, out displayValue, -1.0, 1.0, 'L', 'R', 'C')) return false;
                    break;
                case DisplayAs.PhaseInvertToggleButton:
                    if (!TryParsePan(text, out displayValue, 0.0, 1.0, 'F', 'R')) return false;
                    break;
                case DisplayAs.SwapPolarityAndPhase:
                    if (!TryParsePan(text, out displayValue, 0.0, 1.0, 'B', 'T')) return false;
                    break;
                case DisplayAs.ToggleButtonInt:
                    if (!TryParseRatio(text, out displayValue)) return false;
                    break;
                case DisplayAs.Angle:
                    if (!TryParseAngle(ref text, prepareEventArgs, out displayValue)) return false;
                    break;
                case DisplayAs.FrequencyDisplay:
                case DisplayAs.FrequencyEdit:
                    if (!TryParseFrequency(text, prepareEventArgs, out displayValue, ref multiplier)) return false;
                    break;
                case DisplayAs.DecibelGain:
                    // Only an exact, case-insensitive "Off" is a keyword here; any other text,
                    // such as "-6 dB", is left for the numeric parse.
                    if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
                        displayValue = -10000.0;
                    break;
                case DisplayAs.Time48:
                    if (string.Equals(text, "Infinity", StringComparison.OrdinalIgnoreCase))
                        displayValue = int.MaxValue;
                    break;
                case DisplayAs.Apf:
                    if (string.Equals(text, "None", StringComparison.OrdinalIgnoreCase))
                        displayValue = 1;
                    break;
            }

            // Reached only when no helper or keyword set a value, and the infinity checks run only
            // for ranges that reach past ±1e11.
            if (displayValue == null)
            {
                if (prepareEventArgs.TravelMax > 1e+11)
                {
                    displayValue = ParseInfinity(double.PositiveInfinity, text);
                    // When TravelMax is finite, infinite text becomes the finite display value
                    // 1e12 instead; only a range whose TravelMax is itself positive infinity keeps
                    // the infinity.
                    if (displayValue != null && !double.IsPositiveInfinity(prepareEventArgs.TravelMax))
                        displayValue = 1e+12;
                }

                // This only runs when no positive infinity was found above. At most one will match,
                // because each check compares against the start of the text.
                if (displayValue == null && prepareEventArgs.TravelMin < -1e+11)
                {
                    displayValue = ParseInfinity(double.NegativeInfinity, text);
                    if (displayValue != null && !double.IsNegativeInfinity(prepareEventArgs.TravelMin))
                        displayValue = -1e+12;
                }
            }

            if (displayValue == null)
            {
	            // Strips units and labels but keeps the culture's decimal separator, digits and '-'.
	            // For example, "-12.5 dB" becomes "-12.5". Grouping separators are dropped too.
	            var decimalSeparator = Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
	            var digits = Regex.Replace(text, "[^" + decimalSeparator + "0-9-]", "");
	            // TryParse uses the current culture, so input that strips to nothing, such as
	            // "dB", or keeps a stray '-', such as "1-2", fails here and is logged.
	            if (double.TryParse(digits, out var parsed))
                {
                    displayValue = parsed * multiplier;
                }
                else
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0, "RealParseString could not parse a valid real value from string '{0}'",
                        text);
                    return false;
                }
            }

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "RealParseString has valid display value of {0}", displayValue.Value);

            // GetFunctionValue maps the display value to travel units for the control's
            // DisplayUnits; when it fails, false is returned with valueEventArgs still null.
            if (!((PrepareEventArgs)prepareEventArgs).DisplayAs.GetFunctionValue(
                displayValue.Value, ((PrepareEventArgs)prepareEventArgs).DisplayUnits, out var travelValue)) return valid;

            // Example: with TravelMin 0 and TravelMax 10, a travel value of 12 gives
            // RealValueEventArgs(10) and a false result, while 7 gives 7 and true.
            if (travelValue < prepareEventArgs.TravelMin)
                travelValue = prepareEventArgs.TravelMin;
            else if (travelValue > prepareEventArgs.TravelMax)
                travelValue = prepareEventArgs.TravelMax;
            else
                valid = true;

            valueEventArgs = new RealValueEventArgs(travelValue);
            return valid;
        }

        /// <summary>
        /// Compares the start of the text, ignoring case, with the current culture's rendering of
        /// the given infinity, so trailing text is allowed; returns that infinity or null.
        /// </summary>
        private static double? ParseInfinity(double infinity, string text)
        {
            var infinityText = infinity.ToString(CultureInfo.CurrentCulture);
            if (text.StartsWith(infinityText, StringComparison.InvariantCultureIgnoreCase))
                return infinity;

            return null;
        }

        /// <summary>
        /// Returns true with a null value when the text is not offText, so the caller carries on. A
        /// match gives TravelMin if allowMin is set and TravelMin is below ScaledMin, otherwise
        /// TravelMax if allowMax is set and TravelMax is above ScaledMax; a match with neither
        /// returns false.
        /// </summary>
        private static bool TryParseOffValue(RealPrepareEventArgs prepareEventArgs, string text, string offText,
            bool allowMin, bool allowMax, out double? value)
        {
            value = null;
            if (string.Equals(text, offText, StringComparison.OrdinalIgnoreCase))
            {
                if (allowMin && prepareEventArgs.TravelMin < prepareEventArgs.ScaledMin)
                    value = prepareEventArgs.TravelMin;
                else if (allowMax && prepareEventArgs.TravelMax > prepareEventArgs.ScaledMax)
                    value = prepareEventArgs.TravelMax;
                else
                    return false;
            }

            return true;
        }

        private static bool TryParsePan(string text, out double? value, double firstValue, double secondValue,
            char firstLabel, char secondLabel, char? centreLabel = null)
        {
            return !Options.Options.SingleValueTextPanDisplay
                ? TryParseSplitPan(text, out value, firstValue, secondValue, firstLabel, secondLabel)
                : TryParseSingleValuePan(text, out value, firstValue, secondValue, firstLabel, secondLabel, centreLabel);
        }

        /// <summary>
        /// Reads the first label's share as a percent and blends it as secondValue + (firstValue -
        /// secondValue) · percent/100, with "first&gt;&lt;second" meaning 50. Otherwise the number
        /// before any '/' is used, and it is inverted when there is no slash and the text contains
        /// the second label. For L/R between -1 and 1, "30R" becomes 70 and gives 1 - 2·0.7 = -0.4,
        /// the same as "70L".
        /// </summary>
        private static bool TryParseSplitPan(string text, out double? value, double firstValue,
            double secondValue, char firstLabel, char secondLabel)
        {
            value = null;
            double percent;
            if (string.Equals(text, firstLabel + "><" + secondLabel,
                StringComparison.OrdinalIgnoreCase))
            {
                percent = 50.0;
            }
            else
            {
                var slashIndex = text.IndexOf('/');
                var noSlash = slashIndex == -1;
                var invert = slashIndex == -1 &&
                                      text.ToUpper(CultureInfo.InvariantCulture).Contains(
                                          char.ToUpper(secondLabel, CultureInfo.InvariantCulture).ToString());
                // Only '.' and digits survive, so signs are dropped, and empty input throws
                // FormatException, which becomes false.
                var input = Regex.Replace(noSlash ? text : text.Substring(0, slashIndex), "[^.0-9]", "");
                try
                {
                    percent = double.Parse(input, CultureInfo.CurrentCulture);
                    if (invert) percent = 100.0 - percent;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            value = secondValue + (firstValue - secondValue) * (percent / 100.0);
            return true;
        }

        /// <summary>
        /// An exact label match gives firstValue, secondValue or, when a centre label is given,
        /// zero. Other text keeps its sign and is read as a percent of secondValue: with
        /// secondValue 1, "-25" gives -0.25 and "40R" gives 0.4.
        /// </summary>
        private static bool TryParseSingleValuePan(string text, out double? value, double firstValue,
            double secondValue, char firstLabel, char secondLabel, char? centreLabel = null, double scale = 100.0)
        {
	        value = null;
            if (string.Equals(text, firstLabel.ToString(), StringComparison.OrdinalIgnoreCase))
                value = firstValue;
            else if (string.Equals(text, secondLabel.ToString(), StringComparison.OrdinalIgnoreCase))
                value = secondValue;
            else if (centreLabel != null &&
                     string.Equals(text, centreLabel.ToString(), StringComparison.OrdinalIgnoreCase))
                value = 0.0;
            else
            {
	            var input = Regex.Replace(text, "[^.+\\-0-9]", "");
                try
                {
                    value = double.Parse(input, CultureInfo.CurrentCulture) / scale * secondValue;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false for null or empty text and when the arguments are not
        /// RealPrepareEventArgs. L and R give TravelMin and TravelMax and C gives zero. Other text
        /// keeps only '.', '+', '-' and digits before a culture-aware parse, so "-3 dB" gives -3.
        /// </summary>
        private static bool TryParseBalance(string text, PrepareEventArgs prepareEventArgs, out double? value)
        {
            value = null;
            if (string.IsNullOrEmpty(text)) return false;
            if (!(prepareEventArgs is RealPrepareEventArgs realPrepareEventArgs)) return false;
            if (string.Equals(text, "L", StringComparison.OrdinalIgnoreCase))
            {
                value = realPrepareEventArgs.TravelMin;
            }
            else if (string.Equals(text, "C", StringComparison.OrdinalIgnoreCase))
            {
                value = 0.0;
            }
            else if (string.Equals(text, "R", StringComparison.OrdinalIgnoreCase))
            {
                value = realPrepareEventArgs.TravelMax;
            }
            else
                try
                {
	                var input = Regex.Replace(text, "[^.+\\-0-9]", "");
	                value = double.Parse(input, CultureInfo.CurrentCulture);
                }
                catch (FormatException)
                {
                    return false;
                }

            return true;
        }

        /// <summary>
        /// Returns true with a null value when there is no colon. Both sides are parsed with the
        /// current culture, and a side that is not a number, such as "a:1", makes it return false.
        /// </summary>
        private static bool TryParseRatio(string text, out double? value)
        {
            value = null;
            var index = text.IndexOf(':');
            if (index == -1) return true;
            var leftText = text.Substring(0, index);
            var rightText = text.Remove(0, index + 1);
            try
            {
                var left = double.Parse(leftText, CultureInfo.CurrentCulture);
                var right = double.Parse(rightText, CultureInfo.CurrentCulture);
                // This is the right share as a percent. For example, "3:1" gives 100·1/4 = 25.
                // "0:0" gives NaN, which is rejected.
                value = 100.0 * right / (left + right);
                if (double.IsNaN(value.Value)) return false;
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps only the text before the first ':' and writes it back to the caller, so "4:1"
        /// leaves "4" for the numeric parse. InfiniteRatioString can map only to TravelMax, because
        /// allowMin is false.
        /// </summary>
        private static bool TryParseAngle(ref string text, RealPrepareEventArgs prepareEventArgs, out double? value)
        {
            var index = text.IndexOf(':');
            if (index >= 0) text = text.Substring(0, index);
            if (!TryParseOffValue(prepareEventArgs, text, DisplayStringConstants.InfiniteRatioString, false, true,
                out value)) return false;
            return true;
        }

        /// <summary>
        /// Off text may map to either travel end. Otherwise a 'k' anywhere, as in "kHz", means
        /// thousands and "hz" means ones. A bare number means thousands only on FrequencyEdit with
        /// ConstantUnitsFrequencyDisplay set. On FrequencyEdit the multiplier is the scale divided
        /// by 1000, so "500Hz" there gives 0.5, while "2k" on FrequencyDisplay gives 2000.
        /// </summary>
        private static bool TryParseFrequency(string text, RealPrepareEventArgs prepareEventArgs, out double? value,
            ref double multiplier)
        {
            if (!TryParseOffValue(prepareEventArgs, text, DisplayStringConstants.FreqOffString, true, true, out value))
                return false;
            if (value == null)
            {
                double scale;
                if (text.ToLower(CultureInfo.CurrentCulture).Contains("k"))
                    scale = 1000.0;
                else if (text.ToLower(CultureInfo.CurrentCulture).Contains("hz"))
                    scale = 1.0;
                else if (Options.Options.ConstantUnitsFrequencyDisplay)
                    scale = ((PrepareEventArgs)prepareEventArgs).DisplayAs == DisplayAs.FrequencyEdit ? 1000.0 : 1.0;
                else
                    scale = 1.0;

                multiplier = ((PrepareEventArgs)prepareEventArgs).DisplayAs == DisplayAs.FrequencyEdit ? scale / 1000.0 : scale;
            }

            return true;
        }
    }
}
