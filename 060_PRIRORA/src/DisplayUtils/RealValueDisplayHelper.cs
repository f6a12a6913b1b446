/*
 * Turns a real control value into display text and units according to its DisplayAs kind, with
 * RealPrepareEventArgs supplying the units, ranges and limits. ToDisplayText first converts the
 * raw value with DisplayAsUnitsConverterExtensions and returns the unknown-value text if that
 * fails. It then dispatches to a formatter for each kind. Some kinds format the raw value and
 * others the converted one. The formatters build ValueDisplayText objects and usually copy the
 * units suffix into Units.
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
    internal static class RealValueDisplayHelper
    {
        /// <summary>
        /// Shown when a value cannot be converted to its display units.
        /// </summary>
        public const string UnknownValueText = "????";
        /// <summary>
        /// Failed conversions and unknown units are traced here.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RealValueEventArgsDisplayHelper");

        #region Functions

        public static void RegisterConversionChangedCallback(EventHandler callback)
        {
            DisplayAsUnitsConverterExtensions.RegisterConversionChangedCallback(callback);
        }

        /// <summary>
        /// maxLength only affects the balance kinds, which switch to a shorter form below 7
        /// characters.
        /// </summary>
        internal static ValueDisplayText ToDisplayText(this RealValueEventArgs args, RealPrepareEventArgs prepareArgs, int? maxLength = null)
        {
            var displayAs = prepareArgs.DisplayAs;
            var displayUnits = prepareArgs.DisplayUnits;

            double rawValue;
            // A DisplayRealValueEventArgs supplies its EffectiveValue in place of RealValue.
            if (args is DisplayRealValueEventArgs displayRealValueEventArgs)
            {
                rawValue = displayRealValueEventArgs.EffectiveValue;
            }
            else
            {
                rawValue = args.RealValue;
            }

            double displayValue;
            // Only time, delay, reference levels, pseudo-infinite, lookahead and the default case
            // use the converted value. A failed conversion still ends every kind early.
            if (!DisplayAsUnitsConverterExtensions.GetDisplayValue(displayAs, rawValue, displayUnits, out displayValue))
            {
                var syncText = new ValueDisplayText(UnknownValueText);
                traceSource.TraceEvent(TraceEventType.Error, 0, "RealDisplayString() failed to convert {0} into {1}", displayAs, displayUnits);
                return syncText;
            }

            switch (displayAs)
            {
                case DisplayAs.Decibels:
                    // Values below −85 show as "Off"; −6 shows "-6.00" with units dB.
                    return rawValue < -85 ? new ValueDisplayText("Off") : FormatWithUnits(rawValue, "dB");
                case DisplayAs.Dbu:
                    return FormatWithUnits(rawValue, "dBu");
                case DisplayAs.DbFenledex:
                    // One decimal with the dBSPL label, unlike the two decimals of
                    // FormatWithUnits.
                    return new ValueDisplayText(rawValue.ToString("F1"))
                    {
                        UnitsSuffix = "dBSPL",
                        Units = "dBSPL"
                    };
                case DisplayAs.Dbfs:
                    return FormatWithUnits(rawValue, "dBFS");
                case DisplayAs.FilterFrequency:
                    // Values outside ScaledMin..ScaledMax show as "Off". The parser's frequency
                    // "Off" text maps back to whichever travel end lies beyond the scaled range.
                    if (rawValue < prepareArgs.ScaledMin || rawValue > prepareArgs.ScaledMax)
                    {
                        return new ValueDisplayText("Off");
                    }

                    // TravelMax sets the precision of values under 1 kHz.
                    return FormatFrequency(rawValue, prepareArgs.TravelMax);
                case DisplayAs.Time:
                    return FormatTime(displayValue, displayUnits);
                case DisplayAs.Percent:
                    return FormatPercentage(rawValue);
                case DisplayAs.Ratio:
                    return FormatRatio(rawValue);
                // The width kinds and CentreWidth show the raw value as a percentage, just as
                // Percent does.
                case DisplayAs.BalanceLeftRightWidth:
                case DisplayAs.BalanceFrontRearWidth:
                case DisplayAs.BalanceBottomTopWidth:
                    return FormatPercentage(rawValue);
                case DisplayAs.CentreWidth:
                    return FormatPercentage(rawValue);
                case DisplayAs.BalanceLeftRight:
                    return FormatBalance(rawValue, -1, 1, 'L', 'R', maxLength);
                // Front/rear and bottom/top run from 0 to 1, so 0 gives "F100/0R" or "B100/0T".
                case DisplayAs.BalanceFrontRear:
                    return FormatBalance(rawValue, 0, 1, 'F', 'R', maxLength);
                case DisplayAs.BalanceBottomTop:
                    return FormatBalance(rawValue, 0, 1, 'B', 'T', maxLength);
                case DisplayAs.MetresPerSecond:
                    return FormatWithUnits(rawValue, "m/s");
                case DisplayAs.Delay:
                    return FormatDelay(displayValue, displayUnits);
                case DisplayAs.ReferenceLevel:
                case DisplayAs.PreCentreReferenceLevel:
                    {
                        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5
                        // shows "2" and 3.5 shows "4".
                        return new ValueDisplayText(Convert.ToInt32(displayValue).ToString());
                    }
                case DisplayAs.MicSensitivity:
                    // Up to three decimals with trailing zeros dropped, so 12.5 shows "12.5" and
                    // 3.14159 shows "3.142".
                    return new ValueDisplayText(rawValue.ToString("0.###"))
                    {
                        UnitsSuffix = "mV/Pa",
                        Units = "mV/Pa"
                    };
                case DisplayAs.PseudoInfinite:
                    // RealValueConstants.MapPseudoInfinityToInfinity converts the value first. If
                    // that yields a double infinity, F2 prints the current culture's infinity
                    // symbol with no units.
                    return FormatWithUnits(RealValueConstants.MapPseudoInfinityToInfinity(displayValue), "");
                case DisplayAs.MatrixSend:
                    {
                        return new ValueDisplayText(string.Empty)
                        {
                            Units = string.Empty,
                            UnitsSuffix = string.Empty
                        };
                    }
                case DisplayAs.Semitones:
                    return FormatWithUnits(rawValue, "stn");
                case DisplayAs.Bpm:
                    return FormatWithUnits(rawValue, "BPM");
                case DisplayAs.Loudness:
                    return FormatLoudness(rawValue, displayUnits);
                case DisplayAs.DecayRate:
                    return FormatWithUnits(rawValue, "ms/20dB");
                case DisplayAs.TruePeak:
                    return FormatWithUnits(rawValue, "dBTP");
                case DisplayAs.Distance:
                    return FormatWithUnits(rawValue, "m");
                case DisplayAs.ModSteps:
                    {
                        return FormatSteps(rawValue);
                    }
                case DisplayAs.LookaheadPeriod:
                    {
                        var period = Convert.ToInt32(displayValue);
                        // A period of 1 shows "None", and the parser turns "None" back into 1 for
                        // this kind.
                        return new ValueDisplayText(period == 1 ? "None" : period.ToString());
                    }
                default:
                    // Unlisted kinds show the converted value to two decimals with no units.
                    var defaultText = FormatWithUnits(displayValue);
                    return defaultText;
            }
        }

        /// <summary>
        /// F2 uses the current culture, so 3.14159 gives "3.14" or "3,14". UnitsSuffix and Units
        /// both receive the label.
        /// </summary>
        internal static ValueDisplayText FormatWithUnits(double value, string units = "")
        {
            return new ValueDisplayText(value.ToString("F2"))
            {
                UnitsSuffix = units,
                Units = units
            };
        }

        internal static ValueDisplayText FormatPercentage(double value)
        {
            return FormatWithUnits(value, "%");
        }

        /// <summary>
        /// The value, rounded to an integer, is the right-hand share and 100 minus it the left, so
        /// 30.4 gives "70:30". The parser reads "70:30" back as 100·30/100 = 30.
        /// </summary>
        private static ValueDisplayText FormatRatio(double value)
        {
            int rightPart = Convert.ToInt32(value);
            int leftPart = 100 - rightPart;
            return new ValueDisplayText(new StringBuilder().Append(leftPart).Append(":").Append(rightPart).ToString());
        }

        /// <summary>
        /// Maps value from minValue..maxValue onto 0..100 as the high-side percentage. For
        /// left/right (−1 to 1), 0.5 gives high 75 and low 25, shown as "L25/75R", or as "75R" when
        /// maxLength is below 7. A value of 0 gives "L&gt;&lt;R" in the short form and "L50/50R"
        /// otherwise.
        /// </summary>
        private static ValueDisplayText FormatBalance(double value, double minValue, double maxValue, char lowLabel, char highLabel, int? maxLength)
        {
            int highPercent = Convert.ToInt32(100 * (value - minValue) / (maxValue - minValue));
            int lowPercent = 100 - highPercent;

            string text;
            if (maxLength.HasValue && maxLength.Value < 7)
            {
                if (lowPercent > 50)
                {
                    text = new StringBuilder().Append(lowLabel).Append(lowPercent).ToString();
                }
                else if (lowPercent < 50)
                {
                    text = new StringBuilder().Append(highPercent).Append(highLabel).ToString();
                }
                else
                {
                    text = lowLabel + "><" + highLabel;
                }
            }
            else
            {
                text = new StringBuilder().Append(lowLabel).Append(lowPercent).Append("/").Append(highPercent).Append(highLabel).ToString();
            }

            return new ValueDisplayText(text);
        }

        /// <summary>
        /// 2500 Hz shows "2.50" kHz. 440 Hz shows "440" when maxHertz is above 100, "440.0" when it
        /// is at most 100 and "440.00" when it is at most 10.
        /// </summary>
        private static ValueDisplayText FormatFrequency(double hertz, double maxHertz)
        {
            ValueDisplayText syncText;
            if (hertz >= 1000)
            {
                syncText = new ValueDisplayText((hertz / 1000).ToString("F2"))
                {
                    UnitsSuffix = "kHz"
                };
            }
            else
            {
                string format = maxHertz <= 10 ? "F2" :
                    maxHertz <= 100 ? "F1" : "F0";
                syncText = new ValueDisplayText(hertz.ToString(format))
                {
                    UnitsSuffix = "Hz"
                };
            }

            // Units always ends up equal to the chosen suffix.
            syncText.Units = syncText.UnitsSuffix;
            return syncText;
        }

        /// <summary>
        /// Each unit has its own precision: samples are rounded to an integer with no suffix,
        /// seconds get four decimals, milliseconds three, and frames and distances two. Unknown
        /// units are traced and shown with the culture's default fixed-point precision and no
        /// suffix.
        /// </summary>
        private static ValueDisplayText FormatDelay(double value, DisplayUnits units)
        {
            ValueDisplayText valueDisplayText;
            switch (units)
            {
                case DisplayUnits.Samples:
                    valueDisplayText = new ValueDisplayText(Convert.ToInt32(value).ToString());
                    break;
                case DisplayUnits.Seconds:
                    valueDisplayText = new ValueDisplayText(value.ToString("F4"))
                    {
                        UnitsSuffix = "s"
                    };
                    break;
                case DisplayUnits.Milliseconds:
                    valueDisplayText = new ValueDisplayText(value.ToString("F3"))
                    {
                        UnitsSuffix = "ms"
                    };
                    break;
                case DisplayUnits.Frames:
                    valueDisplayText = new ValueDisplayText(value.ToString("F2"))
                    {
                        UnitsSuffix = "Fr"
                    };
                    break;
                case DisplayUnits.Metres:
                    valueDisplayText = new ValueDisplayText(value.ToString("F2"))
                    {
                        UnitsSuffix = "m"
                    };
                    break;
                case DisplayUnits.Centimetres:
                    valueDisplayText = new ValueDisplayText(value.ToString("F2"))
                    {
                        UnitsSuffix = "cm"
                    };
                    break;
                case DisplayUnits.Feet:
                    valueDisplayText = new ValueDisplayText(value.ToString("F2"))
                    {
                        UnitsSuffix = "ft"
                    };
                    break;
                case DisplayUnits.Inches:
                    valueDisplayText = new ValueDisplayText(value.ToString("F2"))
                    {
                        UnitsSuffix = "in"
                    };
                    break;
                default:
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DelayDisplayString(): Don't know how to display as {0}", units);
                    valueDisplayText = new ValueDisplayText(value.ToString("F"));
                    break;
            }

            // Copied after the switch so every case, the suffix-less ones included, ends with
            // Units equal to UnitsSuffix.
            valueDisplayText.Units = valueDisplayText.UnitsSuffix;
            return valueDisplayText;
        }

        /// <summary>
        /// BPM and minutes ask for a space before their suffix. Seconds, BPM and minutes show whole
        /// numbers and hertz three decimals. Unknown units are traced and return early with no
        /// suffix.
        /// </summary>
        private static ValueDisplayText FormatTime(double value, DisplayUnits units)
        {
            ValueDisplayText valueDisplayText;
            switch (units)
            {
                case DisplayUnits.Samples:
                    valueDisplayText = FormatWithUnits(value, "ms");
                    break;
                case DisplayUnits.Bpm:
                    valueDisplayText = new ValueDisplayText(value.ToString("F0"))
                    {
                        UnitsSuffix = "BPM",
                        SeparateUnitsWithSpace = true
                    };
                    break;
                case DisplayUnits.Hertz:
                    valueDisplayText = new ValueDisplayText(value.ToString("F3"))
                    {
                        UnitsSuffix = "Hz"
                    };
                    break;
                case DisplayUnits.Seconds:
                    valueDisplayText = new ValueDisplayText(value.ToString("F0"))
                    {
                        UnitsSuffix = "s"
                    };
                    break;
                case DisplayUnits.Minutes:
                    valueDisplayText = new ValueDisplayText(value.ToString("F0"))
                    {
                        UnitsSuffix = "min",
                        SeparateUnitsWithSpace = true
                    };
                    break;
                default:
                    traceSource.TraceEvent(TraceEventType.Error, 0, "TimeDisplayString(): Don't know how to display as {0}", units);
                    var syncText = new ValueDisplayText(value.ToString("F"));
                    syncText.Units = syncText.UnitsSuffix;
                    return syncText;
            }

            valueDisplayText.Units = valueDisplayText.UnitsSuffix;
            return valueDisplayText;
        }

        /// <summary>
        /// Maps the BS.1770 loudness units to their labels with two decimals each; any other unit
        /// gives a bare number.
        /// </summary>
        private static ValueDisplayText FormatLoudness(double value, DisplayUnits units)
        {
            switch (units)
            {
                case DisplayUnits.BS1770Lkfs:
                    return FormatWithUnits(value, "LKFS");
                case DisplayUnits.BS1770Lufs:
                    return FormatWithUnits(value, "LUFS");
                case DisplayUnits.BS1770Lk:
                    return FormatWithUnits(value, "LK");
                case DisplayUnits.BS1770Lu:
                    return FormatWithUnits(value, "LU");
                default:
                    return FormatWithUnits(value);
            }
        }

        /// <summary>
        /// The value is truncated to an int before the infinity check in FXConstants, so 3.9 is
        /// checked as 3 but still shows as "4".
        /// </summary>
        private static ValueDisplayText FormatSteps(double steps)
        {
            bool isInfinite = FXConstants.AutoPanLfoStepsIsConsideredInfinite((int)steps);
            if (isInfinite)
            {
                return new ValueDisplayText("Infinity");
            }

            return new ValueDisplayText(steps.ToString("F0"));
        }

        #endregion
    }
}
