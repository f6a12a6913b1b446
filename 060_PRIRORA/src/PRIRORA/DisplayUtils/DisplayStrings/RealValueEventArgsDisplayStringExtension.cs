/*
 * Turns a real-valued parameter into display text with units, choosing the layout from the
 * DisplayAs and DisplayUnits carried by the prepare arguments. RealDisplayString is the entry
 * point: it picks either the raw or the effective value, asks GetDisplayValue for a converted
 * value, and then switches to a per-kind formatter. Most of those formatters end in
 * DecimalDisplayString. Several branches read global Options flags, so the same value can render
 * differently when those flags change. RegisterDisplayStringChangedCallback lets callers learn
 * when a conversion change should trigger a redraw. Numbers are formatted with the current
 * culture.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.Severity;

namespace PRIRORA.DisplayUtils.DisplayStrings
{
    public static class RealValueEventArgsDisplayStringExtension
    {
        /// <summary>
        /// Returned as the whole text when GetDisplayValue reports failure, so a bad conversion
        /// shows a visible placeholder instead of throwing.
        /// </summary>
        public const string ErrorString = "????";

        /// <summary>
        /// Shared by RealDisplayString, DelayDisplayString and TimeDisplayString to log error-level
        /// events for failed conversions or unhandled units.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RealValueEventArgsDisplayHelper");

        /// <summary>
        /// Register to be notified when the conversion is changed.
        /// </summary>
        /// <param name="onDisplayStringChanged">Handler invoked when the conversion changes.</param>
        public static void RegisterDisplayStringChangedCallback(EventHandler onDisplayStringChanged)
        {
            // Subscribes to a static event, so the handler stays referenced until it is removed
            // from DisplayAsUnitsConverterExtensions.ConversionChanged.
            DisplayAsUnitsConverterExtensions.ConversionChanged += onDisplayStringChanged;
        }

        /// <summary>
        /// Returns a ValueDisplayText whose text and Units depend on the DisplayAs case. Some cases
        /// format realValue and others format the converted displayValue. The optional character
        /// limits only affect the pan cases.
        /// </summary>
        public static ValueDisplayText RealDisplayString(this RealValueEventArgs realValueEventArgs, RealPrepareEventArgs prepareEventArgs, int? desiredMaxChars = null, int? desiredMaxCharsExcludingUnits = null, bool displaySuitableForInputDesired = false)
        {
            ValueDisplayText displayString;
            // The combined character limit is computed once but is read only by the pan branches
            // below.
            var newMaxChars = ValueDisplayStringGenerator.GetDesiredMaxCharsWhenNoUnits(desiredMaxChars, desiredMaxCharsExcludingUnits);
            DisplayAs displayAs = prepareEventArgs.DisplayAs;
            DisplayUnits displayUnits = prepareEventArgs.DisplayUnits;
            // Input-ready text, or any args that are not DisplayRealValueEventArgs, use RealValue.
            // Otherwise EffectiveValue is shown. For example, a DisplayRealValueEventArgs
            // formatted for display, not input, shows its effective value.
            double realValue = displaySuitableForInputDesired || !(realValueEventArgs is DisplayRealValueEventArgs displayRealValueEventArgs) ? realValueEventArgs.RealValue : displayRealValueEventArgs.EffectiveValue;
            // GetDisplayValue must succeed for every case, even though only the Time, Delay,
            // IntReal, RealWithPseudoInfinity and default branches use its displayValue output.
            if (!displayAs.GetDisplayValue(realValue, displayUnits, out var displayValue))
            {
                displayString = new ValueDisplayText(ErrorString);
                traceSource.TraceEvent(TraceEventType.Error, 0, "RealDisplayString() failed to convert {0} into {1}", displayAs, displayUnits);
                return displayString;
            }

            switch (displayAs)
            {
                case DisplayAs.DisplayAsGain:
                    // Values below -85 show "Off" rather than a number. Otherwise the option
                    // selects 1 or 2 decimal places, so -6.25 shows "-6.3" or "-6.25" with the dB
                    // suffix.
                    displayString = realValue < -85.0 ? new ValueDisplayText("Off") : DecimalDisplayString(realValue, "dB", Options.Options.SingleDecimalPlaceGainDisplay ? new int?(1) : 2);
                    break;

                case DisplayAs.DisplayAsGainWithoutOff:
                    displayString = DecimalDisplayString(realValue, "dB");
                    break;

                case DisplayAs.DisplayAsAnalogueLevel:
                    displayString = DecimalDisplayString(realValue, "dBu");
                    break;

                case DisplayAs.DisplayAsFenledex:
                    // Always one decimal place with no rounding step first, unlike
                    // DecimalDisplayString. Units and suffix are set together.
                    displayString = new ValueDisplayText(realValue.ToString("F1", CultureInfo.CurrentCulture)) { UnitsSuffix = "dBSPL", Units = "dBSPL" };
                    break;

                case DisplayAs.DisplayAsDbFS:
                    displayString = DecimalDisplayString(realValue, "dBFS");
                    break;

                case DisplayAs.DisplayAsFreq:
                case DisplayAs.DisplayAsFreqKHz:
                    // Range is checked against ScaledMin and ScaledMax on the unscaled value,
                    // before FrequencyDisplayString applies any kHz multiplication.
                    if (realValue < prepareEventArgs.ScaledMin || realValue > prepareEventArgs.ScaledMax)
                    {
                        displayString = new ValueDisplayText(DisplayStringConstants.FreqOffString);
                        break;
                    }
                    // TravelMax is passed only to choose the number of decimal places for Hz
                    // output.
                    displayString = FrequencyDisplayString(realValue, prepareEventArgs.TravelMax, displayAs);
                    break;

                case DisplayAs.DisplayAsTime:
                case DisplayAs.DisplayAsTimeSeconds:
                    // Uses the converted displayValue, because the units chosen by GetDisplayValue
                    // decide the layout inside TimeDisplayString.
                    displayString = TimeDisplayString(displayValue, displayUnits, displayAs, true);
                    break;

                case DisplayAs.DisplayAsPercent:
                    // Uses the same decimal formatting as other values, with a "%" suffix, so
                    // 12.345 shows "12.35" when two places apply.
                    displayString = PercentDisplayString(realValue);
                    break;

                case DisplayAs.DisplayAsPercentRatio:
                    // Renders a complementary pair, so 30 becomes "70:30".
                    displayString = RatioDisplayString(realValue);
                    break;

                case DisplayAs.DisplayAsPanLeftRight:
                    // Left/right spans -1 to 1 and has a centre character 'C'. The front/rear and
                    // bottom/top cases below span 0 to 1 and pass no centre character.
                    displayString = PanDisplayString(realValue, -1, 1, 'L', 'R', 'C', newMaxChars);
                    break;

                case DisplayAs.DisplayAsPanFrontRear:
                    displayString = PanDisplayString(realValue, 0.0, 1.0, 'F', 'R', null, newMaxChars);
                    break;

                case DisplayAs.DisplayAsPanBottomTop:
                    displayString = PanDisplayString(realValue, 0.0, 1.0, 'B', 'T', null, newMaxChars);
                    break;

                case DisplayAs.DisplayAsSpeed:
                    // Speed, BPM and distance pass mapPseudoInfinity so DecimalDisplayString first
                    // runs the value through RealValueConstants.MapPseudoInfinityToInfinity.
                    displayString = DecimalDisplayString(realValue, "m/s", mapPseudoInfinity: true);
                    break;

                case DisplayAs.DisplayAsDelay:
                    displayString = DelayDisplayString(displayValue, displayUnits, true);
                    break;

                case DisplayAs.DisplayAsIntReal:
                    // Convert.ToInt32 rounds halves to even, so a displayValue of 2.5 shows "2"
                    // and 3.5 shows "4".
                    displayString = IntegerDisplayString(displayValue);
                    break;

                case DisplayAs.DisplayAsMicSensitivity:
                    // The "0.###" format gives up to three decimals and drops trailing zeros, so
                    // 12.5 shows "12.5" and 3.14159 shows "3.142".
                    displayString = new ValueDisplayText(realValue.ToString("0.###", CultureInfo.CurrentCulture)) { UnitsSuffix = "mV/Pa", Units = "mV/Pa" };
                    break;

                case DisplayAs.DisplayAsRealWithPseudoInfinity:
                    displayString = DecimalDisplayString(displayValue, mapPseudoInfinity: true);
                    break;

                case DisplayAs.DisplayAsNothing:
                case DisplayAs.DisplayAsBlankReal:
                    // Both cases produce empty text, units and suffix, so the control shows
                    // nothing without an error.
                    displayString = new ValueDisplayText(string.Empty) { Units = string.Empty, UnitsSuffix = string.Empty };
                    break;

                case DisplayAs.DisplayAsSemitonePitchInterval:
                    displayString = DecimalDisplayString(realValue, "stn");
                    break;

                case DisplayAs.DisplayAsBpm:
                    displayString = DecimalDisplayString(realValue, "BPM", mapPseudoInfinity: true);
                    break;

                case DisplayAs.DisplayAsLoudness:
                    // Loudness picks its suffix from displayUnits rather than from DisplayAs.
                    displayString = LoudnessDisplayString(realValue, displayUnits);
                    break;

                case DisplayAs.DisplayAsTruePeakLevel:
                    displayString = DecimalDisplayString(realValue, "dBTP");
                    break;

                case DisplayAs.DisplayAsDistance:
                    displayString = DecimalDisplayString(realValue, "m", mapPseudoInfinity: true);
                    break;

                case DisplayAs.DisplayAsAutoPanNumberOfSteps:
                    // Whole-step counts are shown, or "Infinity" once FXConstants treats the count
                    // as infinite.
                    displayString = AutoPanLfoStepsDisplayString(realValue);
                    break;

                case DisplayAs.DisplayAsAngle:
                    displayString = AngleDisplayString(realValue);
                    break;

                case DisplayAs.DisplayAsNumFrames:
                    // Frame counts round to a whole number with an "Fr" suffix separated by a
                    // space.
                    displayString = IntegerDisplayString(realValue, "Fr");
                    break;

                case DisplayAs.DisplayAsRatio:
                    // Anything above ScaledMax is shown as the infinite-ratio string with a ":1"
                    // suffix instead of a number.
                    if (realValue > prepareEventArgs.ScaledMax)
                    {
                        displayString = new ValueDisplayText(DisplayStringConstants.InfiniteRatioString) { UnitsSuffix = ":1", Units = ":1" };
                    }
                    else
                    {
                        // With plugin matching on, one place is used below 20 and none from 20 up.
                        // Otherwise two places are used below 10 and one from 10 up. So 4 shows
                        // "4.00" and 25 shows "25.0" when plugin matching is off.
                        int significantDigits = Options.Options.PluginMatchingTextValueDisplay ? realValue < 20 ? 1 : 0 : realValue < 10 ? 2 : 1;
                        displayString = DecimalDisplayString(realValue, ":1", significantDigits);
                    }

                    break;

                case DisplayAs.DisplayAsBalance:
                    displayString = PatternDisplayString(realValue, prepareEventArgs);
                    break;

                default:
                    // Unlisted kinds fall back to the converted displayValue with default decimal
                    // places and no units.
                    displayString = DecimalDisplayString(displayValue);
                    break;
            }

            return displayString;
        }

        /// <summary>
        /// Produces L, C, R or a signed whole number. The comparisons use exact equality, so only
        /// values exactly at TravelMin, zero or TravelMax get letters.
        /// </summary>
        private static ValueDisplayText PatternDisplayString(double value, RealPrepareEventArgs prepareEventArgs)
        {
            string valueString;
            // TravelMin is tested first, so if TravelMin were 0 the result would be "L" rather
            // than "C".
            if (value == prepareEventArgs.TravelMin)
            {
                valueString = "L";
            }
            else if (value == 0)
            {
                valueString = "C";
            }
            else if (value == prepareEventArgs.TravelMax)
            {
                valueString = "R";
            }
            else
            {
                // The cast truncates toward zero, so 12.7 shows "+12" and -3.4 shows "-3".
                // Negative numbers carry their own minus sign.
                valueString = (value > 0 ? "+" : string.Empty) + ((int)value).ToString();
            }

            return new ValueDisplayText(valueString);
        }

        /// <summary>
        /// Formats a value with a fixed number of decimal places in the current culture.
        /// </summary>
        /// <param name="desiredDigits">desired number of decimal places; when null, the display options decide.</param>
        /// <param name="value">The value to format.</param>
        /// <param name="unitsSuffix">units appendage</param>
        /// <param name="mapPseudoInfinity">maps the pseudo infinity value to infinity before formatting</param>
        /// <returns>The formatted value with its units.</returns>
        internal static ValueDisplayText DecimalDisplayString(double value, string unitsSuffix = "", int? desiredDigits = null, bool mapPseudoInfinity = false)
        {
            // Runs before rounding, so a mapped infinity passes through Math.Round unchanged.
            if (mapPseudoInfinity)
            {
                value = RealValueConstants.MapPseudoInfinityToInfinity(value);
            }

            // With no explicit digit count, the plugin-matching option picks one place and its
            // absence picks two. Math.Round accepts only 0 to 15 digits.
            var sigplaces = desiredDigits ?? (Options.Options.PluginMatchingTextValueDisplay ? 1 : 2);

            // Rounding first turns tiny negatives such as -0.001 at two places into negative zero,
            // which the next line clears, so the text reads "0.00" with no minus sign.
            value = Math.Round(value, sigplaces);
            value += 0.0; // Send -0.0 to 0.0.

            // The F format uses the same place count as the rounding. For example, 3.14159 with
            // two places gives "3.14". Units and UnitsSuffix are set to the same string.
            return new ValueDisplayText(value.ToString($"F{sigplaces}", CultureInfo.CurrentCulture)) { UnitsSuffix = unitsSuffix, Units = unitsSuffix };
        }

        /// <summary>
        /// Formats a value rounded to a whole number in the current culture.
        /// </summary>
        /// <param name="value">The value to format.</param>
        /// <param name="unitsSuffix">Per documentation.</param>
        /// <param name="separateUnitsWithSpace">Per documentation.</param>
        /// <returns>The whole number with its units.</returns>
        internal static ValueDisplayText IntegerDisplayString(double value, string unitsSuffix = "", bool separateUnitsWithSpace = true)
        {
            // Convert.ToInt32 rounds halves to even and throws OverflowException for NaN, infinity
            // or values outside the int range.
            return new ValueDisplayText(Convert.ToInt32(value).ToString(CultureInfo.CurrentCulture)) { UnitsSuffix = unitsSuffix, Units = unitsSuffix, SeparateUnitsWithSpace = separateUnitsWithSpace };
        }

        /// <summary>
        /// Formats a percentage value with a "%" suffix.
        /// </summary>
        /// <param name="percentValue">The value to format.</param>
        /// <returns>The formatted percentage.</returns>
        public static ValueDisplayText PercentDisplayString(this double percentValue)
        {
            // Takes the decimal-place count from the display options, because no digits are
            // passed.
            return DecimalDisplayString(percentValue, "%");
        }

        public static ValueDisplayText AngleDisplayString(this double degreesValue)
        {
            return DecimalDisplayString(degreesValue, "°");
        }

        public static ValueDisplayText GainDisplayString(this double gainValue)
        {
            return DecimalDisplayString(gainValue, "dB");
        }

        private static ValueDisplayText RatioDisplayString(double value)
        {
            var objectValue = Convert.ToInt32(value);
            var complement = 100 - objectValue;
            // Truncation is not used here: 29.6 rounds to 30 and gives "70:30". No units are set
            // on the result.
            return new ValueDisplayText(new StringBuilder().Append(complement).Append(":").Append(objectValue).ToString());
        }

        private static ValueDisplayText PanDisplayString(double value, double min, double max, char minString, char maxString, char? zeroString = null, int? maxChars = null)
        {
            // The single-value layout ignores maxChars. The split layout uses it to choose its
            // short form.
            if (Options.Options.SingleValueTextPanDisplay)
            {
                return SingleValuePanDisplayString(value, min, max, minString, maxString, zeroString, 100.0);
            }

            return SplitPanDisplayString(value, min, max, minString, maxString, maxChars);
        }

        private static ValueDisplayText SplitPanDisplayString(double value, double min, double max, char minString, char maxString, int? maxChars = null)
        {
            // n is the position as a percentage of the way from min to max, and d is its
            // complement. For left/right, -0.5 gives n = Convert.ToInt32(100 × 0.5 / 2) = 25 and d
            // = 75.
            var n = Convert.ToInt32(100.0 * (value - min) / (max - min));
            var d = 100 - n;
            // Below 7 allowed characters, only the dominant side is shown: "L75" for the example
            // above, "25R" when n is 75, and "L><R" at exactly 50/50. With no limit or a wider
            // one, the text is "L75/25R".
            var displayString = maxChars != null && maxChars.Value < 7
                        ? d > 50
                            ? new StringBuilder().Append(minString).Append(d).ToString()
                            : d < 50 ? new StringBuilder().Append(n).Append(maxString).ToString() : $"{minString.ToString()}><{maxString.ToString()}"
                        : new StringBuilder().Append(minString).Append(d).Append("/").Append(n).Append(maxString).ToString();
            return new ValueDisplayText(displayString);
        }

        private static ValueDisplayText SingleValuePanDisplayString(double value, double min, double max, char minString, char maxString, char? zeroString = null, double rangeMax = 100.0)
        {
            // Scales by max alone, so positions are measured from zero. For left/right, the scale
            // is 100, and -0.5 maps to -50 while -1 maps to -100.
            var scale = rangeMax / max;
            var text = string.Empty;
            var position = Convert.ToInt32(scale * value);
            var minPosition = Convert.ToInt32(scale * min);
            var maxPosition = Convert.ToInt32(scale * max);
            // The min and max ends are tested before zero, so for a 0-to-1 range a value of 0
            // matches the min end and shows "F" or "B" even without a centre character.
            if (position == minPosition)
            {
                text = minString.ToString();
            }
            else if (position == maxPosition)
            {
                text = maxString.ToString();
            }
            else if (zeroString != null && position == 0)
            {
                text = zeroString.Value.ToString();
            }
            else
            {
                var stringBuilder = new StringBuilder();
                // A plus sign marks positive positions, so 0.3 on the left/right range shows "+30"
                // and -0.5 shows "-50".
                stringBuilder = position > 0 ? stringBuilder.Append("+") : stringBuilder;
                text = stringBuilder.Append(position).ToString();
            }

            return new ValueDisplayText(text);
        }

        private static ValueDisplayText FrequencyDisplayString(double value, double travelMax, DisplayAs displayAs)
        {
            // DisplayAsFreqKHz values are scaled by 1000 before display, so 1.5 is
            // treated as 1500 Hz. Its travel maximum is scaled the same way, so that the precision
            // choice compares like with like.
            var frequency = displayAs == DisplayAs.DisplayAsFreqKHz ? value * 1000.0 : value;
            // The kHz scaling of travelMax keeps it in the same units as frequency before the
            // precision thresholds are applied.
            var frequencyTravelMax = displayAs == DisplayAs.DisplayAsFreqKHz ? travelMax * 1000.0 : travelMax;
            ValueDisplayText displayString;

            // With constant units, only DisplayAsFreqKHz uses kHz, and plain
            // DisplayAsFreq always uses Hz, even above 1000. Otherwise kHz starts at 1000 Hz, so 2500
            // shows "2.50 kHz".
            if (Options.Options.ConstantUnitsFrequencyDisplay ? displayAs == DisplayAs.DisplayAsFreqKHz : frequency >= 1000.0)
            {
                // Two decimal places in kHz, so 1.5 under DisplayAsFreqKHz becomes 1500 Hz and
                // shows "1.50" kHz. With constant units, 0.5 shows "0.50" kHz.
                displayString = new ValueDisplayText((frequency / 1000.0).ToString("F2", CultureInfo.CurrentCulture)) { UnitsSuffix = "kHz" };
            }
            else
            {
                // Below the kHz switch, plugin matching forces one place. Otherwise precision
                // follows the travel maximum: up to 10 gives two places, up to 100 gives one, and
                // beyond that none. So a 20 to 20000 range shows 440 as "440".
                string format = Options.Options.PluginMatchingTextValueDisplay ? "F1" : frequencyTravelMax <= 10.0 ? "F2" : frequencyTravelMax <= 100.0 ? "F1" : "F0";
                displayString = new ValueDisplayText(frequency.ToString(format, CultureInfo.CurrentCulture)) { UnitsSuffix = "Hz" };
            }

            // Units mirrors the suffix chosen above, so both kHz and Hz results carry consistent
            // unit fields.
            displayString.Units = displayString.UnitsSuffix;
            return displayString;
        }

        /// <summary>
        /// Decimal places depend on the unit: seconds use four, milliseconds three, and the
        /// distance units two. Frames round to a whole number with no suffix.
        /// </summary>
        private static ValueDisplayText DelayDisplayString(double value, DisplayUnits displayUnits, bool mapPseudoInfinity)
        {
            if (mapPseudoInfinity)
            {
                value = RealValueConstants.MapPseudoInfinityToInfinity(value);
            }

            ValueDisplayText displayString;
            switch (displayUnits)
            {
                case DisplayUnits.DisplayUnitsFrames:
                    displayString = new ValueDisplayText(Convert.ToInt32(value).ToString(CultureInfo.CurrentCulture));
                    break;

                case DisplayUnits.DisplayUnitsSeconds:
                    displayString = new ValueDisplayText(value.ToString("F4", CultureInfo.CurrentCulture)) { UnitsSuffix = "s" };
                    break;

                case DisplayUnits.DisplayUnitsMilliseconds:
                    displayString = new ValueDisplayText(value.ToString("F3", CultureInfo.CurrentCulture)) { UnitsSuffix = "ms" };
                    break;

                case DisplayUnits.DisplayUnitsMeters:
                    displayString = new ValueDisplayText(value.ToString("F2", CultureInfo.CurrentCulture)) { UnitsSuffix = "m" };
                    break;

                case DisplayUnits.DisplayUnitsCentimeters:
                    displayString = new ValueDisplayText(value.ToString("F2", CultureInfo.CurrentCulture)) { UnitsSuffix = "cm" };
                    break;

                case DisplayUnits.DisplayUnitsFeet:
                    displayString = new ValueDisplayText(value.ToString("F2", CultureInfo.CurrentCulture)) { UnitsSuffix = "ft" };
                    break;

                case DisplayUnits.DisplayUnitsInches:
                    displayString = new ValueDisplayText(value.ToString("F2", CultureInfo.CurrentCulture)) { UnitsSuffix = "in" };
                    break;

                default:
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DelayDisplayString(): Don't know how to display as {0}", displayUnits);
                    // Unhandled units are logged and formatted with "F", whose place count comes
                    // from the current culture's number format.
                    displayString = new ValueDisplayText(value.ToString("F", CultureInfo.CurrentCulture));
                    break;
            }

            // Copies UnitsSuffix into Units for every branch, including frames and the default,
            // which set no suffix here.
            displayString.Units = displayString.UnitsSuffix;
            return displayString;
        }

        private static ValueDisplayText TimeDisplayString(double value, DisplayUnits displayUnits, DisplayAs displayAs, bool mapPseudoInfinity)
        {
            if (mapPseudoInfinity)
            {
                value = RealValueConstants.MapPseudoInfinityToInfinity(value);
            }

            ValueDisplayText displayString;
            switch (displayUnits)
            {
                // Seconds under plugin matching use two places below 1 and one place otherwise, so
                // 0.5 shows "0.50" and 2.34 shows "2.3". DisplayAsTime always uses "ms" with
                // default places.
                case DisplayUnits.DisplayUnitsUnknown:
                    // Without units, DisplayAsTimeSeconds is shown in "s" and DisplayAsTime in
                    // "ms". With plugin matching, values below
                    // 1 get two places and others one. Otherwise null lets DecimalDisplayString
                    // choose the places.
                    displayString = displayAs == DisplayAs.DisplayAsTimeSeconds
                                    ? DecimalDisplayString(value, "s", desiredDigits: Options.Options.PluginMatchingTextValueDisplay ? value < 1 ? 2 : 1 : (int?)null)
                                    : DecimalDisplayString(value, "ms");
                    break;

                case DisplayUnits.DisplayUnitsBpm:
                    // BPM, seconds and minutes are shown as whole numbers. BPM and minutes put a
                    // space before their suffix.
                    displayString = new ValueDisplayText(value.ToString("F0", CultureInfo.CurrentCulture)) { UnitsSuffix = "BPM", SeparateUnitsWithSpace = true };
                    break;

                case DisplayUnits.DisplayUnitsHz:
                    displayString = new ValueDisplayText(value.ToString("F3", CultureInfo.CurrentCulture)) { UnitsSuffix = "Hz" };
                    break;

                case DisplayUnits.DisplayUnitsSeconds:
                    displayString = new ValueDisplayText(value.ToString("F0", CultureInfo.CurrentCulture)) { UnitsSuffix = "s" };
                    break;

                case DisplayUnits.DisplayUnitsMinutes:
                    displayString = new ValueDisplayText(value.ToString("F0", CultureInfo.CurrentCulture)) { UnitsSuffix = "min", SeparateUnitsWithSpace = true };
                    break;

                default:
                    traceSource.TraceEvent(TraceEventType.Error, 0, "TimeDisplayString(): Don't know how to display as {0}", displayUnits);
                    displayString = new ValueDisplayText(value.ToString("F", CultureInfo.CurrentCulture));
                    break;
            }

            // For the unknown-units branch, this rewrites Units with the suffix
            // DecimalDisplayString already set. For the other branches, it copies the new suffix
            // into Units.
            displayString.Units = displayString.UnitsSuffix;
            return displayString;
        }

        /// <summary>
        /// Each loudness unit maps to its own suffix via DecimalDisplayString. Unrecognised units
        /// get a plain decimal with no units.
        /// </summary>
        private static ValueDisplayText LoudnessDisplayString(double value, DisplayUnits displayUnits)
        {
            ValueDisplayText str;
            switch (displayUnits)
            {
                case DisplayUnits.DisplayUnitsAbsoluteLoudnessK:
                    str = DecimalDisplayString(value, "LKFS");
                    break;

                case DisplayUnits.DisplayUnitsAbsoluteLoudnessU:
                    str = DecimalDisplayString(value, "LUFS");
                    break;

                case DisplayUnits.DisplayUnitsRelativeLoudnessK:
                    str = DecimalDisplayString(value, "LK");
                    break;

                case DisplayUnits.DisplayUnitsRelativeLoudnessU:
                    str = DecimalDisplayString(value, "LU");
                    break;

                default:
                    str = DecimalDisplayString(value);
                    break;
            }

            return str;
        }

        private static ValueDisplayText AutoPanLfoStepsDisplayString(double value)
        {
            // The infinite check receives the value truncated toward zero, while the F0 text below
            // rounds to the nearest whole number.
            if (!FXConstants.AutoPanLfoStepsIsConsideredInfinite((int)value))
            {
                return new ValueDisplayText(value.ToString("F0", CultureInfo.CurrentCulture));
            }

            return new ValueDisplayText("Infinity");
        }

    }
}
