/*
 * Parses text a user typed back into a RealValueEventArgs, mirroring the forms the display helper
 * produces. TryParseRealValue first lets the DisplayAs choose a special parser for balance, ratio,
 * frequency or a gain of Off. It then tries the text form of infinity when the travel limits allow
 * it, and otherwise strips the text down to digits, dots and minus signs and parses it with the
 * invariant culture, applying any kHz multiplier. The number is finally passed with the display
 * units to DisplayAs.GetFunctionValue, and the parse succeeds only when that conversion does.
 */
namespace PRIRORA.DisplayUtils {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes.Constants;

    /// <summary>
    /// Parses entered text into real values
    /// </summary>
    internal static class RealValueEventArgsParseHelper {
        private static SeverityTraceSource log = new SeverityTraceSource(
        "RealValueEventArgsParseHelper", true);

        /// <summary>
        /// Returns false and leaves realValue null when a special parser rejects the text, when the
        /// stripped text is not a number, or when GetFunctionValue fails.
        /// </summary>
        internal static bool TryParseRealValue(
            this string text,
            RealPrepareEventArgs prepareArgs,
            out RealValueEventArgs realValue) {
            realValue = null;
            double? parsedValue = null;
            // Only ParseFrequency changes the multiplier, and the generic parse below is the only
            // step that applies it.
            double multiplier = 1;

            switch (prepareArgs.DisplayAs) {
            case DisplayAs.DisplayBalance:
                // The balance range here matches the -1 to 1 range the display helper uses for L
                // and R.
                if (!ParseBalance(text,
                        -1D, +1D,
                        out parsedValue)) return false;
                break;

            case DisplayAs.DisplayBalanceFB:
                if (!ParseBalance(text,
                        0D, +1D,
                        out parsedValue)) return false;
                break;

            case DisplayAs.VUbridge:
                // ParseRatio returns true with no value when the text has no colon, so a plain
                // number falls through to the generic parse.
                if (!ParseRatio(
                    text,
                    out parsedValue)) return false;
                break;

            case DisplayAs.Hz:
                // Off yields a travel bound directly. Any other text yields no value here, only a
                // multiplier for the generic parse.
                if (!ParseFrequency(
                    text,
                    prepareArgs,
                    out parsedValue,
                    ref multiplier)) return false;
                break;

            case DisplayAs.GaindB:
                if (string.Equals(
                        text,
                        "Off",
                        StringComparison.OrdinalIgnoreCase)) {
                    // Off becomes -10000, well below the -85 threshold at which the display shows
                    // Off.
                    parsedValue = -10000D;
                }
                break;
            }

            // See if they're saying INF (or -INF)
            if (!parsedValue.HasValue) {
                // Infinite ratios use a pseudo infinity instead of a real one.
                var isInfiniteRatio = prepareArgs.DisplayAs == DisplayAs.InfiniteRatio;

                // Positive infinity is tried when TravelMax is infinite or, for an infinite ratio,
                // above 1e11. A match on an infinite ratio is then replaced by 1e12.
                if (double.IsPositiveInfinity(prepareArgs.TravelMax) ||
                    (isInfiniteRatio && prepareArgs.TravelMax > 1e11)) {
                    parsedValue = MatchInfinity(double.PositiveInfinity, text);
                    if (isInfiniteRatio && parsedValue != null)
                        parsedValue = 1e12;
                }
                // When both bounds are infinite this check runs second and only when the positive
                // form did not match.
                if (!parsedValue.HasValue && (double.IsNegativeInfinity(prepareArgs.TravelMin) ||
                    (isInfiniteRatio && prepareArgs.TravelMin < -1e11))) {
                    parsedValue = MatchInfinity(double.NegativeInfinity, text);
                    if (isInfiniteRatio && parsedValue != null)
                        parsedValue = -1e12;
                }
            }

            // Try to parse whatever they entered
            if (!parsedValue.HasValue) {
                // Strip any extra stuff
                var strippedText = Regex.Replace(
                    text.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, "."),
                    "[^.0-9-]",
                    "");
                // The culture's decimal separator was turned into a dot and then everything except
                // digits, dots and minus signs was removed. So in a culture that uses comma
                // grouping, "1,000" parses as 1000, and "1.5k" with the kHz multiplier gives 1500.
                try {
                    // The culture's decimal separator became a dot above, and the dot is parsed
                    // invariant, so a comma decimal separator works here too.
                    parsedValue = double.Parse(strippedText, System.Globalization.CultureInfo.InvariantCulture) * multiplier;
                } catch (FormatException) {
                    return false;
                }
            }

            // Now respect the DisplayAs. If present, they get to decide what the real value is
            if (parsedValue.HasValue) {
                double actualValue;
                // The value is created only when GetFunctionValue accepts the parsed number for
                // these display units.
                if (prepareArgs.DisplayAs.GetFunctionValue(
                    parsedValue.Value,
                    prepareArgs.DisplayUnits,
                    out actualValue)) {
                    realValue = new RealValueEventArgs(actualValue);
                }
            }

            return realValue != null;
        }

        /// <summary>
        /// Returns the suggested value if the text starts with its text form.
        /// </summary>
        /// <param name="suggestedValue"> A valid normalized value.</param>
        /// <param name="text">The entered text.</param>
        /// <returns>The suggested value, or null if the text does not match.</returns>
        private static double? MatchInfinity(double suggestedValue, string text) {
            // The prefix test ignores case and accepts trailing text, and it compares against the
            // current culture's text for infinity.
            var suggestedText = suggestedValue.ToString();
            if (text.StartsWith(suggestedText, StringComparison.InvariantCultureIgnoreCase)) {
                return suggestedValue;
            }

            return null;
        }

        private static bool ParseBalance(string text,
            double minimum,
            double maximum,
            out double? valueFound) {
            valueFound = null;
            // Only the text before the slash is read. That first number is the left share, so
            // "L75/25R" in the range -1 to 1 gives 1 + (-2)(0.75) = -0.5.
            var slashIndex = text.IndexOf('/');
            var firstPart = slashIndex == -1
                ? text
                : text.Substring(0, slashIndex);
            var strippedText = Regex.Replace(
                firstPart,
                "[^.0-9]",
                "");
            try {
                // This parse uses the current culture, unlike the invariant parse in
                // TryParseRealValue, and the strip removes minus signs.
                var percentage = double.Parse(strippedText);
                valueFound = maximum + (minimum - maximum) * (percentage / 100.0D);
            } catch (FormatException) { return false; }
            return true;
        }

        private static bool ParseRatio(string text, out double? valueFound) {
            valueFound = null;
            var colonIndex = text.IndexOf(':');
            // With no colon the text is not treated as a ratio; it returns success with no value
            // so the caller tries other forms.
            if (colonIndex == -1)
                return true;
            var firstPart = text.Substring(0, colonIndex);
            var secondPart = text.Remove(0, colonIndex + 1);
            try {
                var num1 = double.Parse(firstPart);
                var num2 = double.Parse(secondPart);
                // For example, 70:30 gives 30, while 0:0 gives NaN and is rejected.
                valueFound = 100.0D * num2 / (num1 + num2);
                if (double.IsNaN(valueFound.Value))
                    return false;
            } catch (FormatException) {
                return false;
            }
            return true;
        }

        private static bool ParseFrequency(string text, RealPrepareEventArgs prepareArgs, out double? valueFound, ref double multiplier) {
            if (string.Equals(
                    text,
                    "Off",
                    StringComparison.OrdinalIgnoreCase)) {
                // Off picks whichever travel end lies beyond the scaled range, lower end first. If
                // neither does, the text is rejected.
                if (prepareArgs.TravelMin < prepareArgs.ScaledMin) {
                    valueFound = prepareArgs.TravelMin;
                } else if (prepareArgs.TravelMax > prepareArgs.ScaledMax) {
                    valueFound = prepareArgs.TravelMax;
                } else {
                    valueFound = null;
                    return false;
                }
            } else {
                // Any k anywhere in the text, in either case, scales the number by 1000; the
                // number itself is left for the generic parse.
                if (text.ToLower().Contains("k")) {
                    multiplier = 1000;
                }
                valueFound = null;
            }
            return true;
        }
    }
}
