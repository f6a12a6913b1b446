/*
 * Turns a real value from the network into the text, units and suffix shown for a control,
 * choosing the format from the control definition's DisplayAs and DisplayUnits. RealDisplayString
 * first runs the DisplayAs conversion. If that fails, the text is "????" and an error is traced;
 * otherwise a switch hands the value to one of the formatters. Some cases format the converted
 * value and others the raw value. The formatters that add units set Units to the same text as
 * UnitsSuffix.
 */
using System.Diagnostics;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.Severity;
using System;
using PRIRORA.DisplayUtils;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Extension methods which create suitable strings for presenting NetworkTypes.RealNetworkValue as text in the User Interface.
    /// </summary>
    internal static class RealValueEventArgsDisplayHelper
    {
        /// <summary>
        /// Receives the conversion and unknown-unit errors traced below.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("RealValueEventArgsDisplayHelper", true);

        /// <summary>
        /// Text shown when the DisplayAs conversion reports failure.
        /// </summary>
        public const string NotApplicableString = "????";

        /// <summary>
        /// Passes the handler on to DisplayAsUnitsConverterExtensions; nothing is stored here.
        /// </summary>
        public static void RegisterConversionChangedCallback(EventHandler conversionChanged)
        {
            DisplayAsUnitsConverterExtensions.RegisterConversionChangedCallback(conversionChanged);
        }

        /// <summary>
        /// convert NetworkValue to a string possibly involving scaling and units. 
        /// </summary>
        /// <remarks>
        /// <para>
        /// The arguments used for this are the control definition, containing <see cref="RealPrepareEventArgs.DisplayAs"/> and <see cref="RealPrepareEventArgs.DisplayUnits"/>
        /// which determine the mapping function and displayed units for the conversion, respectively.
        /// </para>
        /// </remarks>
        internal static ValueDisplayText RealDisplayString(this RealValueEventArgs value, RealPrepareEventArgs controldef, int? decimals = null)
        {
            // decimals only matters for the two balance formats, where a value below 7 picks the
            // short one-sided text.
            ValueDisplayText result;
            var displayAs    = controldef.DisplayAs;
            var displayUnits = controldef.DisplayUnits;
            double realValue;
            // A DisplayRealValueEventArgs supplies EffectiveValue instead of RealValue, so the
            // text follows the effective value when one exists.
            var displayRealValue = value as DisplayRealValueEventArgs;
            if (displayRealValue != null)
                 realValue = displayRealValue.EffectiveValue;
            else
                 realValue = value.RealValue;
            double dV;
            // dV is the value converted for displayUnits. Only SimpleRatio, DelaySeconds, the two
            // button states, Integer and default show it; the other cases format the raw value and
            // use the call only as a check.
            if (!displayAs.GetDisplayValue(realValue, displayUnits, out dV))
            {
                result = new ValueDisplayText( NotApplicableString);
                Trace.TraceEvent(TraceEventType.Error, 0, "RealDisplayString() failed to convert {0} into {1}", displayAs, displayUnits);
            }
            else
            {
                switch(displayAs)
                {
                    case DisplayAs.PlusMinusDb:
                        // Anything below -85 shows as Off; the parser turns typed Off back into
                        // -10000 before calibration.
                        result = (realValue < -85) ? new ValueDisplayText("Off") : FormatWithUnits(realValue, "dB") ;
                        break;
                    case DisplayAs.OffsetDb:
                        result = FormatWithUnits(realValue, "dBu");
                        break;
                    case DisplayAs.OffsetDBSPL:
                        result = new ValueDisplayText(realValue.ToString("F1")) {UnitsSuffix = "dBSPL", Units = "dBSPL"};
                        break;
                    case DisplayAs.PlusMinusDBFS:
                        result = FormatWithUnits(realValue, "dBFS");
                        break;
                    case DisplayAs.Frequency:
                        // Values outside ScaledMin..ScaledMax show as Off; the parser maps Off to
                        // TravelMin or TravelMax when that limit lies outside the scaled range.
                        if ((realValue < controldef.ScaledMin)  || (realValue > controldef.ScaledMax))
                        {
                            result = new ValueDisplayText("Off");
                        }
                        else
                        {
                            result = FormatFrequency(realValue, controldef.TravelMax);
                        }
                        break;
                    case DisplayAs.SimpleRatio:
                        result = FormatTime(dV, displayUnits);
                        break;
                    case DisplayAs.PanPercent:
                        result = FormatPercent(realValue);
                        break;
                    case DisplayAs.MirrorRatio:
                        result = FormatRatio(realValue);
                        break;
                    case DisplayAs.SymmPercent:
                    case DisplayAs.Percentage:
                        result = FormatPercent(realValue);
                        break;
                    case DisplayAs.PositiveFloat:
                        result = FormatPercent(realValue);
                        break;
                    case DisplayAs.Panoramix:
                        // Panoramix spans -1 to +1 with sides L and R; Panpercent below spans 0 to
                        // 1 with sides F and R.
                        result = FormatBalance(realValue, -1, +1, 'L', 'R', decimals);
                        break;
                    case DisplayAs.Panpercent:
                        result = FormatBalance(realValue, 0, 1, 'F', 'R', decimals);
                        break;
                    case DisplayAs.VelocityUnits:
                        result = FormatWithUnits(realValue, "m/s");
                        break;
                    case DisplayAs.DelaySeconds:
                        result = FormatDelay(dV, displayUnits);
                        break;
                    case DisplayAs.ButtonState:
                    case DisplayAs.PlacementButton:
                        // Convert.ToInt32 rounds half to even, so 2.5 shows as 2.
                        result = new ValueDisplayText(Convert.ToInt32(dV).ToString());
                        break;
                    case DisplayAs.Sensitivity:
                        result = new ValueDisplayText(realValue.ToString("0.###")) {UnitsSuffix = "mV/Pa", Units = "mV/Pa"}; 
                        break;
                    case DisplayAs.Integer:
                        result = FormatWithUnits(RealValueConstants.MapPseudoInfinityToInfinity(dV));
                        break;
                    case DisplayAs.Textual:
                        result = new ValueDisplayText(string.Empty) {Units = string.Empty, UnitsSuffix = string.Empty};
                        break;
                    case DisplayAs.Semitones:
                        result = FormatWithUnits(realValue, "stn");
                        break;
                    case DisplayAs.BeatsPerMinute:
                        result = FormatWithUnits(realValue, "BPM");
                        break;
                    case DisplayAs.Loudness:
                        result = FormatLoudness(realValue, displayUnits);
                        break;
                    case DisplayAs.DecayRate:
                        result = FormatWithUnits(realValue, "ms/20dB");
                        break;
                    case DisplayAs.TruePeak:
                        result = FormatWithUnits(realValue, "dBTP");
                        break;
                    default:
                        result = FormatWithUnits(dV);
                        break;
                }
            }
            return (result);
        }

        /// <summary>
        /// Two fixed decimals in the current culture, with the same string used as suffix and
        /// Units; the default empty s leaves both empty.
        /// </summary>
        internal static ValueDisplayText FormatWithUnits(double value, string s = "")
        {
            return new ValueDisplayText(value.ToString("F2")) {UnitsSuffix = s, Units = s};
        }

        internal static ValueDisplayText FormatPercent(double value)
        {
            return FormatWithUnits(value, "%");
        }

        /// <summary>
        /// Shows the rounded value as the right side and its complement to 100 as the left, so 30
        /// gives "70:30"; ParseRatio turns that text back into 30.
        /// </summary>
        static ValueDisplayText FormatRatio(double value)
        {
            var intValue      = Convert.ToInt32(value);
            var remainder     = 100-intValue;
            var stringText     = new StringBuilder().Append(remainder).Append(":").Append(intValue).ToString();
            return (new ValueDisplayText(stringText));
        }

        /// <summary>
        /// Scales value to a 0..100 right-hand share and gives the rest to the left. Example for
        /// Panoramix: 0.5 gives right = round(100*1.5/2) = 75 and left 25, shown as "L25/75R", or
        /// as "75R" in the short form.
        /// </summary>
        static ValueDisplayText FormatBalance(double value, double minus, double plus, char left, char right, int? decimals)
        {
            var rightValue = Convert.ToInt32(100.0*(value-minus)/(plus-minus));
            var leftValue  = 100-rightValue;
            string displayString;
            // The short form is used only when decimals is given and is under 7; a null decimals
            // means the two-sided form.
            var useLong = decimals.HasValue? ((decimals.Value < 7)) : false;
            if (useLong)
            {
                // The short form names only the larger side, and an even 50/50 split shows as
                // "L><R".
                if (leftValue > 50)
                {
                    displayString = new StringBuilder().Append(left).Append(leftValue).ToString();                    
                }
                else if (leftValue < 50)
                {
                    displayString = new StringBuilder().Append(rightValue).Append(right).ToString();                    
                }
                else
                {
                    displayString = left + "><" + right;
                }
            }
            else
            {
                displayString = new StringBuilder().Append(left).Append(leftValue).Append("/").Append(rightValue).Append(right).ToString();                
            }
            return (new ValueDisplayText(displayString));
        }

        /// <summary>
        /// From 1000 Hz up the value is shown in kHz with two decimals, so 1500 shows as "1.50"
        /// kHz; below that the number of decimals depends on the control's TravelMax.
        /// </summary>
        static ValueDisplayText FormatFrequency(double realValue, double maximumFrequency)
        {
            ValueDisplayText result;
            if (realValue >= 1000.0)
            {
                result = new ValueDisplayText((realValue/1000.0).ToString("F2")) {UnitsSuffix = "kHz"};
            }
            else
            {
                // A TravelMax up to 10 gives two decimals, up to 100 gives one, and anything
                // larger gives none, so 250 on a control reaching 20000 shows as "250".
                var format = maximumFrequency <= 10 ? "F2" : maximumFrequency <= 100 ? "F1" : "F0";
                result     = new ValueDisplayText(realValue.ToString(format)) {UnitsSuffix = "Hz"};
            }
            result.Units = result.UnitsSuffix;
            return (result);
        }

        /// <summary>
        /// Formats an already converted delay with a fixed precision for each unit; unknown units
        /// are traced and shown with default ToString formatting and no suffix.
        /// </summary>
        static ValueDisplayText FormatDelay(double realValue, DisplayUnits displayUnits)
        {
            ValueDisplayText result;
            switch (displayUnits)
            {
                case DisplayUnits.Sample :
                {
                    // Samples are shown as whole numbers, rounded half to even by Convert.ToInt32.
                    var sampleValue = Convert.ToInt32(Convert.ToInt32(realValue));
                    result          = new ValueDisplayText(sampleValue.ToString());
                }
                    break;
                case DisplayUnits.Seconds:
                {
                    result = new ValueDisplayText(realValue.ToString("F4")) { UnitsSuffix = "s" };
                }
                    break;
                case DisplayUnits.Milliseconds:
                {
                    result = new ValueDisplayText(realValue.ToString("F3")) {UnitsSuffix = "ms"};
                }
                    break;
                case DisplayUnits.FrameInverse:
                {
                    result = new ValueDisplayText(realValue.ToString("F2")) {UnitsSuffix = "Fr"};
                }
                    break;
                case DisplayUnits.Meters:
                {
                    result = new ValueDisplayText(realValue.ToString("F2")) {UnitsSuffix = "m"};
                }
                    break;
                case DisplayUnits.Centimetres:
                {
                    result = new ValueDisplayText(realValue.ToString("F2")) {UnitsSuffix = "cm"};
                }
                    break;
                case DisplayUnits.Feet:
                {
                    result = new ValueDisplayText(realValue.ToString("F2")) {UnitsSuffix = "ft"};
                }
                    break;
                case DisplayUnits.Inches:
                {
                    result = new ValueDisplayText(realValue.ToString("F2")) {UnitsSuffix = "in"};
                }
                    break;
                default:
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,"DelayDisplayString(): Don't know how to display as {0}", displayUnits);
                    result = new ValueDisplayText(realValue.ToString());
                    break;
                }
            }
            // Copies the suffix into Units after the switch, so every branch ends with both fields
            // equal.
            result.Units = result.UnitsSuffix;
            return (result);
        }

        /// <summary>
        /// Formats the converted SimpleRatio value by unit: Tempo as a whole BPM count with a space
        /// before the suffix, and Hertz with three decimals; unknown units are traced and shown
        /// unformatted.
        /// </summary>
        static ValueDisplayText FormatTime(double realValue, DisplayUnits displayUnits)
        {
            ValueDisplayText result;
            switch (displayUnits)
            {
                case DisplayUnits.Sample:
                    result = FormatWithUnits(realValue, "ms");
                    break;
                case DisplayUnits.Tempo:
                    {
                        result = new ValueDisplayText(realValue.ToString("F0")) {UnitsSuffix = "BPM", SeparateUnitsWithSpace = true};
                    }
                    break;
                case DisplayUnits.Hertz:
                    {
                        result = new ValueDisplayText(realValue.ToString("F3")) { UnitsSuffix = "Hz" };
                    }
                    break;
                default:
                    Trace.TraceEvent(TraceEventType.Error, 0, "TimeDisplayString(): Don't know how to display as {0}", displayUnits);
                    result = new ValueDisplayText(realValue.ToString());
                    break;
            }
            result.Units = result.UnitsSuffix;
            return (result);
        }

        /// <summary>
        /// Picks the loudness suffix for the unit; any other unit gets two decimals and no suffix.
        /// </summary>
        static ValueDisplayText FormatLoudness(double realValue, DisplayUnits displayUnits)
        {
            switch (displayUnits)
            {
                case DisplayUnits.DecibelKfs :
                    return (FormatWithUnits(realValue, "LKFS"));
                case DisplayUnits.DecibelLfs:
                    return (FormatWithUnits(realValue, "LUFS"));
                case DisplayUnits.DecibelK:
                    return (FormatWithUnits(realValue, "LK"));
                case DisplayUnits.DecibelLoudnessUnits:
                    return (FormatWithUnits(realValue, "LU"));    
                default:
                    return (FormatWithUnits(realValue));
            }
        }
    }
}
