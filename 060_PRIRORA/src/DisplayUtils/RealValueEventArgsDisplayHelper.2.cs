/*
 * Turns the number carried by a real value event into display text, picking a format from the
 * DisplayAs kind and DisplayUnits given in the prepare arguments. ToDisplayText chooses the value,
 * converts it with GetDisplayValue, then dispatches on DisplayAs to small helpers that each build
 * a ValueDisplayText holding text, a units suffix and a units label. The fixed, integer and
 * percent helpers are reused by the more specific ones. One shared tracer logs failed conversions
 * and units a helper cannot handle.
 */
using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Helper class for converting RealValueEventArgs into a form that is printable on the UI.
    /// </summary>
    internal static class RealValueEventArgsDisplayHelper
    {
        /// <summary>
        /// ToDisplayText returns this text when GetDisplayValue fails, whatever the DisplayAs kind.
        /// </summary>
        public const string InvalidText = "????";

        /// <summary>
        /// One trace source shared by every method here; it logs failed conversions and unsupported
        /// units at error level.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RealValueEventArgsDisplayHelper");

        /// <summary>
        /// Registers a handler that is called when the display conversions change.
        /// </summary>
        public static void RegisterConversionChangedCallback(EventHandler handler)
        {
            // Only forwards the handler; the callback list itself is kept by
            // DisplayAsUnitsConverterExtensions.
            DisplayAsUnitsConverterExtensions.RegisterConversionChangedCallback(handler);
        }

        /// <summary>
        /// The kind and units come from prepareArgs; maxCharacters matters only for the NoUnits
        /// balance formats, where a small budget selects the short text.
        /// </summary>
        internal static ValueDisplayText ToDisplayText(this RealValueEventArgs args, RealPrepareEventArgs prepareArgs, int? maxCharacters = null)
        {
            var displayAs = prepareArgs.DisplayAs;
            var displayUnits = prepareArgs.DisplayUnits;
            double value;
            // Display arguments carry an EffectiveValue that is formatted in place of RealValue;
            // other arguments fall back to RealValue.
            var displayArgs = args as DisplayRealValueEventArgs;
            if (displayArgs != null)
            {
                value = displayArgs.EffectiveValue;
            }
            else
            {
                value = args.RealValue;
            }

            // Get the display value and display units of the real value event args
            if (!displayAs.GetDisplayValue(value, displayUnits, out double displayValue))
            {
                // After a failed conversion nothing is formatted: the error is traced and the
                // placeholder text is returned.
                Tracer.TraceEvent(TraceEventType.Error, 0, "RealDisplayString() failed to convert {0} into {1}", displayAs, displayUnits);
                return new ValueDisplayText(InvalidText);
            }
            // Most cases format the unconverted value; only Time, Delay, Quality,
            // OnOff_DisplayOff, PseudoInfinite, NumberedListWithNone and the default case use the
            // converted displayValue, so a units conversion changes only those.
            switch (displayAs)
            {
                case DisplayAs.LinearGain:
                    // Gains below -85 read Off; for example -90.0 gives Off while -85.0 gives
                    // -85.00 with dB.
                    return (value < -85.0) ? new ValueDisplayText("Off") : value.FormatFixed("dB");
                case DisplayAs.LinearGain_dBu:
                    return value.FormatFixed("dBu");
                case DisplayAs.LinearGain_dBSPL:
                    // One decimal instead of FormatFixed's two, so 94 shows as 94.0.
                    return new ValueDisplayText(value.ToString("F1")) { UnitsSuffix = "dBSPL", Units = "dBSPL" };
                case DisplayAs.LinearGain_dBFS:
                    return value.FormatFixed("dBFS");
                case DisplayAs.FilterFrequency:
                    // Values outside ScaledMin..ScaledMax read Off, and the parse helper maps Off
                    // back to a travel end beyond that scaled range, so both helpers depend on the
                    // same bounds.
                    return (value < prepareArgs.ScaledMin || value > prepareArgs.ScaledMax) ? new ValueDisplayText("Off") : value.FormatFrequency(prepareArgs.TravelMax);
                case DisplayAs.Time:
                    // Time and Delay pass the display units on so the helper can choose decimals
                    // and suffix.
                    return displayValue.FormatTime(displayUnits);            
                case DisplayAs.Percent:
                    return value.FormatPercent();
                case DisplayAs.HighVsLow_Percentage_Audio:
                    return value.FormatHighVsLow();
                case DisplayAs.BalancePercentageLeft:
                case DisplayAs.HighFrequencyBalance:
                case DisplayAs.LowFrequencyBalance:
                    return value.FormatPercent();
                case DisplayAs.BalancePercentageBoth:
                    return value.FormatPercent();
                case DisplayAs.BalancePercentageLeft_NoUnits:
                    // Each NoUnits balance passes its own value range and side letters; for L/R
                    // the value runs from -1, shown as L100/0R, to 1, shown as L0/100R.
                    return value.FormatBalance(-1.0, 1.0, 'L', 'R', maxCharacters);
                case DisplayAs.HighFrequencyBalance_NoUnits:
                    return value.FormatBalance(0.0, 1.0, 'F', 'R', maxCharacters);
                case DisplayAs.LowFrequencyBalance_NoUnits:
                    return value.FormatBalance(0.0, 1.0, 'B', 'T', maxCharacters);
                case DisplayAs.SpeedMetersPerSecond:
                    return value.FormatFixed("m/s");
                case DisplayAs.Delay:
                    return displayValue.FormatDelay(displayUnits);
                case DisplayAs.Quality:
                case DisplayAs.OnOff_DisplayOff:
                    // Quality and OnOff_DisplayOff show the converted value rounded to a whole
                    // number with no units.
                    return displayValue.FormatInteger();
                case DisplayAs.MicSensitivity:
                    // The format 0.### keeps up to three decimals and drops trailing zeros, so
                    // 12.50 shows as 12.5.
                    return new ValueDisplayText(value.ToString("0.###")) { UnitsSuffix = "mV/Pa", Units = "mV/Pa" };
                case DisplayAs.PseudoInfinite:
                    return RealValueConstants.MapPseudoInfinityToInfinity(displayValue).FormatFixed();
                case DisplayAs.AutoPan_Beats:
                case DisplayAs.AutoPan_Beats_Triplets:
                    // Beat based auto pan values show no text and no units at all.
                    return new ValueDisplayText(string.Empty) { Units = string.Empty, UnitsSuffix = string.Empty };
                case DisplayAs.Semitones:
                    return value.FormatFixed("stn");
                case DisplayAs.TempoBpm:
                    return value.FormatFixed("BPM");
                case DisplayAs.Loudness:
                    // Loudness passes the display units through so the suffix follows them.
                    return value.FormatLoudness(displayUnits);
                case DisplayAs.DecayTime20dB_per_ms:
                    return value.FormatFixed("ms/20dB");
                case DisplayAs.TruePeakDecibels:
                    return value.FormatFixed("dBTP");
                case DisplayAs.Meters:
                    return value.FormatFixed("m");
                case DisplayAs.Autopan_Steps:
                    return value.FormatAutoPanSteps();
                case DisplayAs.NumberedListWithNone:
                    // Rounded to an integer first; 1 shows as None and any other number as itself,
                    // for example 3 shows as 3. The parse helper maps None back to 1.
                    int number = Convert.ToInt32(displayValue);
                    return new ValueDisplayText((number == 1) ? "None" : number.ToString());
                case DisplayAs.DegreesLeftSide:
                    return value.FormatDegrees();
                case DisplayAs.DegreesRightSide:
                    return value.FormatDegrees();
                case DisplayAs.SurroundToggle010:
                    return value.FormatPercent();
                case DisplayAs.Frames:
                    // Frames are rounded to a whole number and get a space before the Fr suffix.
                    return value.FormatInteger("Fr");
                default:
                    // Kinds not listed show the converted value with two decimals and an empty
                    // units label.
                    return displayValue.FormatFixed();
            }
        }

        /// <summary>
        /// F2 formats with two decimals in the current culture, and the same units string fills
        /// both suffix and label; 3.14159 with dB gives 3.14 and dB.
        /// </summary>
        internal static ValueDisplayText FormatFixed(this double value, string units = "")
        {
            return new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = units, Units = units };
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer with halves going to even, so 2.5 gives 2
        /// and 3.5 gives 4. A space goes before a non empty suffix when separateWithSpace is set,
        /// while Units keeps the bare string.
        /// </summary>
        internal static ValueDisplayText FormatInteger(this double value, string units = "", bool separateWithSpace = true)
        {
            return new ValueDisplayText(Convert.ToInt32(value).ToString())
            {
                UnitsSuffix = ((units.Length > 0 && separateWithSpace) ? " " + units : units),
                Units = units
            };
        }

        internal static ValueDisplayText FormatPercent(this double value)
        {
            return value.FormatFixed("%");
        }

        internal static ValueDisplayText FormatDegrees(this double value)
        {
            return value.FormatFixed("°");
        }

        /// <summary>
        /// The number after the colon is the rounded value and the one before it is its complement
        /// to 100; a value of 30 gives 70:30.
        /// </summary>
        private static ValueDisplayText FormatHighVsLow(this double value)
        {
            int second = Convert.ToInt32(value);
            int first = 100 - second;
            return new ValueDisplayText(new StringBuilder().Append(first).Append(":").Append(second).ToString());
        }

        private static ValueDisplayText FormatBalance(this double value, double minValue, double maxValue, char minSide, char maxSide, int? maxCharacters)
        {
            // maxPercent is the value's position within minValue..maxValue as a rounded percentage
            // and minPercent its complement; with -1..1 a value of -0.5 gives maxPercent 25 and
            // minPercent 75.
            int maxPercent = Convert.ToInt32(100.0 * (value - minValue) / (maxValue - minValue));
            int minPercent = 100 - maxPercent;
            string text;

            // Below seven allowed characters a short form names only the larger side: with -1..1,
            // -0.5 gives L75, 0.5 gives 75R and 0 gives L><R.
            if (maxCharacters.HasValue && maxCharacters.Value < 7)
            {
                if (minPercent > 50)
                {
                    text = new StringBuilder().Append(minSide).Append(minPercent).ToString();
                }
                else if (minPercent < 50)
                {
                    text = new StringBuilder().Append(maxPercent).Append(maxSide).ToString();
                }
                else
                {
                    // An even split shows both side letters facing each other.
                    text = minSide.ToString() + "><" + maxSide.ToString();
                }
            }
            else
            {
                // The full form lists the min side first, so -0.5 with L/R gives L75/25R.
                text = new StringBuilder().Append(minSide).Append(minPercent).Append("/").Append(maxPercent).Append(maxSide).ToString();
            }

            return new ValueDisplayText(text);
        }

        private static ValueDisplayText FormatFrequency(this double frequency, double travelMax)
        {
            // Display a frequency (hz or khz)
            var displayText = default(ValueDisplayText);
            // From 1000 upward the value is shown in kHz with two decimals, so 2500 gives 2.50
            // kHz.
            if (frequency >= 1000.0)
            {
                displayText = new ValueDisplayText((frequency / 1000.0).ToString("F2"))
                {
                    UnitsSuffix = "kHz"
                };
            }
            else
            {
                // Below 1000 the decimals depend on the travel maximum: none above 100, one above
                // 10, otherwise two; with travelMax 20000 a value of 440 shows as 440.
                string format = travelMax > 10.0 ? (travelMax > 100.0 ? "F0" : "F1") : "F2";
                displayText = new ValueDisplayText(frequency.ToString(format))
                {
                    UnitsSuffix = "Hz"
                };
            }
            // Units is copied from the chosen suffix so both read Hz or both read kHz.
            displayText.Units = displayText.UnitsSuffix;
            return displayText;
        }

        /// <summary>
        /// Formats an already converted delay; each unit has its own number of decimals and its own
        /// suffix.
        /// </summary>
        private static ValueDisplayText FormatDelay(this double delay, DisplayUnits units)
        {
            ValueDisplayText displayText;
            switch (units)
            {
                default:
                    // Units not listed are traced as an error and shown with the culture's default
                    // decimals and no suffix set; placing default first in the switch does not
                    // change which case matches.
                    Tracer.TraceEvent(TraceEventType.Error, 0, "DelayDisplayString(): Don't know how to display as {0}", units);
                    displayText = new ValueDisplayText(delay.ToString("F"));
                    break;

                case DisplayUnits.Default:
                    // Default units show the delay rounded to a whole number without a suffix.
                    displayText = new ValueDisplayText(Convert.ToInt32(delay).ToString());
                    break;

                case DisplayUnits.Seconds:
                    displayText = new ValueDisplayText(delay.ToString("F4")) { UnitsSuffix = "s" };
                    break;

                case DisplayUnits.Milliseconds:
                    displayText = new ValueDisplayText(delay.ToString("F3")) { UnitsSuffix = "ms" };
                    break;

                case DisplayUnits.Frames:
                    displayText = new ValueDisplayText(delay.ToString("F2")) { UnitsSuffix = "Fr" };
                    break;

                case DisplayUnits.Meters:
                    displayText = new ValueDisplayText(delay.ToString("F2")) { UnitsSuffix = "m" };
                    break;

                case DisplayUnits.Centimeters:
                    displayText = new ValueDisplayText(delay.ToString("F2")) { UnitsSuffix = "cm" };
                    break;

                case DisplayUnits.Feet:
                    displayText = new ValueDisplayText(delay.ToString("F2")) { UnitsSuffix = "ft" };
                    break;

                case DisplayUnits.Inches:
                    displayText = new ValueDisplayText(delay.ToString("F2")) { UnitsSuffix = "in" };
                    break;
            }
            // Whatever branch ran, Units ends up equal to the suffix it set.
            displayText.Units = displayText.UnitsSuffix;
            return displayText;
        }

        /// <summary>
        /// Given a double and a display units, formats time appropriately for display
        /// </summary>
        /// <param name="time">Time</param>
        /// <param name="units">Which units are <paramref name="time"/> in?.</param>
        /// <returns>Formatted string</returns>
        private static ValueDisplayText FormatTime(this double time, DisplayUnits units)
        {
            ValueDisplayText displayText;
            // Default units reuse FormatFixed with ms; BPM and minutes are whole numbers with a
            // spaced suffix, seconds are whole numbers, and Hz uses three decimals.
            switch (units)
            {
                case DisplayUnits.Default:
                    displayText = time.FormatFixed("ms");
                    break;

                case DisplayUnits.BeatsPerMinute:
                    displayText = new ValueDisplayText(time.ToString("F0")) { UnitsSuffix = "BPM", SeparateUnitsWithSpace = true };
                    break;

                case DisplayUnits.Hertz:
                    displayText = new ValueDisplayText(time.ToString("F3")) { UnitsSuffix = "Hz" };
                    break;

                case DisplayUnits.Seconds:
                    displayText = new ValueDisplayText(time.ToString("F0")) { UnitsSuffix = "s" };
                    break;

                case DisplayUnits.Minutes:
                    displayText = new ValueDisplayText(time.ToString("F0")) { UnitsSuffix = "min", SeparateUnitsWithSpace = true };
                    break;

                default:
                    Tracer.TraceEvent(TraceEventType.Error, 0, "TimeDisplayString(): Don't know how to display as {0}", units);
                    displayText = new ValueDisplayText(time.ToString("F"));
                    break;
            }
            // For the Default case this writes back the ms that FormatFixed already put in both
            // fields, so nothing changes there.
            displayText.Units = displayText.UnitsSuffix;
            return displayText;
        }

        private static ValueDisplayText FormatLoudness(this double loudness, DisplayUnits units)
        {
            // Picks the loudness suffix from the units; any other units give two decimals with an
            // empty suffix.
            switch (units)
            {
                case DisplayUnits.LKFS:
                    return loudness.FormatFixed("LKFS");
                case DisplayUnits.LUFS:
                    return loudness.FormatFixed("LUFS");
                case DisplayUnits.LK:
                    return loudness.FormatFixed("LK");
                case DisplayUnits.LU:
                    return loudness.FormatFixed("LU");
                default:
                    return loudness.FormatFixed();
            }
        }

        private static ValueDisplayText FormatAutoPanSteps(this double steps)
        {
            // The cast truncates toward zero before the infinity test while the text rounds with
            // F0, so 3.7 is tested as 3 and shown as 4. The parse helper maps Infinity back to
            // int.MaxValue.
            if (FXConstants.AutoPanLfoStepsIsConsideredInfinite((int)steps))
            {
                return new ValueDisplayText("Infinity");
            }
            return new ValueDisplayText(steps.ToString("F0"));
        }
    }
}
