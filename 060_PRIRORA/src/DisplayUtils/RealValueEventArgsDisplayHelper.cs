/*
 * Turns a real value event and its preparation settings into a ValueDisplayText, which holds the
 * text, units and suffix for a view. ToValueDisplayText takes the effective value when the event
 * is a DisplayRealValueEventArgs and asks the DisplayAs kind to convert it into the chosen
 * DisplayUnits. It then switches on the DisplayAs kind to hand the value to one of the Format
 * helpers. Some branches format the raw value and others the converted one. A failed conversion
 * gives the "????" placeholder and an error trace instead.
 */
using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.Severity;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// A collection of conversion helper-methods, to convert 
    /// a RealValueEventArgs object to its respective ValueDisplayText object
    /// based upon the display attributes discovered in the RealValueEventArgs object,
    /// to pass to a view responsible for displaying the value as formatted text.
    /// </summary>
    internal static class RealValueEventArgsDisplayHelper
    {
        /// <summary>
        /// Returned as the whole display text when GetDisplayValue cannot convert the value to the
        /// requested units.
        /// </summary>
        public const String UnknownValueText = "????";
        /// <summary>
        /// Shared by every method here; it records an error when a conversion fails or a units
        /// choice has no formatting case.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RealValueEventArgsDisplayHelper");

        /// <summary>
        /// Passes the callback straight on to DisplayAsUnitsConverterExtensions and keeps no state
        /// here.
        /// </summary>
        public static void RegisterConversionChangedCallback(EventHandler callback)
        {
            PRIRORA.DisplayUtils.DisplayAsUnitsConverterExtensions.RegisterConversionChangedCallback(callback);
        }

        /// <summary>
        /// Produces a ValueDisplayText object from the supplied RealValueEventArgs object for
        /// the given display attributes.
        /// </summary>
        /// <remarks><paramref name="channelCount"/> is only supplied when displaying RealValue eventArgs for specific
        /// channel formats. If it is not supplied, pan values show both sides.</remarks>
        internal static ValueDisplayText ToValueDisplayText(this RealValueEventArgs value, RealPrepareEventArgs prepareEventArgs, int? channelCount = null)
        {
            ValueDisplayText valueDisplayText;
            DisplayAs displayAs = prepareEventArgs.DisplayAs;
            DisplayUnits displayUnits = prepareEventArgs.DisplayUnits;

            double realValue;
            // A DisplayRealValueEventArgs carries an EffectiveValue, which is shown in place of
            // RealValue.
            var de = value as DisplayRealValueEventArgs;
            if(de != null)
                realValue = de.EffectiveValue;
            else
                realValue = value.RealValue;

            double displayRealValue;
            // The converted value is worked out for every kind, but only some branches use it. A
            // failed conversion returns before the switch, so no formatter is reached.
            if (!displayAs.GetDisplayValue(realValue, displayUnits, out displayRealValue))
            {
                valueDisplayText = new ValueDisplayText(UnknownValueText);
                Tracer.TraceEvent(TraceEventType.Error, 0, "RealDisplayString() failed to convert {0} into {1}", displayAs, displayUnits);
                return valueDisplayText;
            }

            // Time, Delay, Boolean, Exclusive, InfiniteTime, Unsigned and the default case format
            // the converted displayRealValue. Every other case formats realValue directly, so the
            // chosen units have no effect on them.
            switch (displayAs)
            {
                case DisplayAs.Decibels:
                    // Gains below -85 read "Off". For example, -90 gives "Off", while exactly -85
                    // is not below the limit and gives "-85.00" dB.
                    valueDisplayText = realValue < -85.0
                                              ? new ValueDisplayText("Off")
                                              : FormatReal(realValue, "dB");
                    break;

                case DisplayAs.DecibelsU:
                    valueDisplayText = FormatReal(realValue, "dBu");
                    break;

                case DisplayAs.DecibelsFENLEDEX:
                    // Uses one decimal place rather than FormatReal's two, with dBSPL as both
                    // suffix and units.
                    valueDisplayText =  new ValueDisplayText(realValue.ToString("F1"))
                    {
                        UnitsSuffix = "dBSPL",
                        Units = "dBSPL"
                    };
                    break;

                case DisplayAs.DecibelsFS:
                    valueDisplayText = FormatReal(realValue, "dBFS");
                    break;

                case DisplayAs.FrequencyExponential:
                    //handles off frequency
                    if (realValue < prepareEventArgs.ScaledMin || realValue > prepareEventArgs.ScaledMax)
                    {
                        valueDisplayText = new ValueDisplayText("Off");
                        break;
                    }

                    // TravelMax sets how many decimals a value below 1 kHz gets.
                    valueDisplayText = FormatFrequency(realValue, prepareEventArgs.TravelMax);
                    break;

                case DisplayAs.Time:
                    valueDisplayText =  FormatTime(displayRealValue, displayUnits);
                    break;

                case DisplayAs.RelativePercentage:
                    valueDisplayText = FormatPercentage(realValue);
                    break;

                case DisplayAs.RatioLinear:
                    valueDisplayText = FormatRatio(realValue);
                    break;

                case DisplayAs.AudioPan:
                case DisplayAs.Pan:
                case DisplayAs.SurroundPan:
                    valueDisplayText = FormatPercentage(realValue);
                    break;
                    
                case DisplayAs.StereoFrontPan:
                    valueDisplayText = FormatPercentage(realValue);
                    break;

                // Maps -1..1 onto 0..100 percent with L and R sides. For example, 0 becomes cut 50
                // and other 50.
                case DisplayAs.Pan11:
                    valueDisplayText = FormatPan(realValue, -1, 1, 'L', 'R', channelCount);
                    break;

                // The same pan layout over 0..1, with F on the minimum side and R on the maximum
                // side.
                case DisplayAs.Pan01:
                    valueDisplayText =  FormatPan(realValue, 0, 1, 'F', 'R', channelCount);
                    break;

                // The same 0..1 layout with B and T as the side letters.
                case DisplayAs.Pan01Exclusive:
                    valueDisplayText =  FormatPan(realValue, 0, 1, 'B', 'T', channelCount);
                    break;

                case DisplayAs.Speed:
                    valueDisplayText = FormatReal(realValue, "m/s");
                    break;

                case DisplayAs.Delay:
                    valueDisplayText = FormatDelay(displayRealValue, displayUnits);
                    break;

                case DisplayAs.Boolean:
                case DisplayAs.Exclusive:
                    valueDisplayText =  FormatInteger(displayRealValue);
                    break;

                case DisplayAs.DecibelsSensitivityVolts:
                    valueDisplayText = new ValueDisplayText(realValue.ToString("0.###"))
                    {
                        UnitsSuffix = "mV/Pa",
                        Units = "mV/Pa"
                    };

                    break;

                case DisplayAs.InfiniteTime:
                    // The converted value goes through
                    // RealValueConstants.MapPseudoInfinityToInfinity and is then shown with two
                    // decimals and no units.
                    valueDisplayText = FormatReal(RealValueConstants.MapPseudoInfinityToInfinity(displayRealValue));
                    break;

                case DisplayAs.Todo:
                case DisplayAs.NotVisible:
                    // Both kinds show nothing at all: the text, units and suffix are all empty.
                    valueDisplayText = new ValueDisplayText(String.Empty)
                    {
                        Units = String.Empty,
                        UnitsSuffix = String.Empty
                    };
                    break;

                case DisplayAs.DegreesK:
                    valueDisplayText =  FormatReal(realValue, "stn");
                    break;

                case DisplayAs.BPM:
                    valueDisplayText = FormatReal(realValue, "BPM");
                    break;

                case DisplayAs.LoudnessLU:
                    valueDisplayText = FormatLoudness(realValue, displayUnits);
                    break;
                
                case DisplayAs.LevelCrossRate:
                    valueDisplayText = FormatReal(realValue, "ms/20dB");
                    break;

                case DisplayAs.DBTP:
                    valueDisplayText =  FormatReal(realValue, "dBTP");
                    break;

                case DisplayAs.DistanceNormal:
                    valueDisplayText = FormatReal(realValue, "m");
                    break;

                case DisplayAs.AutoPanLfoSteps:
                    valueDisplayText =  FormatAutoPanLfoSteps(realValue);
                    break;

                case DisplayAs.Unsigned:
                    // Convert.ToInt32 rounds half to even, so 2.5 becomes 2, and values outside
                    // the int range throw. A rounded value of 1 reads "None".
                    var intValue = Convert.ToInt32(displayRealValue);

                    return new ValueDisplayText(intValue == 1 ? "None" : intValue.ToString());

                case DisplayAs.Azimuth:
                    valueDisplayText = FormatDegrees(realValue);
                    break;

                case DisplayAs.Elevation:
                    valueDisplayText = FormatDegrees(realValue);
                    break;

                case DisplayAs.Ratio:
                    valueDisplayText =  FormatPercentage(realValue);
                    break;

                case DisplayAs.Frequency:
                    // Shown as a rounded integer with the suffix " Fr" (space-separated) and units
                    // "Fr".
                    valueDisplayText =  FormatInteger(realValue, "Fr");
                    break;

                default:
                    // Any kind without its own case shows the converted value with two decimals
                    // and no units.
                    valueDisplayText = FormatReal(displayRealValue);
                    break;
            }

            return valueDisplayText;
        }

        /// <summary>
        /// Formats with two decimals in the current culture. The same units string is used as both
        /// suffix and units, and it defaults to empty.
        /// </summary>
        internal static ValueDisplayText FormatReal(double value, String units = "")
        {
            return new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = units, Units = units };
        }


        /// <summary>
        /// Rounds half to even through Convert.ToInt32, so 3.5 becomes "4" and 2.5 becomes "2". A
        /// space goes before the suffix only when units is non-empty and separateWithSpace is true.
        /// Units always keeps the unspaced text.
        /// </summary>
        internal static ValueDisplayText FormatInteger(double value, String units = "", bool separateWithSpace = true)
        {
            return new ValueDisplayText(Convert.ToInt32(value).ToString())
                       {
                           UnitsSuffix = units.Length > 0 & separateWithSpace ? " " + units : units,
                           Units = units
                       };
        }

        internal static ValueDisplayText FormatPercentage(double value)
        {
            return FormatReal(value, "%");
        }
        
        internal static ValueDisplayText FormatDegrees(double value)
        {
            return FormatReal(value, "°");
        }

        /// <summary>
        /// The rounded value is the right-hand part and 100 minus it is the left-hand part. For
        /// example, 30 becomes "70:30". No units are set.
        /// </summary>
        private static ValueDisplayText FormatRatio(double value)
        {
            var cutValue = Convert.ToInt32(value);
            int otherValue = 100 - cutValue;

            return new ValueDisplayText(new StringBuilder().Append(otherValue).Append(":").Append(cutValue).ToString());
        }

        private static ValueDisplayText FormatPan(double value, double minValue, double maxValue, char minSide,
                                    char maxSide, int? channelCount)
        {

            // Gives the position as a percentage of the way from minValue to maxValue. For
            // example, in Pan11, -0.5 gives 100 × 0.5 / 2 = 25, so cut is 25 and other is 75.
            var cutValue = Convert.ToInt32(100 * (value - minValue) / (maxValue - minValue));
            var otherValue = 100 - cutValue;

            string displayText;
            // A null channelCount, or a count of 7 or more, always shows both sides, such as
            // "L75/25R". Fewer channels show only the dominant side.
            if (channelCount.HasValue && channelCount.Value < 7)
            {
                //ignore small percentages by not display small values near rail
                if (otherValue > 50)
                {
                    // The minimum side dominates, and its letter comes first, as in "L75".
                    displayText = new StringBuilder().Append(minSide).Append(otherValue).ToString();
                }
                else if (otherValue < 50)
                {
                    // The maximum side dominates, and its letter comes last. For example, cut 75
                    // and other 25 give "75R".
                    displayText = new StringBuilder().Append(cutValue).Append(maxSide).ToString();
                }
                else
                {
                    // An exact centre, where both parts are 50, shows the two letters around "><",
                    // as in "L><R".
                    displayText = minSide.ToString() + "><" + maxSide.ToString();
                }
            }
            else
            {
                displayText = new StringBuilder().Append(minSide).Append(otherValue).Append("/").Append(cutValue).Append(maxSide).ToString();
            }

            return new ValueDisplayText(displayText);
        }

        private static ValueDisplayText FormatFrequency(double frequency, double travelMax)
        {
            ValueDisplayText displayText;

            // Values of 1000 or more are shown in kHz with two decimals. For example, 2500 gives
            // "2.50" kHz.
            if (frequency >= 1000.0)
            {
                displayText =  new ValueDisplayText((frequency / 1000.0).ToString("F2")) { UnitsSuffix = "kHz" };
            }
            else
            {
                // Below 1 kHz, a TravelMax up to 10 gives two decimals, up to 100 gives one, and
                // anything larger gives none. For example, 440.4 with TravelMax 20000 gives "440"
                // Hz.
                var sTargetFormat = (travelMax <= 10.0) ? "F2" : ((travelMax <= 100.0) ? "F1" : "F0");
                displayText = new ValueDisplayText(frequency.ToString(sTargetFormat)) { UnitsSuffix = "Hz" };
            }

            // Units is copied from the suffix after either branch, so the two always match.
            displayText.Units = displayText.UnitsSuffix;
            return displayText;
        }

        /// <summary>
        /// Each units choice has its own fixed number of decimals. None shows a rounded integer
        /// with no suffix. Any units choice without a case uses the culture's default "F" format
        /// and logs an error.
        /// </summary>
        private static ValueDisplayText FormatDelay(double value, DisplayUnits displayUnits)
        {
            ValueDisplayText valueDisplayText;
            switch (displayUnits)
            {
                case DisplayUnits.None:
                    valueDisplayText = new ValueDisplayText(Convert.ToInt32(value).ToString());
                    break;

                case DisplayUnits.Seconds:
                    valueDisplayText = new ValueDisplayText(value.ToString("F4")) { UnitsSuffix = "s" };
                    break;

                case DisplayUnits.Milliseconds:
                    valueDisplayText = new ValueDisplayText(value.ToString("F3")) { UnitsSuffix = "ms" };
                    break;

                case DisplayUnits.Feet:
                    valueDisplayText = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "Fr" };
                    break;

                case DisplayUnits.Metres:
                    valueDisplayText = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "m" };
                    break;

                case DisplayUnits.Centimetres:
                    valueDisplayText = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "cm" };
                    break;

                case DisplayUnits.FeetAndInches:
                    valueDisplayText = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "ft" };
                    break;

                case DisplayUnits.Inches:
                    valueDisplayText = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "in" };
                    break;

                default:
                    valueDisplayText = new ValueDisplayText(value.ToString("F"));
                    Tracer.TraceEvent(TraceEventType.Error, 0, "DelayDisplayString(): Don't know how to display as {0}", displayUnits);
                    break;
            }

            // Done once after the switch so that Units always equals whatever suffix the chosen
            // case set.
            valueDisplayText.Units = valueDisplayText.UnitsSuffix;
            return valueDisplayText;
        }

        /// <summary>
        /// None shows milliseconds with two decimals. Only the BPM and Minutes cases ask for a
        /// space between the number and the suffix.
        /// </summary>
        private static ValueDisplayText FormatTime(double value, DisplayUnits displayUnits)
        {
            ValueDisplayText valueDisplayText;
            switch (displayUnits)
            {
                case DisplayUnits.None:
                    valueDisplayText =  FormatReal(value, "ms");
                    break;

                case DisplayUnits.BPM:
                    valueDisplayText = new ValueDisplayText(value.ToString("F0")) { UnitsSuffix = "BPM", SeparateUnitsWithSpace = true };
                    break;

                case DisplayUnits.Hertz:
                    valueDisplayText = new ValueDisplayText(value.ToString("F3")) { UnitsSuffix = "Hz" };
                    break;

                case DisplayUnits.Seconds:
                    valueDisplayText = new ValueDisplayText(value.ToString("F0")) { UnitsSuffix = "s" };
                    break;

                case DisplayUnits.Minutes:
                    valueDisplayText = new ValueDisplayText(value.ToString("F0")) { UnitsSuffix = "min", SeparateUnitsWithSpace = true };
                    break;

                default:
                    valueDisplayText = new ValueDisplayText(value.ToString("F"));
                    Tracer.TraceEvent(TraceEventType.Error, 0, "TimeDisplayString(): Don't know how to display as {0}", displayUnits);
                    break;
            }

            // Units is copied from the suffix here as well, which overwrites the "ms" that
            // FormatReal already set in the None case with the same value.
            valueDisplayText.Units = valueDisplayText.UnitsSuffix;
            return valueDisplayText;
        }

        /// <summary>
        /// Only the four loudness units get a suffix. Any other units choice falls through to two
        /// decimals with no units.
        /// </summary>
        private static ValueDisplayText FormatLoudness(double value, DisplayUnits displayUnits)
        {
            switch (displayUnits)
            {
                case DisplayUnits.LoudnessLKFS:
                    return FormatReal(value, "LKFS");

                case DisplayUnits.LoudnessLoudnessUnit:
                    return FormatReal(value, "LUFS");

                case DisplayUnits.LoudnessK:
                    return FormatReal(value, "LK");

                case DisplayUnits.LoudnessUnit:
                    return FormatReal(value, "LU");
            }

            return FormatReal(value, "");
        }

        private static ValueDisplayText FormatAutoPanLfoSteps(double value)
        {
            // The infinity check uses the value truncated toward zero by the int cast, while the
            // text shown is rounded by "F0". For example, 3.7 is checked as 3 but shown as "4".
            if (!FXConstants.AutoPanLfoStepsIsConsideredInfinite((int)value))
            {
                return new ValueDisplayText(value.ToString("F0"));
            }

            return new ValueDisplayText("Infinity");
        }
    }
}
