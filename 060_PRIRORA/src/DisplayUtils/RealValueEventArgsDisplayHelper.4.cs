/*
 * Turns a real parameter value and its RealPrepareEventArgs into a ValueDisplayText for surface
 * GUIs. FormatLevel picks the value to show and converts it through
 * DisplayAsUnitsConverterExtensions.GetDisplayValue. On success it dispatches on DisplayAs to a
 * formatter that chooses digits, rounding and a units suffix. If the conversion fails, it returns
 * ErrorOccurredText and traces an error. Several outputs are read back by
 * RealValueEventArgsParseHelper.SetDataFromTextInput: "Off", "None", "Infinity", the colon ratio
 * and the slash balance. A change on either side needs a matching change on the other.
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
    internal static class RealValueEventArgsDisplayHelper
    {
        /// <summary>
        /// FormatLevel returns this text when GetDisplayValue cannot convert between the DisplayAs
        /// form and the DisplayUnits.
        /// </summary>
        public const string ErrorOccurredText = "????";
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("RealValueEventArgsDisplayHelper");

        /// <summary>
        /// The handler is passed straight to DisplayAsUnitsConverterExtensions, the same class
        /// whose conversions FormatLevel relies on.
        /// </summary>
        public static void RegisterDisplayFormatChangedCallback(EventHandler onDisplayFormatChanged)
        {
            DisplayAsUnitsConverterExtensions.RegisterConversionChangedCallback(onDisplayFormatChanged);
        }

        // Common logic for converting double based event args between a value and a displayable string
        // for surface GUIs. Returns the converted string, which may be ErrorOccurredText
        internal static ValueDisplayText FormatLevel(this RealValueEventArgs valueEventArgs, RealPrepareEventArgs prepareEventArgs, int? displayFunctionComponent = null)
        {
            ValueDisplayText ret;
            var displayAs = prepareEventArgs.DisplayAs;
            var displayUnits = prepareEventArgs.DisplayUnits;

            // Get the map between the true value and the display value.
            double truthValue;
            // When the args are a DisplayRealValueEventArgs, its EffectiveValue is the value
            // formatted; otherwise RealValue is used.
            var effectiveRealValueEventArgs = valueEventArgs as DisplayRealValueEventArgs;
            if (effectiveRealValueEventArgs != null)
            {
                truthValue = effectiveRealValueEventArgs.EffectiveValue;
            }
            else
            {
                truthValue = valueEventArgs.RealValue;
            }

            // The conversion must succeed for every DisplayAs, yet only some cases use its result,
            // displayVal. These are GenericRealTime, TimeMs, the presets, the pseudo-infinity
            // interval, Enumeration and the default; the rest format truthValue directly.
            if (!DisplayAsUnitsConverterExtensions.GetDisplayValue(displayAs, truthValue, displayUnits, out double displayVal))
            {
                ret = new ValueDisplayText(ErrorOccurredText);
                Logger.TraceEvent(TraceEventType.Error, 0, "RealDisplayString() failed to convert {0} into {1}", displayAs, displayUnits);
            }
            else
            {
                switch (displayAs)
                {
                    case DisplayAs.Db:
                        // Levels below -85 read as "Off", so -90 gives "Off" while -85 itself
                        // gives "-85.00" with "dB". The parser turns "Off" back into -10000.
                        ret = (truthValue < -85) ? new ValueDisplayText("Off") : FormatDecibels(truthValue, "dB");
                        break;
                    case DisplayAs.Dbu:
                        ret = FormatDecibels(truthValue, "dBu");
                        break;
                    case DisplayAs.Dbspl:
                        // Uses one decimal, so 94.26 shows as "94.3" with dBSPL units.
                        ret = new ValueDisplayText(truthValue.ToString("F1")) { UnitsSuffix = "dBSPL", Units = "dBSPL" };
                        break;
                    case DisplayAs.DbFs:
                        ret = FormatDecibels(truthValue, "dBFS");
                        break;
                    case DisplayAs.FrequencyHz:
                        // Values outside ScaledMin..ScaledMax read as "Off". Parse7327Freq maps
                        // "Off" back to whichever travel limit lies outside the scaled range.
                        if (truthValue < prepareEventArgs.ScaledMin || truthValue > prepareEventArgs.ScaledMax)
                        {
                            ret = new ValueDisplayText("Off");
                        }
                        else
                        {
                            ret = FormatFrequencyHz(truthValue, prepareEventArgs.TravelMax);
                        }
                        break;
                    case DisplayAs.GenericRealTime:
                        ret = FormatGenericRealTime(displayVal, displayUnits);
                        break;
                    case DisplayAs.Percent:
                        ret = FormatPercent(truthValue);
                        break;
                    case DisplayAs.BmpPercent:
                        // Produces the ratio form, so 75 shows as "25:75". Parse7327Percentage
                        // turns "25:75" back into 75.
                        ret = FormatBPM(truthValue);
                        break;
                    case DisplayAs.SsbBalancePercent:
                    case DisplayAs.WidthBalancePercent:
                    case DisplayAs.HeightBalancePercent:
                        ret = FormatPercent(truthValue);
                        break;
                    case DisplayAs.PercentUnipolar:
                        ret = FormatPercent(truthValue);
                        break;
                    case DisplayAs.SsbBalance:
                        // Each balance passes the range of its raw value and a letter for each
                        // side. SsbBalance uses -1..1 with L and R; width uses 0..1 with F and R,
                        // and height uses 0..1 with B and T.
                        ret = FormatBalanceDisplay(truthValue, -1, 1, 'L', 'R', displayFunctionComponent);
                        break;
                    case DisplayAs.WidthBalance:
                        ret = FormatBalanceDisplay(truthValue, 0, 1, 'F', 'R', displayFunctionComponent);
                        break;
                    case DisplayAs.HeightBalance:
                        ret = FormatBalanceDisplay(truthValue, 0, 1, 'B', 'T', displayFunctionComponent);
                        break;
                    case DisplayAs.MetersPerSec:
                        ret = FormatDecibels(truthValue, "m/s");
                        break;
                    case DisplayAs.TimeMs:
                        ret = FormatTimeMs(displayVal, displayUnits);
                        break;
                    case DisplayAs.FrontPanelPreset:
                    case DisplayAs.OutputButtonPreset:
                        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5
                        // shows as "2" and 3.5 as "4".
                        ret = new ValueDisplayText(Convert.ToInt32(displayVal).ToString());
                        break;
                    case DisplayAs.MillivoltPerMicropascal:
                        ret = new ValueDisplayText(truthValue.ToString("0.###")) { UnitsSuffix = "mV/Pa", Units = "mV/Pa" };
                        break;
                    case DisplayAs.IntervalTimeWithNonCompliantExpressionOfInfinity:
                        // displayVal passes through RealValueConstants.MapPseudoInfinityToInfinity
                        // before two-decimal formatting. The parser stores entered infinity for
                        // this format as 1e12 or -1e12.
                        ret = FormatDecibels(RealValueConstants.MapPseudoInfinityToInfinity(displayVal));
                        break;
                    case DisplayAs.Empty:
                        ret = new ValueDisplayText(String.Empty) { Units = string.Empty, UnitsSuffix = string.Empty };
                        break;
                    case DisplayAs.UnknownUnits:
                        ret = FormatDecibels(truthValue, "stn");
                        break;
                    case DisplayAs.FreqRadiansPerSecond:
                        ret = FormatDecibels(truthValue, "BPM");
                        break;
                    case DisplayAs.Loudness:
                        ret = FormatLoudness(truthValue, displayUnits);
                        break;
                    case DisplayAs.IntervalMsForEvery20dB:
                        ret = FormatDecibels(truthValue, "ms/20dB");
                        break;
                    case DisplayAs.DbTruePeak:
                        ret = FormatDecibels(truthValue, "dBTP");
                        break;
                    case DisplayAs.DelayTimeMilliMeter:
                        ret = FormatDecibels(truthValue, "m");
                        break;
                    case DisplayAs.Infinity:
                        ret = FormatApfLfoStep(truthValue);
                        break;
                    case DisplayAs.Enumeration:
                        var enumValue = Convert.ToInt32(displayVal);
                        // Returns at once instead of breaking. A value of 1 shows as "None", which
                        // the parser maps back to 1; other values show as their rounded integer.
                        return (enumValue == 1) ? new ValueDisplayText("None") : new ValueDisplayText(enumValue.ToString());

                    default:
                        // Any DisplayAs not listed shows displayVal with two decimals and no
                        // units.
                        ret = FormatDecibels(displayVal);
                        break;
                }
            }
            return ret;
        }

        #region Logic specific to numeric type

        /// <summary>
        /// Shared two-decimal formatter that puts the units in both UnitsSuffix and Units; many
        /// non-decibel formats use it too. ToString follows the current culture, so -3.456 gives
        /// "-3.46" or "-3,46". The parser turns the culture's decimal separator back into a period.
        /// </summary>
        internal static ValueDisplayText FormatDecibels(double val, string units = "")
        {
            return new ValueDisplayText(val.ToString("F2")) { UnitsSuffix = units, Units = units };
        }

        /// <summary>
        /// The value is already a percentage and is not scaled, so 12.5 gives "12.50" with "%".
        /// </summary>
        internal static ValueDisplayText FormatPercent(double val)
        {
            return FormatDecibels(val, "%");
        }

        /// <summary>
        /// Rounds to a whole percent irp and shows its complement first: 75 gives "25:75", and 30.6
        /// rounds to 31 and gives "69:31".
        /// </summary>
        private static ValueDisplayText FormatBPM(double val)
        {
            var irp = Convert.ToInt32(val);
            var nrp = 100 - irp;
            return new ValueDisplayText(new StringBuilder().Append(nrp).Append(":").Append(irp).ToString());
        }

        private static ValueDisplayText FormatBalanceDisplay(double val, double minOutput, double maxOutput, char leftOrFront, char rightOrTop, int? displayFunctionComponent)
        {
            // irp is the value's position within minOutput..maxOutput as a rounded percentage, and
            // nrp is its complement. For SsbBalance, 0.5 gives irp 100*1.5/2 = 75 and nrp 25.
            // Parse7327Balance reads back the first number of the full form: 25 gives 1 +
            // (-2)(0.25) = 0.5.
            var irp = Convert.ToInt32(100.0 * (val - minOutput) / (maxOutput - minOutput));
            var nrp = 100 - irp;
            string str;
            // A display component below 7 gets the short form, showing only the side holding more
            // than half. Null, or 7 and above, gets the full form, e.g. "L25/75R".
            if (displayFunctionComponent.HasValue && displayFunctionComponent.Value < 7)
            {
                // Abbreviated format for narrow display
                if (nrp > 50)
                {
                    // Example: SsbBalance at -1 gives irp 0 and nrp 100, shown as "L100".
                    str = new StringBuilder().Append(leftOrFront).Append(nrp).ToString();
                }
                else if (nrp < 50)
                {
                    // Example: irp 75 and nrp 25 give "75R".
                    str = new StringBuilder().Append(irp).Append(rightOrTop).ToString();
                }
                else
                {
                    // An exact 50/50 split shows both letters around "><".
                    str = string.Concat(leftOrFront.ToString(), "><", rightOrTop.ToString());
                }
            }
            else
            {
                // Full width format
                str = new StringBuilder().Append(leftOrFront).Append(nrp).Append("/").Append(irp).Append(rightOrTop).ToString();
            }

            return new ValueDisplayText(str);
        }

        private static ValueDisplayText FormatFrequencyHz(double val, double maxTravel)
        {
            ValueDisplayText valueDisplayText;
            // From 1000 upward the value is shown in kHz with two decimals, so 1234.5 gives
            // "1.23". The parser applies a multiplier of 1000 when the input contains 'k'.
            if (val >= 1000.0)
            {
                valueDisplayText = new ValueDisplayText((val / 1000.0).ToString("F2")) { UnitsSuffix = "kHz" };
            }
            else
            {
                // Below 1 kHz, the decimals shrink as the travel range grows. A maxTravel of 20000
                // gives F0, so 440.4 shows "440"; 50 gives F1; 10 or less keeps F2.
                var formatString = "F2";
                if (maxTravel > 10) formatString = "F1";
                if (maxTravel > 100) formatString = "F0";

                valueDisplayText = new ValueDisplayText(val.ToString(formatString)) { UnitsSuffix = "Hz" };
            }

            // Units copies the chosen suffix so that both fields agree.
            valueDisplayText.Units = valueDisplayText.UnitsSuffix;
            return valueDisplayText;
        }

        // Create time string with appropiate units.
        private static ValueDisplayText FormatTimeMs(double truthValue, DisplayUnits displayUnits)
        {
            ValueDisplayText ret;
            // The parameter named truthValue receives displayVal, already converted to
            // displayUnits. Each unit gets fixed decimals: UnitsMs turns 12.3456 into "12.346",
            // and UnitsS uses four decimals.
            switch (displayUnits)
            {
                case DisplayUnits.UnitsNumeric:
                    // Numeric units round to a whole number, with no suffix set in this case.
                    ret = new ValueDisplayText(Convert.ToInt32(truthValue).ToString());
                    break;
                case DisplayUnits.UnitsS:
                    ret = new ValueDisplayText(truthValue.ToString("F4")) { UnitsSuffix = "s" };
                    break;
                case DisplayUnits.UnitsMs:
                    ret = new ValueDisplayText(truthValue.ToString("F3")) { UnitsSuffix = "ms" };
                    break;
                case DisplayUnits.UnitsFr:
                    ret = new ValueDisplayText(truthValue.ToString("F2")) { UnitsSuffix = "Fr" };
                    break;
                case DisplayUnits.UnitsMeters:
                    ret = new ValueDisplayText(truthValue.ToString("F2")) { UnitsSuffix = "m" };
                    break;
                case DisplayUnits.UnitsCentiMeter:
                    ret = new ValueDisplayText(truthValue.ToString("F2")) { UnitsSuffix = "cm" };
                    break;
                case DisplayUnits.UnitsFeet:
                    ret = new ValueDisplayText(truthValue.ToString("F2")) { UnitsSuffix = "ft" };
                    break;
                case DisplayUnits.UnitsInches:
                    ret = new ValueDisplayText(truthValue.ToString("F2")) { UnitsSuffix = "in" };
                    break;
                default:
                    // Unhandled units are traced as an error and shown with the current culture's
                    // default "F" precision.
                    Logger.TraceEvent(TraceEventType.Error, 0, "DelayDisplayString(): Don't know how to display as {0}", displayUnits);
                    ret = new ValueDisplayText(truthValue.ToString("F"));
                    break;
            }
            ret.Units = ret.UnitsSuffix;
            return ret;
        }

        // Create time string with appropiate units.
        private static ValueDisplayText FormatGenericRealTime(double truthValue, DisplayUnits displayUnits)
        {
            ValueDisplayText ret;
            // Also receives displayVal. Numeric units show milliseconds with two decimals,
            // seconds, minutes and BPM show whole numbers, and Hz shows three decimals.
            switch (displayUnits)
            {
                case DisplayUnits.UnitsNumeric:
                    ret = new ValueDisplayText(truthValue.ToString("F2")) { UnitsSuffix = "ms" };
                    break;
                case DisplayUnits.UnitsS:
                    ret = new ValueDisplayText(truthValue.ToString("F0")) { UnitsSuffix = "s" };
                    break;
                case DisplayUnits.UnitsMinutes:
                    // Minutes and BPM are the only cases in this switch that set
                    // SeparateUnitsWithSpace.
                    ret = new ValueDisplayText(truthValue.ToString("F0")) { UnitsSuffix = "min", SeparateUnitsWithSpace = true };
                    break;
                case DisplayUnits.UnitsBPM:
                    ret = new ValueDisplayText(truthValue.ToString("F0")) { UnitsSuffix = "BPM", SeparateUnitsWithSpace = true };
                    break;
                case DisplayUnits.UnitsHz:
                    ret = new ValueDisplayText(truthValue.ToString("F3")) { UnitsSuffix = "Hz" };
                    break;
                default:
                    Logger.TraceEvent(TraceEventType.Error, 0, "TimeDisplayString(): Don't know how to display as {0}", displayUnits);
                    ret = new ValueDisplayText(truthValue.ToString("F"));
                    break;
            }
            ret.Units = ret.UnitsSuffix;
            return ret;
        }

        private static ValueDisplayText FormatLoudness(double val, DisplayUnits displayUnits)
        {
            // Four loudness units get their own suffix; any other DisplayUnits falls back to two
            // decimals with no units.
            return (displayUnits == DisplayUnits.UnitsLkfs) ? FormatDecibels(val, "LKFS") :
                    ((displayUnits == DisplayUnits.UnitsLufs) ? FormatDecibels(val, "LUFS") :
                    ((displayUnits == DisplayUnits.UnitsLk) ? FormatDecibels(val, "LK") :
                    ((displayUnits == DisplayUnits.UnitsLu) ? FormatDecibels(val, "LU") :
                    FormatDecibels(val))));
        }

        private static ValueDisplayText FormatApfLfoStep(double val)
        {
            // The infinity test uses the truncated integer while the text rounds, so 3.9 is tested
            // as 3 but shown as "4". The parser turns "Infinity" into int.MaxValue for this
            // format.
            return FXConstants.AutoPanLfoStepsIsConsideredInfinite((int)val) ? new ValueDisplayText("Infinity") : new ValueDisplayText(val.ToString("F0"));
        }
        #endregion
    }
}
