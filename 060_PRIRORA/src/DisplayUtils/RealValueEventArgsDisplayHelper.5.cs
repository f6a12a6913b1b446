/*
 * Turns a real value event into a ValueDisplayText for its display type and units, and traces
 * failures. RealDisplayString first converts the event's value into the display units, then a
 * switch on the display type picks the formatting. Most types format the unconverted value. Time,
 * Distance, Filter, Enumerator, NormalisedFraction and the default case use the converted one. The
 * formatters that set a units suffix also copy it into Units. Number text comes from ToString
 * without a format provider, so the decimal separator follows the current culture.
 */
namespace PRIRORA.DisplayUtils
{
    using System;
    using System.Diagnostics;
    using System.Text;

    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Constants;
    using PRIRORA.Severity;

    internal static class RealValueEventArgsDisplayHelper
    {
        /// <summary>
        /// Shown in place of any value whose units conversion fails.
        /// </summary>
        public const string UnknownValueText = "????";

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("RealValueEventArgsDisplayHelper");

        public static void RegisterConversionChangedCallback(EventHandler context)
        {
            DisplayAsUnitsConverterExtensions.RegisterConversionChangedCallback(context);
        }

        /// <summary>
        /// Returns a displayable string the converted real value event for the specified displayed type and units type.
        /// </summary>
        /// <param name="initialArgs">The initialArgs.</param>
        /// <param name="prepareArgs">The prepareArgs.</param>
        /// <param name="enforcedLength">The enforcedLength.</param>
        /// <returns>System.String.</returns>
        internal static ValueDisplayText RealDisplayString(this RealValueEventArgs initialArgs, RealPrepareEventArgs prepareArgs, int? enforcedLength = null)
        {
            ValueDisplayText output;

            var displayType = prepareArgs.DisplayAs;
            var displayUnits = prepareArgs.DisplayUnits;

            double displayValue;

            var rotation = initialArgs as DisplayRealValueEventArgs;

            // A DisplayRealValueEventArgs contributes its EffectiveValue; any other event
            // contributes RealValue.
            var args = rotation != null ? rotation.EffectiveValue : initialArgs.RealValue;

            // if we dont find a conversion from the provided units to display units then just use the default options
            if (!DisplayAsUnitsConverterExtensions.GetDisplayValue(displayType, args, displayUnits, out displayValue))
            {
                // The failure is also traced as an error that names the display type and units.
                output = new ValueDisplayText(UnknownValueText);
                tracer.TraceEvent(TraceEventType.Error, 0, "RealDisplayString() failed to convert {0} into {1}", displayType, displayUnits);
            }
            else
            {
                switch (displayType)
                {
                    case DisplayAs.DecibelsGeneric:
                        // Anything below -85 shows as Off; the parser turns a typed Off back into
                        // -10000 for this type.
                        output = args < -85.0D ? new ValueDisplayText("Off") : FixedPointDisplayString(args, "dB");
                        break;
                    case DisplayAs.DecibelsUText: // "dBu":
                        output = FixedPointDisplayString(args, "dBu");
                        break;
                    case DisplayAs.DecibelsFenledex: // "dBSPL":
                        // Formatted here with one decimal place, unlike the two decimals
                        // FixedPointDisplayString gives the other dB types.
                        output = new ValueDisplayText(args.ToString("F1")) { UnitsSuffix = "dBSPL", Units = "dBSPL" };
                        break;
                    case DisplayAs.DecibelsFullScale:
                        output = FixedPointDisplayString(args, "dBFS");
                        break;
                    case DisplayAs.Frequency:
                        // Values outside ScaledMin..ScaledMax show as Off. ParseFrequency maps a
                        // typed Off to whichever travel end lies outside the scaled range.
                        // TravelMax sets the decimals shown below 1 kHz.
                        if ((args < prepareArgs.ScaledMin) || (args > prepareArgs.ScaledMax))
                        {
                            output = new ValueDisplayText("Off");
                        }
                        else
                        {
                            output = FrequencyDisplayString(args, prepareArgs.TravelMax);
                        }

                        break;
                    case DisplayAs.Time:
                        output = TimeDisplayString(displayValue, displayUnits);
                        break;
                    case DisplayAs.Percent:
                        output = PercentDisplayString(args);
                        break;
                    case DisplayAs.Ratio:
                        output = RatioDisplayString(args);
                        break;
                    case DisplayAs.WidthPercent:
                    case DisplayAs.TrimPercent:
                        output = PercentDisplayString(args);
                        break;
                    case DisplayAs.LRDelay: // "dLR":
                        output = PercentDisplayString(args);
                        break;
                    case DisplayAs.Balance:
                        // Balance spreads -1..1 and Pan spreads 0..1 over 0..100 before the
                        // two-sided text is built. enforcedLength decides between the compact and
                        // full forms.
                        output = BalanceDisplayString(args, -1.0, 1.0, 'L', 'R', enforcedLength);
                        break;
                    case DisplayAs.Pan:
                        output = BalanceDisplayString(args, 0.0, 1.0, 'F', 'R', enforcedLength);
                        break;
                    case DisplayAs.Velocity:
                        output = FixedPointDisplayString(args, "m/s");
                        break;
                    case DisplayAs.Distance:
                        output = DelayDisplayString(displayValue, displayUnits);
                        break;
                    case DisplayAs.Filter:
                    case DisplayAs.Enumerator:
                        // Convert.ToInt32 rounds halves to the nearest even integer, so 2.5 shows
                        // as 2.
                        output = new ValueDisplayText(Convert.ToInt32(displayValue).ToString());
                        break;
                    case DisplayAs.MillivoltsPerPascal:
                        output = new ValueDisplayText(args.ToString("0.###")) { UnitsSuffix = "mV/Pa", Units = "mV/Pa" };
                        break;
                    case DisplayAs.NormalisedFraction:
                        output = FixedPointDisplayString(RealValueConstants.MapPseudoInfinityToInfinity(displayValue));
                        break;
                    case DisplayAs.Units:
                        // Shows nothing at all: the text, Units and suffix are all empty.
                        output = new ValueDisplayText(string.Empty) { Units = string.Empty, UnitsSuffix = string.Empty };
                        break;
                    case DisplayAs.SignalToNoise:
                        output = FixedPointDisplayString(args, "stn");
                        break;
                    case DisplayAs.BeatsPerMinute:
                        output = FixedPointDisplayString(args, "BPM");
                        break;
                    case DisplayAs.Loudness:
                        output = LoudnessDisplayString(args, displayUnits);
                        break;
                    case DisplayAs.MillisecondsPer20Db:
                        output = FixedPointDisplayString(args, "ms/20dB");
                        break;
                    case DisplayAs.TruePeakDecibelsFullScale:
                        output = FixedPointDisplayString(args, "dBTP");
                        break;
                    case DisplayAs.Metres:
                        output = FixedPointDisplayString(args, "m");
                        break;
                    default:
                        // Unlisted types show the converted value with two decimals and no suffix.
                        output = FixedPointDisplayString(displayValue);
                        break;
                }
            }

            return output;
        }

        /// <summary>
        /// Two decimals: -3.456 with "dB" gives "-3.46". The suffix is stored both as UnitsSuffix
        /// and as Units.
        /// </summary>
        internal static ValueDisplayText FixedPointDisplayString(double displayValue, string unitsSuffix = "")
        {
            return new ValueDisplayText(displayValue.ToString("F2")) { UnitsSuffix = unitsSuffix, Units = unitsSuffix };
        }

        /// <summary>
        /// Percentage display string.
        /// </summary>
        /// <param name="displayValue">The displayValue.</param>
        /// <returns>ValueDisplayText.</returns>
        internal static ValueDisplayText PercentDisplayString(double displayValue)
        {
            return FixedPointDisplayString(displayValue, "%");
        }

        /// <summary>
        /// Project to ratio.
        /// </summary>
        /// <param name="displayValue">The displayValue.</param>
        /// <returns>ValueDisplayText.</returns>
        private static ValueDisplayText RatioDisplayString(double displayValue)
        {
            // The value is the right-hand share of 100: 25 shows as "75:25", and ParseRatio
            // computes the same share from typed text.
            int currentValue = Convert.ToInt32(displayValue);
            int inverseValue = 100 - currentValue;

            return new ValueDisplayText(new StringBuilder().Append(inverseValue).Append(":").Append(currentValue).ToString());
        }

        /// <summary>
        /// Balance display string.
        /// </summary>
        /// <param name="displayValue">The displayValue.</param>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        /// <param name="postMin">The post minimum.</param>
        /// <param name="postMax">The post maximum.</param>
        /// <param name="forcedWidth">Width of the forced.</param>
        /// <returns>ValueDisplayText.</returns>
        private static ValueDisplayText BalanceDisplayString(double displayValue, double minimum, double maximum, char postMin, char postMax, int? forcedWidth)
        {
            int numericValue;

            // Scales the value to 0..100 across minimum..maximum, rounding halves to even. Example
            // for Balance: 0.2 gives 100·1.2/2 = 60, inverse 40.
            numericValue = Convert.ToInt32((100.0D * (displayValue - minimum)) / (maximum - minimum));
            int inverseValue = 100 - numericValue;

            string selectionString;
            // A width under 7 gets the compact form: only the larger side with its letter, or both
            // letters around "><" at exactly 50. Example: 60 on the right gives "60R".
            if (forcedWidth != null && forcedWidth.Value < 7)
            {
                if (inverseValue > 50)
                {
                    selectionString = new StringBuilder().Append(postMin).Append(inverseValue).ToString();
                }
                else if (inverseValue < 50)
                {
                    selectionString = new StringBuilder().Append(numericValue).Append(postMax).ToString();
                }
                else
                {
                    selectionString = postMin + "><" + postMax;
                }
            }
            else
            {
                // Full form, e.g. "L40/60R"; ParsePercentageRange reads the number before '/' back
                // into the range.
                selectionString = new StringBuilder().Append(postMin).Append(inverseValue).Append("/").Append(numericValue).Append(postMax).ToString();
            }

            return new ValueDisplayText(selectionString);
        }

        /// <summary>
        /// Frequencies the display string.
        /// </summary>
        /// <param name="displayValue">The displayValue.</param>
        /// <param name="ceiling">The ceiling.</param>
        /// <returns>ValueDisplayText.</returns>
        private static ValueDisplayText FrequencyDisplayString(double displayValue, double ceiling)
        {
            ValueDisplayText response;

            // From 1000 up the value is shown in kHz with two decimals, so 1500 gives "1.50" kHz.
            if (displayValue >= 1.0e3)
            {
                response = new ValueDisplayText((displayValue / 1000.0).ToString("F2")) { UnitsSuffix = "kHz" };
            }
            else
            {
                string format2;

                // Below 1 kHz the decimals follow the travel ceiling: up to 10 gives two, up to
                // 100 gives one, otherwise none. So 440 with a ceiling of 20000 shows "440".
                format2 = ceiling <= 10 ? "F2" : (ceiling <= 100 ? "F1" : "F0");

                response = new ValueDisplayText(displayValue.ToString(format2)) { UnitsSuffix = "Hz" };
            }

            response.Units = response.UnitsSuffix;
            return response;
        }

        /// <summary>
        /// Delays the display string.
        /// </summary>
        /// <param name="displayValue">The displayValue.</param>
        /// <param name="displayUnits">The displayUnits.</param>
        /// <returns>ValueDisplayText.</returns>
        private static ValueDisplayText DelayDisplayString(double displayValue, DisplayUnits displayUnits)
        {
            ValueDisplayText output;

            // Samples show as a whole number without a suffix; the other supported units get fixed
            // decimals and a unit suffix.
            switch (displayUnits)
            {
                case DisplayUnits.Samples:
                    output = new ValueDisplayText(Convert.ToInt32(displayValue).ToString());
                    break;
                case DisplayUnits.Seconds:
                    output = new ValueDisplayText(displayValue.ToString("F4")) { UnitsSuffix = "s" };
                    break;
                case DisplayUnits.Milliseconds:
                    output = new ValueDisplayText(displayValue.ToString("F3")) { UnitsSuffix = "ms" };
                    break;
                case DisplayUnits.Frames:
                    output = new ValueDisplayText(displayValue.ToString("F2")) { UnitsSuffix = "Fr" };
                    break;
                case DisplayUnits.Metres:
                    output = new ValueDisplayText(displayValue.ToString("F2")) { UnitsSuffix = "m" };
                    break;
                case DisplayUnits.Centimetres:
                    output = new ValueDisplayText(displayValue.ToString("F2")) { UnitsSuffix = "cm" };
                    break;
                case DisplayUnits.Feet:
                    output = new ValueDisplayText(displayValue.ToString("F2")) { UnitsSuffix = "ft" };
                    break;
                case DisplayUnits.Inches:
                    output = new ValueDisplayText(displayValue.ToString("F2")) { UnitsSuffix = "in" };
                    break;
                default:
                    // Unsupported units are traced and shown with default ToString formatting and
                    // no suffix.
                    tracer.TraceEvent(TraceEventType.Error, 0, "DelayDisplayString(): Don't know how to display as {0}", displayUnits);
                    output = new ValueDisplayText(displayValue.ToString());
                    break;
            }

            // Units is copied from the suffix here because the initializers above set only
            // UnitsSuffix.
            output.Units = output.UnitsSuffix;
            return output;
        }

        /// <summary>
        /// Times the display string.
        /// </summary>
        /// <param name="displayValue">The displayValue.</param>
        /// <param name="displayUnits">The displayUnits.</param>
        /// <returns><see cref="ValueDisplayText"/>.</returns>
        private static ValueDisplayText TimeDisplayString(double displayValue, DisplayUnits displayUnits)
        {
            ValueDisplayText response;

            // Each supported unit has its own precision and suffix; BPM and minutes also ask for a
            // space between number and suffix.
            switch (displayUnits)
            {
                case DisplayUnits.Samples:
                    response = FixedPointDisplayString(displayValue, "ms");
                    break;
                case DisplayUnits.Bpm:
                    response = new ValueDisplayText(displayValue.ToString("F0")) { UnitsSuffix = "BPM", SeparateUnitsWithSpace = true };
                    break;
                case DisplayUnits.Hertz:
                    response = new ValueDisplayText(displayValue.ToString("F3")) { UnitsSuffix = "Hz" };
                    break;
                case DisplayUnits.Seconds:
                    response = new ValueDisplayText(displayValue.ToString("F0")) { UnitsSuffix = "s" };
                    break;
                case DisplayUnits.Minutes:
                    response = new ValueDisplayText(displayValue.ToString("F0")) { UnitsSuffix = "min", SeparateUnitsWithSpace = true };
                    break;
                default:
                    tracer.TraceEvent(TraceEventType.Error, 0, "TimeDisplayString(): Don't know how to display as {0}", displayUnits);
                    response = new ValueDisplayText(displayValue.ToString());
                    break;
            }

            response.Units = response.UnitsSuffix;
            return response;
        }

        /// <summary>
        /// Loudnesses the display string.
        /// </summary>
        /// <param name="displayValue">The displayValue.</param>
        /// <param name="displayUnits">The displayUnits.</param>
        /// <returns><see cref="ValueDisplayText"/>.</returns>
        private static ValueDisplayText LoudnessDisplayString(double displayValue, DisplayUnits displayUnits)
        {
            // Each loudness unit gets its own suffix on a two-decimal value; any other unit gets
            // no suffix.
            switch (displayUnits)
            {
                case DisplayUnits.Lkfs: // LKFS
                    return FixedPointDisplayString(displayValue, "LKFS");
                case DisplayUnits.Lufs: // LUFS
                    return FixedPointDisplayString(displayValue, "LUFS");
                case DisplayUnits.Lk:
                    return FixedPointDisplayString(displayValue, "LK");
                case DisplayUnits.Lu:
                    return FixedPointDisplayString(displayValue, "LU");
                default:
                    return FixedPointDisplayString(displayValue);
            }
        }
    }
}
