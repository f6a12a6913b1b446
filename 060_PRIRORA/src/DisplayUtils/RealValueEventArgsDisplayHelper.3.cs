/*
 * Turns engine real values into ValueDisplayText for the GUI. ToDisplayText takes EffectiveValue
 * for DisplayRealValueEventArgs and RealValue otherwise, then asks the DisplayAs extension
 * GetDisplayValue for a unit-converted displayValue; on failure it logs and returns "????". It
 * then switches on DisplayAs: some cases format the raw value, others the converted one, and most
 * hand off to the Format helpers, which build the number text and set Units and UnitsSuffix.
 * Several strings made here, such as "Off", "None", "Infinity", mix ratios and kHz values, are
 * matched again by RealValueEventArgsParseHelper.
 */
namespace PRIRORA.DisplayUtils
{
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.Text;

    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Constants;
    using PRIRORA.Severity;

    #endregion

    /// <summary>
    /// Extension methods for the DisplayAs enumeration.
    /// </summary>
    internal static class RealValueEventArgsDisplayHelper
    {
        #region Constants

        /// <summary>
        /// Bogus display value for invalid values. 
        /// </summary>
        public const string InvalidDisplayValue = "????";

        #endregion

        #region Static Fields

        /// <summary>
        /// Trace source for failed conversions in ToDisplayText and for unit values that
        /// FormatDelay and FormatTime have no case for.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource(
            "RealValueEventArgsDisplayHelper");

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Only forwards to DisplayAsUnitsConverterExtensions; this class keeps no state of its own
        /// for the callback.
        /// </summary>
        public static void RegisterConversionChangedCallback(EventHandler callback)
        {
            DisplayAsUnitsConverterExtensions.RegisterConversionChangedCallback(callback);
        }

        /// <summary>
        /// Converts a real value event args from the engine into a string for display on the GUI.
        /// </summary>
        /// <param name="valueArgs">
        /// The real value event args holding the data we wish to display. 
        /// </param>
        /// <param name="prepareArgs">
        /// The real prepare event args. 
        /// </param>
        /// <param name="displayWidth">
        /// The optional width available for the text; small widths give a compact pan text.
        /// </param>
        /// <returns>
        /// The text to display.
        /// </returns>
        internal static ValueDisplayText ToDisplayText(
            this RealValueEventArgs valueArgs, RealPrepareEventArgs prepareArgs, int? displayWidth = null)
        {
            ValueDisplayText displayText;
            DisplayAs displayAs = prepareArgs.DisplayAs;
            DisplayUnits displayUnits = prepareArgs.DisplayUnits;
            double realValue;
            double displayValue;
            // Derived args supply EffectiveValue, which then replaces RealValue for every case
            // below.
            if (valueArgs is DisplayRealValueEventArgs funcArgs)
            {
                realValue = funcArgs.EffectiveValue;
            }
            else
            {
                realValue = valueArgs.RealValue;
            }

            // This conversion runs for every DisplayAs, including cases that later format
            // realValue, so a failed conversion gives "????" even where displayValue would not be
            // used.
            if (!displayAs.GetDisplayValue(realValue, displayUnits, out displayValue))
            {
                displayText = new ValueDisplayText(InvalidDisplayValue);
                Log.TraceEvent(
                    TraceEventType.Error, 0, "RealDisplayString() failed to convert {0} into {1}", displayAs, displayUnits);

                return displayText;
            }

            switch (displayAs)
            {
                case DisplayAs.Decibels:
                    // Values below -85 show "Off", while -85 itself still shows "-85.00" with dB;
                    // the parse helper maps "Off" back to -10000.
                    displayText = realValue < -85.0 ? new ValueDisplayText("Off") : FormatDecimal(realValue, "dB");
                    break;

                case DisplayAs.DecibelsU:
                    displayText = FormatDecimal(realValue, "dBu");
                    break;

                case DisplayAs.DecibelFenledex:
                    // The interpolated literals form one string used for both Units and
                    // UnitsSuffix, and the value gets one decimal instead of FormatDecimal's two.
                    displayText = new ValueDisplayText(realValue.ToString("F1")) { UnitsSuffix = $"{"d"}{"B"}{"S"}{"P"}{"L"}", Units = $"{"d"}{"B"}{"S"}{"P"}{"L"}" };
                    break;

                case DisplayAs.DecibelsFs:
                    displayText = FormatDecimal(realValue, "dBFS");
                    break;

                case DisplayAs.FrequencyHz:
                    // Values outside ScaledMin..ScaledMax read "Off"; parsing "Off" gives
                    // TravelMin or TravelMax when that bound lies beyond the scaled range.
                    if (realValue < prepareArgs.ScaledMin || realValue > prepareArgs.ScaledMax)
                    {
                        displayText = new ValueDisplayText("Off");
                    }
                    else
                    {
                        displayText = FormatFrequency(realValue, prepareArgs.TravelMax);
                    }

                    break;

                case DisplayAs.FrequencyMilliHz:
                    // Uses the converted displayValue, so the text and suffix follow displayUnits,
                    // for example BPM or Hz.
                    displayText = FormatTime(displayValue, displayUnits);
                    break;

                case DisplayAs.GainPercent:
                    displayText = FormatPercent(realValue);
                    break;

                case DisplayAs.MixNar:
                    displayText = FormatMix(realValue);
                    break;

                case DisplayAs.BalanceNar:
                case DisplayAs.FadeNar:
                case DisplayAs.WidthNar:
                    displayText = FormatPercent(realValue);
                    break;

                case DisplayAs.MacroPercent:
                    displayText = FormatPercent(realValue);
                    break;

                case DisplayAs.BalanceFileNar:
                    // Each pan case passes the real range of its value and the letters for its two
                    // ends; FormatPan turns the position within that range into percentages.
                    displayText = FormatPan(realValue, -1, 1, 'L', 'R', displayWidth);
                    break;

                case DisplayAs.FadeFileNar:
                    displayText = FormatPan(realValue, 0, 1, 'F', 'R', displayWidth);
                    break;

                case DisplayAs.WidthFileNar:
                    displayText = FormatPan(realValue, 0, 1, 'B', 'T', displayWidth);
                    break;

                case DisplayAs.MetersPerSecond:
                    displayText = FormatDecimal(realValue, "m/s");
                    break;

                case DisplayAs.TimeMs:
                    // Delay text uses the unit-converted value, and FormatDelay picks the suffix
                    // and decimals from displayUnits.
                    displayText = FormatDelay(displayValue, displayUnits);
                    break;

                case DisplayAs.AttackDecayMs:
                case DisplayAs.RatioOneOn:
                    // Both cases round displayValue to a whole number with no units.
                    displayText = FormatInteger(displayValue);
                    break;

                case DisplayAs.Sensitivity:
                    displayText = new ValueDisplayText(realValue.ToString("0.###")) { UnitsSuffix = $"{"m"}{"V"}{"/"}{"P"}{"a"}", Units = $"{"m"}{"V"}{"/"}{"P"}{"a"}" };
                    break;

                case DisplayAs.Infinite:
                    // The converted value goes through
                    // RealValueConstants.MapPseudoInfinityToInfinity before two-decimal
                    // formatting.
                    displayText = FormatDecimal(
                        RealValueConstants.MapPseudoInfinityToInfinity(displayValue));
                    break;

                case DisplayAs.NoDisplay:
                    displayText = new ValueDisplayText(string.Empty) { Units = string.Empty, UnitsSuffix = string.Empty };
                    break;

                case DisplayAs.Semitones:
                    displayText = FormatDecimal(realValue, "stn");
                    break;

                case DisplayAs.BeatsPerMinute:
                    displayText = FormatDecimal(realValue, "BPM");
                    break;

                case DisplayAs.Loudness:
                    displayText = FormatLoudness(realValue, displayUnits);
                    break;

                case DisplayAs.RatioTwentyDecibels:
                    displayText = FormatDecimal(realValue, "ms/20dB");
                    break;

                case DisplayAs.TruePeak:
                    displayText = FormatDecimal(realValue, "dBTP");
                    break;

                case DisplayAs.DistanceMeters:
                    displayText = FormatDecimal(realValue, "m");
                    break;

                case DisplayAs.AutoPanLfoSteps:
                    displayText = FormatLfoSteps(realValue);
                    break;

                case DisplayAs.Quantity:
                    // Returns at once instead of breaking; Convert.ToInt32 rounds, so 1.4 gives 1,
                    // which shows as "None", and parsing "None" gives 1 back.
                    int quantity = Convert.ToInt32(displayValue);
                    return new ValueDisplayText(quantity == 1 ? "None" : quantity.ToString());

                case DisplayAs.MinDistanceMeters:
                    displayText = FormatDegrees(realValue);
                    break;

                case DisplayAs.MaxDistanceMeters:
                    displayText = FormatDegrees(realValue);
                    break;

                case DisplayAs.Azimuth:
                    displayText = FormatPercent(realValue);
                    break;

                case DisplayAs.FrameRate:
                    // Rounded whole number; FormatInteger puts a space before "Fr" in UnitsSuffix
                    // only.
                    displayText = FormatInteger(realValue, "Fr");
                    break;

                default:
                    // Any other kind shows the converted value with two decimals and empty units.
                    displayText = FormatDecimal(displayValue);
                    break;
            }

            return displayText;
        }

        internal static ValueDisplayText FormatDecimal(
            double value, string units = "")
        {
            // Units and UnitsSuffix get the same string, with no space; "F2" rounds to two
            // decimals in the current culture, so 3.14159 gives "3.14".
            return new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = units, Units = units };
        }

        internal static ValueDisplayText FormatInteger(
            double value, string units = "", bool separateWithSpace = true)
        {
            // Convert.ToInt32 rounds halves to the even neighbour, so 2.5 gives "2" and 3.5 gives
            // "4"; a value outside the int range throws OverflowException.
            return new ValueDisplayText(Convert.ToInt32(value).ToString())
            {
                UnitsSuffix = units.Length > 0 & separateWithSpace ? " " + units : units, 
                Units = units
            };
        }

        internal static ValueDisplayText FormatPercent(double value)
        {
            return FormatDecimal(value, "%");
        }
        
        internal static ValueDisplayText FormatDegrees(double value)
        {
            return FormatDecimal(value, "°");
        }

        #endregion

        #region Methods

        private static ValueDisplayText FormatMix(double value)
        {
            // The value is read as the wet share out of 100 and printed dry first, so 30 gives
            // "70:30"; values above 100 make the dry part negative.
            int wet = Convert.ToInt32(value);
            int dry = 100 - wet;
            return new ValueDisplayText(new StringBuilder().Append(dry).Append(":").Append(wet).ToString());
        }

        private static ValueDisplayText FormatPan(
            double value, double min, double max, char leftChar, char rightChar, int? displayWidth)
        {
            // Position within min..max as a whole percent from the min end; balance 0.5 in -1..1
            // gives right 75 and left 25, so the wide text is "L25/75R".
            int rightPercent = Convert.ToInt32(100.0 * (value - min) / (max - min));
            int leftPercent = 100 - rightPercent;

            string text;
            // A given width below 7 selects the compact form showing only the larger side: -0.5
            // gives "L75", 0.5 gives "75R", and 0 gives the two letters around "><". With no width
            // the wide form is used.
            if (displayWidth.HasValue && displayWidth.Value < 7)
            {
                if (leftPercent > 50)
                {
                    text = new StringBuilder().Append(leftChar).Append(leftPercent).ToString();
                }
                else if (leftPercent < 50)
                {
                    text = new StringBuilder().Append(rightPercent).Append(rightChar).ToString();
                }
                else
                {
                    text = $"{leftChar}{">"}{"<"}{rightChar}";
                }
            }
            else
            {
                text = new StringBuilder().Append(leftChar).Append(leftPercent).Append("/").Append(rightPercent).Append(rightChar).ToString();
            }

            return new ValueDisplayText(text);
        }

        private static ValueDisplayText FormatFrequency(double value, double travelMax)
        {
            ValueDisplayText displayText;
            // 1000 Hz and above show as kHz with two decimals, e.g. 1500 gives "1.50" with "kHz";
            // the parse helper multiplies by 1000 when the text contains "k".
            if (value >= 1000)
            {
                displayText = new ValueDisplayText((value / 1000.0).ToString("F2")) { UnitsSuffix = "kHz" };
            }
            else
            {
                // Below 1 kHz the decimals depend on the top of travel: TravelMax up to 10 gives
                // two, up to 100 gives one, otherwise none, so 440 with TravelMax 20000 shows
                // "440".
                string format = travelMax <= 10 ? "F2" : travelMax <= 100 ? "F1" : "F0";
                displayText = new ValueDisplayText(value.ToString(format)) { UnitsSuffix = "Hz" };
            }

            // Units copies UnitsSuffix so the two always agree; FormatDelay and FormatTime end the
            // same way.
            displayText.Units = displayText.UnitsSuffix;
            return displayText;
        }

        private static ValueDisplayText FormatDelay(double value, DisplayUnits units)
        {
            ValueDisplayText displayText;
            switch (units)
            {
                case DisplayUnits.Samples:
                    // Samples become a rounded whole number and keep whatever suffix
                    // ValueDisplayText starts with.
                    displayText = new ValueDisplayText(Convert.ToInt32(value).ToString());
                    break;
                case DisplayUnits.Seconds:
                    displayText = new ValueDisplayText(value.ToString("F4")) { UnitsSuffix = "s" };
                    break;
                case DisplayUnits.MilliSeconds:
                    displayText = new ValueDisplayText(value.ToString("F3")) { UnitsSuffix = "ms" };
                    break;
                case DisplayUnits.Frames:
                    displayText = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "Fr" };
                    break;
                case DisplayUnits.Meters:
                    displayText = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "m" };
                    break;
                case DisplayUnits.Centimeters:
                    displayText = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "cm" };
                    break;
                case DisplayUnits.Feet:
                    displayText = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "ft" };
                    break;
                case DisplayUnits.Inches:
                    displayText = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "in" };
                    break;
                default:
                    // Unknown units are logged and shown with "F", which uses the culture's
                    // default decimal count and sets no suffix.
                    Log.TraceEvent(TraceEventType.Error, 0, "DelayDisplayString(): Don't know how to display as {0}", units);
                    displayText = new ValueDisplayText(value.ToString("F"));
                    break;
            }

            displayText.Units = displayText.UnitsSuffix;
            return displayText;
        }
        
        private static ValueDisplayText FormatTime(double value, DisplayUnits units)
        {
            ValueDisplayText displayText;
            switch (units)
            {
                case DisplayUnits.Samples:
                    // Samples here give two decimals with "ms" through FormatDecimal.
                    displayText = FormatDecimal(value, "ms");
                    break;
                case DisplayUnits.BeatsPerMinute:
                    // Only the BPM and minutes cases set SeparateUnitsWithSpace.
                    displayText = new ValueDisplayText(value.ToString("F0")) { UnitsSuffix = "BPM", SeparateUnitsWithSpace = true };
                    break;
                case DisplayUnits.Hertz:
                    displayText = new ValueDisplayText(value.ToString("F3")) { UnitsSuffix = "Hz" };
                    break;
                case DisplayUnits.Seconds:
                    displayText = new ValueDisplayText(value.ToString("F0")) { UnitsSuffix = "s" };
                    break;
                case DisplayUnits.Minutes:
                    displayText = new ValueDisplayText(value.ToString("F0")) { UnitsSuffix = "min", SeparateUnitsWithSpace = true };
                    break;
                default:
                    Log.TraceEvent(TraceEventType.Error, 0, "TimeDisplayString(): Don't know how to display as {0}", units);
                    displayText = new ValueDisplayText(value.ToString("F"));
                    break;
            }

            displayText.Units = displayText.UnitsSuffix;
            return displayText;
        }

        private static ValueDisplayText FormatLoudness(double value, DisplayUnits units)
        {
            switch (units)
            {
                case DisplayUnits.Lkfs:
                    return FormatDecimal(value, "LKFS");
                case DisplayUnits.Lufs:
                    return FormatDecimal(value, "LUFS");
                case DisplayUnits.Lk:
                    return FormatDecimal(value, "LK");
                case DisplayUnits.Lu:
                    return FormatDecimal(value, "LU");
                default:
                    // Other units show two decimals with no suffix.
                    return FormatDecimal(value);
            }
        }

        private static ValueDisplayText FormatLfoSteps(double value)
        {
            // The value is truncated to int before the check; when FXConstants treats it as
            // infinite the text is "Infinity", which the parse helper maps to int.MaxValue.
            if (FXConstants.AutoPanLfoStepsIsConsideredInfinite((int)value))
            {
                return new ValueDisplayText("Infinity");
            }

            return new ValueDisplayText(value.ToString("F0"));
        }

        #endregion
    }
}
