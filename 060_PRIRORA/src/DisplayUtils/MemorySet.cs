/*
 * Turns a real parameter value into display text (a ValueDisplayText with digits and units)
 * according to the DisplayAs kind and display units carried by the prepare arguments.
 * AllocateTemplate first asks DisplayAsUnitsConverterExtensions for a converted display value. If
 * that fails, it returns placeholder text and traces an error; if it succeeds, it switches on
 * DisplayAs and hands off to a private formatter. Some cases format the raw or effective real
 * value, others the converted value. CheckAction is the shared two-decimal formatter that most
 * cases end in, and SearchDevice only forwards a change callback to the converter.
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

    internal static class MemorySet
    {
        #region Fields

        /// <summary>
        /// Placeholder text returned by AllocateTemplate when the value cannot be converted to the
        /// requested display form.
        /// </summary>
        public const string parentName = "????";

        /// <summary>
        /// Receives error traces when conversion fails or when a delay or time formatter meets
        /// display units it has no case for.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RealValueEventArgsDisplayHelper", true);
        #endregion


        #region Methods

        /// <summary>
        /// Passes the handler straight to the converter's conversion-changed registration; this
        /// class keeps no state of its own for it.
        /// </summary>
        public static void SearchDevice(EventHandler handler)
        {
            DisplayAsUnitsConverterExtensions.RegisterConversionChangedCallback(handler);
        }

        /// <summary>
        /// Extension method on the value; displayWidth matters only for the Pan and FB cases, where
        /// a width under 7 selects the short balance text.
        /// </summary>
        internal static ValueDisplayText AllocateTemplate(this RealValueEventArgs value, RealPrepareEventArgs prepareArgs, int? displayWidth = null)
        {
            var displayAs = prepareArgs.DisplayAs;
            var displayUnits = prepareArgs.DisplayUnits;
            // For DisplayRealValueEventArgs the EffectiveValue is formatted instead of RealValue,
            // so the text follows the effective value.
            var realValue = value is DisplayRealValueEventArgs ? ((DisplayRealValueEventArgs)value).EffectiveValue : value.RealValue;

            ValueDisplayText displayText;
            double sourceValue;
            // The conversion must succeed for every case, but only Time, Delay, Integer, Count,
            // String and the default branch use the converted sourceValue; the others format
            // realValue directly.
            if (!DisplayAsUnitsConverterExtensions.GetDisplayValue(displayAs, realValue, displayUnits, out sourceValue))
            {
                displayText = new ValueDisplayText(parentName);
                Tracer.TraceEvent(TraceEventType.Error, 0, "RealDisplayString() failed to convert {0} into {1}", new object[] { displayAs, displayUnits });
            }
            else
            {
                switch (displayAs)
                {
                    case DisplayAs.dB:
                        // Levels below -85 read "Off": -90 gives "Off", while -85 itself still
                        // gives "-85.00" with dB units.
                        if (realValue < -85.0)
                        {
                            return new ValueDisplayText("Off");
                        }
                        return CheckAction(realValue, "dB");

                    case DisplayAs.dBu:
                        return CheckAction(realValue, "dBu");

                    case DisplayAs.dBspl:
                        {
                            // Sound pressure level uses one decimal, so 94.27 gives "94.3" with
                            // dBSPL as both suffix and units.
                            return new ValueDisplayText(realValue.ToString("F1")) { UnitsSuffix = "dBSPL", Units = "dBSPL" };
                        }

                    case DisplayAs.dBFS:
                        return CheckAction(realValue, "dBFS");

                    case DisplayAs.Hz:
                        // A frequency outside the scaled range reads "Off", and ParseFrequency
                        // maps "Off" back to a travel end. Inside the range, the decimal places
                        // depend on TravelMax.
                        if ((realValue < prepareArgs.ScaledMin) || (realValue > prepareArgs.ScaledMax))
                        {
                            return new ValueDisplayText("Off");
                        }
                        return FormatFrequency(realValue, prepareArgs.TravelMax);

                    case DisplayAs.Time:
                        return FormatTime(sourceValue, displayUnits);

                    case DisplayAs.Percent:
                        return DetachMethod(realValue);

                    case DisplayAs.Ratio:
                        return FormatRatio(realValue);

                    case DisplayAs.Width:
                        return DetachMethod(realValue);

                    case DisplayAs.Depth:
                        return DetachMethod(realValue);

                    case DisplayAs.Mix:
                        return DetachMethod(realValue);

                    case DisplayAs.Pan:
                        return FormatBalance(realValue, -1.0, 1.0, 'L', 'R', displayWidth);

                    case DisplayAs.FB:
                        return FormatBalance(realValue, 0.0, 1.0, 'F', 'R', displayWidth);

                    case DisplayAs.ms:
                        return CheckAction(realValue, "m/s");

                    case DisplayAs.Delay:
                        return FormatDelay(sourceValue, displayUnits);

                    case DisplayAs.Integer:
                    case DisplayAs.Count:
                        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5
                        // gives "2" and 3.5 gives "4".
                        return new ValueDisplayText(Convert.ToInt32(sourceValue).ToString());

                    case DisplayAs.Sensitivity:
                        return new ValueDisplayText(realValue.ToString("0.###")) { UnitsSuffix = "mV/Pa", Units = "mV/Pa" };

                    case DisplayAs.UnknownType:
                        // An unknown type shows nothing at all: empty text, units and suffix.
                        return new ValueDisplayText(string.Empty) { Units = string.Empty, UnitsSuffix = string.Empty };

                    case DisplayAs.String:
                        // The converted value goes through MapPseudoInfinityToInfinity before
                        // two-decimal formatting and carries no units.
                        return CheckAction(RealValueConstants.MapPseudoInfinityToInfinity(sourceValue));

                    case DisplayAs.stn:
                        return CheckAction(realValue, "stn");

                    case DisplayAs.BPM:
                        return CheckAction(realValue, "BPM");

                    case DisplayAs.Loudness:
                        return FormatLoudness(realValue, displayUnits);

                    case DisplayAs.DecayRate:
                        return CheckAction(realValue, "ms/20dB");

                    case DisplayAs.dBTP:
                        return CheckAction(realValue, "dBTP");

                    default:
                        // Any DisplayAs without its own case shows the converted value with two
                        // decimals and no units.
                        return CheckAction(sourceValue);
                }
            }
            // Reached only after a failed conversion, since every branch of the successful path
            // returns directly.
            return displayText;

        }

        /// <summary>
        /// Fixed two decimals in the current culture, with the same string set as both suffix and
        /// units. For example, -3.456 with "dB" gives "-3.46" dB.
        /// </summary>
        internal static ValueDisplayText CheckAction(double value, string units = "")
        {
            return new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = units, Units = units };
        }

        /// <summary>
        /// Percent display: 42.5 gives "42.50" with "%".
        /// </summary>
        internal static ValueDisplayText DetachMethod(double value)
        {
            return CheckAction(value, "%");
        }

        /// <summary>
        /// The value is the right-hand share in percent, rounded to an integer, and the left side
        /// is the remainder: 25 gives "75:25". ParseRatio reverses this.
        /// </summary>
        private static ValueDisplayText FormatRatio(double value)
        {
            var right = Convert.ToInt32(value);
            var left = 100 - right;
            var text = new StringBuilder().Append(left).Append(":").Append(right).ToString();
            return new ValueDisplayText(text);
        }

        /// <summary>
        /// Maps value from [minimum, maximum] to the percentage toward endMark, and startPercent is
        /// the rest. For Pan (-1..1), 0.5 gives endPercent round(100·1.5/2) = 75 and startPercent
        /// 25, so the text is "L25/75R".
        /// </summary>
        private static ValueDisplayText FormatBalance(double value, double minimum, double maximum, char startMark, char endMark, int? displayWidth)
        {
            var endPercent = Convert.ToInt32((100.0 * (value - minimum)) / (maximum - minimum));
            var startPercent = 100 - endPercent;
            string text;
            // A null width always gives the full form. A width under 7 shows only the dominant
            // side: with startPercent 25 the text is "75R", with 60 it is "L60", and exactly 50
            // gives "L><R".
            if (displayWidth.HasValue && displayWidth.Value < 7)
            {
                if (startPercent > 50)
                {
                    text = new StringBuilder().Append(startMark).Append(startPercent).ToString();
                }
                else if (startPercent < 50)
                {
                    text = new StringBuilder().Append(endPercent).Append(endMark).ToString();
                }
                else
                {
                    text = startMark + "><" + endMark;
                }
            }
            else
            {
                text = new StringBuilder().Append(startMark).Append(startPercent).Append("/").Append(endPercent).Append(endMark).ToString();
            }
            return new ValueDisplayText(text);
        }

        private static ValueDisplayText FormatFrequency(double frequency, double travelMax)
        {
            ValueDisplayText displayString;
            // One kilohertz and above is shown in kHz with two decimals, so 2500 gives "2.50" kHz.
            if (frequency >= 1000.0)
            {
                displayString = new ValueDisplayText((frequency / 1000.0).ToString("F2")) { UnitsSuffix = "kHz" };
            }
            else
            {
                // Below 1 kHz the decimals follow TravelMax: up to 10 gives two, up to 100 gives
                // one, and anything larger gives none. For example, TravelMax 20000 and 440.4 give
                // "440".
                var format = travelMax <= 10.0 ? "F2" : travelMax <= 100.0 ? "F1" : "F0";
                displayString = new ValueDisplayText(frequency.ToString(format)) { UnitsSuffix = "Hz" };
            }
            // Units mirror the suffix so both fields carry the same unit label.
            displayString.Units = displayString.UnitsSuffix;
            return displayString;
        }

        /// <summary>
        /// Formats an already converted delay in the chosen units. Samples are rounded to an
        /// integer with no suffix set. Seconds use four decimals, milliseconds three, and frames
        /// and distances two.
        /// </summary>
        private static ValueDisplayText FormatDelay(double delay, DisplayUnits units)
        {
            ValueDisplayText displayString;
            switch (units)
            {
                case DisplayUnits.smp:
                    var samples = Convert.ToInt32(delay);
                    displayString = new ValueDisplayText(samples.ToString());
                    break;

                case DisplayUnits.s:
                    displayString = new ValueDisplayText(delay.ToString("F4")) { UnitsSuffix = "s" };
                    break;

                case DisplayUnits.ms:
                    displayString = new ValueDisplayText(delay.ToString("F3")) { UnitsSuffix = "ms" };
                    break;

                case DisplayUnits.frms:
                    displayString = new ValueDisplayText(delay.ToString("F2")) { UnitsSuffix = "Fr" };
                    break;

                case DisplayUnits.m:
                    displayString = new ValueDisplayText(delay.ToString("F2")) { UnitsSuffix = "m" };
                    break;

                case DisplayUnits.cm:
                    displayString = new ValueDisplayText(delay.ToString("F2")) { UnitsSuffix = "cm" };
                    break;

                case DisplayUnits.ft:
                    displayString = new ValueDisplayText(delay.ToString("F2")) { UnitsSuffix = "ft" };
                    break;

                case DisplayUnits.@in:
                    displayString = new ValueDisplayText(delay.ToString("F2")) { UnitsSuffix = "in" };
                    break;

                default:
                    // Unhandled units are traced and the plain ToString text is used, with no
                    // suffix assigned.
                    Tracer.TraceEvent(TraceEventType.Error, 0, "DelayDisplayString(): Don't know how to display as {0}", new object[] { units });
                    displayString = new ValueDisplayText(delay.ToString());
                    break;
            }
            displayString.Units = displayString.UnitsSuffix;
            return displayString;
        }

        /// <summary>
        /// Formats an already converted time by display units: bpm uses no decimals with a space
        /// before "BPM", and Hz uses three decimals. Any units not listed are traced and printed
        /// with plain ToString.
        /// </summary>
        private static ValueDisplayText FormatTime(double time, DisplayUnits units)
        {
            ValueDisplayText displayString;
            switch (units)
            {
                case DisplayUnits.smp:
                    displayString = CheckAction(time, "ms");
                    break;

                case DisplayUnits.bpm:
                    displayString = new ValueDisplayText(time.ToString("F0"))
                    {
                        UnitsSuffix = "BPM",
                        SeparateUnitsWithSpace = true
                    };
                    break;

                case DisplayUnits.Hz:
                    displayString = new ValueDisplayText(time.ToString("F3")) { UnitsSuffix = "Hz" };
                    break;

                default:
                    Tracer.TraceEvent(TraceEventType.Error, 0, "TimeDisplayString(): Don't know how to display as {0}", new object[] { units });
                    displayString = new ValueDisplayText(time.ToString());
                    break;
            }
            displayString.Units = displayString.UnitsSuffix;
            return displayString;
        }

        /// <summary>
        /// Selects the loudness label from the display units and formats with two decimals. Units
        /// not listed fall back to two decimals with no label and are not traced.
        /// </summary>
        private static ValueDisplayText FormatLoudness(double loudness, DisplayUnits units)
        {
            switch (units)
            {
                case DisplayUnits.LKFS:
                    return CheckAction(loudness, "LKFS");

                case DisplayUnits.LUFS:
                    return CheckAction(loudness, "LUFS");

                case DisplayUnits.LK:
                    return CheckAction(loudness, "LK");

                case DisplayUnits.LU:
                    return CheckAction(loudness, "LU");

                default:
                    return CheckAction(loudness);
            }
        }

        #endregion
    }
}
