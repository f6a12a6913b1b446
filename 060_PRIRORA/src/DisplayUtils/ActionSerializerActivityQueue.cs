/*
 * Turns text typed for a real-valued control into a RealValueEventArgs. FindStore first lets a
 * parser chosen by DisplayAs do one of three things: set a display value, reject the text, or
 * change the multiplier. It then tries the culture's infinity symbols when the travel limits pass
 * ±1e11, and otherwise parses the digits left in the text. The display value is converted to real
 * units by GetFunctionValue and clamped to TravelMin and TravelMax. The pan parsers choose a
 * single-value or percentage reading from a global option, and the frequency and radio parsers
 * share TryMatchLimitString for their special words.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.DisplayUtils.DisplayStrings;

namespace PRIRORA.DisplayUtils
{
    internal static class ActionSerializerActivityQueue
    {
        // Constants

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RealValueEventArgsParseHelper");

        // Methods

        internal static bool FindStore(this string text, RealPrepareEventArgs args, out RealValueEventArgs realValue)
        {
            realValue = null;
            bool inRange = false;

            double? displayValue;
            displayValue = null;

            // Only ParseFrequency changes this, and it scales only the generic digit parse below,
            // not a value set by a parser.
            double multiplier = 1.0;


            // Override function for specific display type

            switch (args.DisplayAs)
            {
                case DisplayAs.MultiOptionStr:
                    if (!ParseMultiOption(text, args, out displayValue))
                        return false;
                    break;

                case DisplayAs.DifferentialTwoState:
                case DisplayAs.DifferentialThreeState:
                    // Both differential modes read a pan from -1 at the left letter to 1 at the
                    // right, with C giving 0 in single-value form.
                    if (!ParsePan(text, out displayValue, -1, 1, 'L', 'R', 'C'))
                        return false;
                    break;

                case DisplayAs.InverseDifferentialTwoState:
                    if (!ParsePan(text, out displayValue, 0, 1, 'F', 'R'))
                        return false;
                    break;

                case DisplayAs.DifferentialImpedance:
                    if (!ParsePan(text, out displayValue, 0, 1, 'B', 'T'))
                        return false;
                    break;

                case DisplayAs.PartitionTwoState:
                    if (!ParseRatio(text, out displayValue))
                        return false;
                    break;

                case DisplayAs.RadioControlMode:
                    // Passed by ref because the parser cuts the text at its first colon, so the
                    // digit parse below sees only the part before it; for example, "4:1" becomes
                    // "4".
                    if (!ParseRadioControl(ref text, args, out displayValue))
                        return false;
                    break;

                case DisplayAs.FrequencyKhzStr:
                case DisplayAs.FrequencyHzStr:
                    if (!ParseFrequency(text, args, out displayValue, ref multiplier))
                        return false;
                    break;

                case DisplayAs.BIOAssistant:
                    if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
                        displayValue = -10000.0;
                    break;

                case DisplayAs.KilocomplexEff:
                    if (string.Equals(text, "Infinity", StringComparison.OrdinalIgnoreCase))
                        displayValue = int.MaxValue;
                    break;

                case DisplayAs.InverseDAA:
                    if (string.Equals(text, "None", StringComparison.OrdinalIgnoreCase))
                        displayValue = 1;
                    break;
            }

            // User could have typed in a number which is greater than the Max or
            // less than Min and because we allow Inf min/max
            // we need to override the value likewise

            if (displayValue is null)
            {
                // Infinity symbols are only accepted when a limit lies beyond ±1e11, and the
                // negative check runs only if the positive one found nothing. When the limit
                // itself is finite, the matched text becomes ±1e12 rather than an infinity.
                if (args.TravelMax > 1e+11)
                {
                    displayValue = MatchInfinity(double.PositiveInfinity, text);
                    if ((displayValue.HasValue) && (!double.IsPositiveInfinity(args.TravelMax)))
                        displayValue = 1e+12;
                }

                if (!displayValue.HasValue && args.TravelMin < -1e+11)
                {
                    displayValue = MatchInfinity(double.NegativeInfinity, text);
                    if ((displayValue.HasValue) && (!double.IsNegativeInfinity(args.TravelMin)))
                        displayValue = -1e+12;
                }
            }

            // Now lets try to turn what's left, if anything, in to a double

            if (!displayValue.HasValue)
            {
                // Strips everything except digits, dot and minus, so "12.5 dB" parses as 12.5; the
                // culture's decimal separator becomes a dot first, and the dot is parsed invariant.
                if (double.TryParse(Regex.Replace(text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."), "[^.0-9-]", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
                {
                    displayValue = result * multiplier;
                }
                else
                {
                    // Leaves realValue null; text with no digits also ends here because TryParse
                    // rejects the empty result.
                    traceSource.TraceEvent(TraceEventType.Warning, 0,
                        "RealParseString could not parse a valid real value from string '{0}'",
                         text);
                    return false;
                }
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                "RealParseString has valid display value of {0}",
                 displayValue.Value);

            // Now convert back from display units to real

            if (DisplayAsUnitsConverterExtensions.GetFunctionValue(args.DisplayAs, displayValue.Value, args.DisplayUnits, out double value))
            {
                // Clamping happens after conversion, so the travel limits apply to the real value,
                // not to the display value.
                if (value < args.TravelMin)
                    value = args.TravelMin;
                else if (value > args.TravelMax)
                    value = args.TravelMax;
                else inRange = true;

                realValue = new RealValueEventArgs(value);
            }

            return inRange;
        }

        /// <summary>
        /// Compares the start of the text with the current culture's infinity symbol, ignoring
        /// case, so any text beginning with that symbol matches.
        /// </summary>
        private static double? MatchInfinity(double infinity, string text)
        {
            string fmt = infinity.ToString(CultureInfo.CurrentCulture);
            if (text.StartsWith(fmt, StringComparison.InvariantCultureIgnoreCase))
                return infinity;

            return null;
        }

        /// <summary>
        /// Returns false only when the text equals the limit word but no allowed limit extends past
        /// the scaled range. Other text returns true with a null value, so the caller carries on.
        /// With both flags set, the minimum is tried first.
        /// </summary>
        private static bool TryMatchLimitString(RealPrepareEventArgs args, string text, string limitString, bool useMin, bool useMax, out double? value)
        {
            value = null;

            if (string.Equals(text, limitString, StringComparison.OrdinalIgnoreCase))
            {
                if (useMin && (args.TravelMin < args.ScaledMin))
                    value = args.TravelMin;
                else if (useMax && (args.TravelMax > args.ScaledMax))
                    value = args.TravelMax;
                else return false;
            }

            return true;
        }

        private static bool ParsePan(string text, out double? value, double minValue,
            double maxValue, char minChar, char maxChar, char? centreChar = null)
        {
            // A global option chooses between a signed single value such as "L" or "-50" and the
            // percentage forms below.
            if (Options.Options.SingleValueTextPanDisplay)
                return ParsePanSingleValue(text, out value, minValue, maxValue,
                    minChar, maxChar, centreChar);

            return ParsePanPercent(text, out value, minValue, maxValue, minChar, maxChar);
        }

        // Strings In
        // "59.61+Left"
        // "Right+26.57"
        // "24.31/Left"
        // Requires app to set MinMax to -1 +1

        private static bool ParsePanPercent(string text, out double? value, double minValue, double maxValue,
            char minChar, char maxChar)
        {
            double percent;

            // First catch L><R type strings

            value = null;

            // The combined form, for example "L><R", means an even split and yields the midpoint
            // of the range.
            if (string.Equals(text, $"{minChar}><{maxChar}", StringComparison.OrdinalIgnoreCase))
            {
                percent = 50.0;
            }
            else
            {
                int slashIndex = text.IndexOf('/');
                bool noSlash = (slashIndex == -1);
                // Without a slash, any occurrence of the max letter flips the percentage. For
                // example, "Right+26.57" gives 100 − 26.57 = 73.43, and with limits -1 and 1 the
                // value becomes 1 − 2 × 0.7343 = -0.4686.
                bool reverse = (slashIndex == -1) && text.ToUpper(CultureInfo.InvariantCulture).Contains(char.ToUpper(maxChar, CultureInfo.InvariantCulture).ToString());      // no slash but reverse text

                // Only the part before a slash is read, and minus signs are stripped, so
                // "24.31/Left" reads as 24.31.
                string digits = Regex.Replace(noSlash ? text : text.Substring(0, slashIndex), "[^.0-9]", "");

                try
                {
                    // An empty digit string throws FormatException, and the method then returns
                    // false.
                    percent = double.Parse(digits, CultureInfo.CurrentCulture);
                    if (reverse) percent = 100 - percent;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            // Maps 0 percent to maxValue and 100 percent to minValue; for example, 59.61 with
            // limits -1 and 1 gives 1 − 2 × 0.5961 = -0.1922.
            value = maxValue + (minValue - maxValue) * (percent / 100.0);

            return true;
        }
        /// <summary>
        /// An exact single letter gives a limit or the centre. Anything else keeps digits, dot and
        /// signs and is scaled by maxValue over fullScale, so "-50" with maxValue 1 gives -0.5;
        /// minValue does not enter the scaling.
        /// </summary>
        private static bool ParsePanSingleValue(string text, out double? value, double minValue, double maxValue,
          char minChar, char maxChar, char? centreChar = null, double fullScale = 100.0)
        {
            value = null;

            if (string.Equals(text, minChar.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                value = minValue;
            }
            else if (string.Equals(text, maxChar.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                value = maxValue;
            }
            else if ((centreChar.HasValue) && (string.Equals(text, centreChar.ToString(),
                    StringComparison.OrdinalIgnoreCase)))
            {
                value = 0.0;
            }
            else
            {
                string digits = Regex.Replace(text, "[^.+\\-0-9]", "");

                try
                {
                    double f = double.Parse(digits, CultureInfo.CurrentCulture);
                    value = f / fullScale * maxValue;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// L, C and R map to TravelMin, 0 and TravelMax. Other text keeps digits, dot and signs and
        /// is parsed as the display value. Empty text, or arguments that are not
        /// RealPrepareEventArgs, give false.
        /// </summary>
        private static bool ParseMultiOption(string text, PrepareEventArgs args, out double? value)
        {
            value = null;

            if (string.IsNullOrEmpty(text)) return false;

            if (!(args is RealPrepareEventArgs realArgs)) return false;

            if (string.Equals(text, "L", StringComparison.OrdinalIgnoreCase))
            {
                value = realArgs.TravelMin;
            }
            else if (string.Equals(text, "C", StringComparison.OrdinalIgnoreCase))
            {
                value = 0.0;
            }
            else if (string.Equals(text, "R", StringComparison.OrdinalIgnoreCase))
            {
                value = realArgs.TravelMax;
            }
            else
            {
                try
                {
                    string digits = Regex.Replace(text, "[^.+\\-0-9]", "");
                    value = double.Parse(digits, CultureInfo.CurrentCulture);
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool ParseRatio(string text, out double? value)
        {
            value = null;

            int colonIndex = text.IndexOf(':');
            // Text without a colon is left to the generic digit parse in FindStore.
            if (colonIndex == -1) return true;

            string header1 = text.Substring(0, colonIndex);
            string header2 = text.Remove(0, colonIndex + 1);

            try
            {
                double f = double.Parse(header1, CultureInfo.CurrentCulture);
                double g = double.Parse(header2, CultureInfo.CurrentCulture);
                // Gives the second part's share as a percentage: "1:3" yields 75; "0:0" divides to
                // NaN, which is rejected.
                value = 100 * g / (f + g);
                if (double.IsNaN(value.Value)) return false;
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns whatever TryMatchLimitString returns. The infinite-ratio word is only accepted
        /// when TravelMax exceeds ScaledMax, and it then yields TravelMax.
        /// </summary>
        private static bool ParseRadioControl(ref string text, RealPrepareEventArgs args, out double? value)
        {
            int colonIdx = text.IndexOf(':');
            if (colonIdx >= 0)
                text = text.Substring(0, colonIdx);

            if (!TryMatchLimitString(args, text, DisplayStringConstants.InfiniteRatioString, false, true, out value))
                return false;
            return true;
        }

        private static bool ParseFrequency(string text, RealPrepareEventArgs args, out double? value, ref double multiplier)
        {
            // The off word maps to TravelMin if that lies below ScaledMin, else to TravelMax if
            // that lies above ScaledMax; otherwise the text is rejected.
            if (!TryMatchLimitString(args, text, DisplayStringConstants.FreqOffString, true, true, out value))
                return false;

            if (!value.HasValue)
            {
                double multiplierKiloAffix;

                // "k" is tested first, so "kHz" counts as kilo. For text with no unit, the option
                // makes the final multiplier 1 on both display types; without it, a Hz display
                // gets 0.001.
                if (text.ToLower(CultureInfo.CurrentCulture).Contains("k"))
                    multiplierKiloAffix = 1000;
                else if (text.ToLower(CultureInfo.CurrentCulture).Contains("hz"))
                    multiplierKiloAffix = 1;
                else if (Options.Options.ConstantUnitsFrequencyDisplay)
                    multiplierKiloAffix = args.DisplayAs == DisplayAs.FrequencyHzStr ? 1000 : 1;
                else
                    multiplierKiloAffix = 1;

                // Hz displays divide by 1000. For example, "500 Hz" gives 500 × 0.001 = 0.5 on a
                // Hz display but 500 on a kHz display, while "2k" gives 2 on a Hz display and 2000
                // on a kHz display.
                multiplier = args.DisplayAs == DisplayAs.FrequencyHzStr ? (multiplierKiloAffix / 1000.0) : multiplierKiloAffix;
            }
            return true;
        }
    }
}
