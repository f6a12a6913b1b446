/*
 * Turns a real value into display text, with the format chosen by the DisplayAs and DisplayUnits
 * in the prepare arguments. RealDisplayString takes the effective value when the argument is a
 * DisplayRealValueEventArgs and asks DisplayAs to convert it into the display units. It then picks
 * a per-case formatter, or logs an error and returns the unknown text if the conversion fails. The
 * formatters build ValueDisplayText objects holding the number text and a units suffix, and
 * several copy that suffix into Units so the two match. The callback registration only forwards to
 * the converter extensions.
 */
namespace PRIRORA.DisplayUtils {
    using System;
    using System.Diagnostics;
    using System.Text;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Constants;
    using PRIRORA.Severity;

    internal static class RealValueEventArgsDisplayHelper {
        /// <summary>
        /// RealDisplayString returns this text when DisplayAs cannot convert the value into the
        /// display units.
        /// </summary>
        public const string UnknownDisplayText = "????";
        /// <summary>
        /// The conversion failure and the unknown-unit branches in the delay and time formatters
        /// log their errors here.
        /// </summary>
        private static readonly SeverityTraceSource log = new SeverityTraceSource(
            "RealValueEventArgsDisplayHelper", true);

        /// <summary>
        /// Forwards the callback to DisplayAsUnitsConverterExtensions; this class keeps no list of
        /// callbacks of its own.
        /// </summary>
        public static void RegisterConversionChangedCallback(EventHandler callback) {
            DisplayAsUnitsConverterExtensions.RegisterConversionChangedCallback(callback);
        }

        /// <summary>
        /// Only the two balance cases use maxLength: a value below 7 selects their compact form.
        /// Every other case ignores it.
        /// </summary>
        internal static ValueDisplayText RealDisplayString(
            this RealValueEventArgs realValue,
            RealPrepareEventArgs prepareArgs,
            int? maxLength = null) {
            ValueDisplayText displayText;
            var displayAs = prepareArgs.DisplayAs;
            var displayUnits = prepareArgs.DisplayUnits;

            double value;
            // A DisplayRealValueEventArgs supplies its EffectiveValue in place of the raw
            // RealValue; any other argument uses RealValue.
            var displayRealValue = realValue as DisplayRealValueEventArgs;
            if (displayRealValue != null) {
                value = displayRealValue.EffectiveValue;
            } else {
                value = realValue.RealValue;
            }

            double displayValue;
            // The converted displayValue is computed before the switch, so a failed conversion
            // returns the unknown text even for cases that go on to format the raw value.
            if (!displayAs.GetDisplayValue(
                    value,
                    displayUnits,
                    out displayValue)) {
                displayText = new ValueDisplayText(UnknownDisplayText);

                log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RealDisplayString() failed to convert {0} into {1}",
                    displayAs,
                    displayUnits);
                return displayText;
            } else {
                // Some cases format the raw value and others the converted displayValue. Time,
                // delay, selrifen, infinite ratio and the default case use the converted one.
                switch (displayAs) {
                case DisplayAs.GaindB:
                    // The test is strict, so -90 shows Off while -85 shows -85.00 dB. A parsed Off
                    // becomes -10000, which falls on the Off side here.
                    displayText = value < -85 ? new ValueDisplayText("Off") : NumberDisplayString(value, "dB");
                    break;

                case DisplayAs.dBu:
                    displayText = NumberDisplayString(value, "dBu");
                    break;

                case DisplayAs.dBSPL:
                    // Uses one decimal rather than NumberDisplayString's two, so 94.27 shows as
                    // 94.3 with dBSPL units.
                    displayText = new ValueDisplayText(value.ToString("F1")) {
                        UnitsSuffix = "dBSPL",
                        Units = "dBSPL",
                    };
                    break;

                case DisplayAs.dBFSLevel:
                    displayText = NumberDisplayString(value, "dBFS");
                    break;

                case DisplayAs.Hz:
                    // Values outside ScaledMin to ScaledMax, ends included as in range, show Off.
                    // ParseFrequency turns Off back into a travel bound that lies beyond the
                    // scaled range.
                    if ((value < prepareArgs.ScaledMin) || (value > prepareArgs.ScaledMax)) {
                        displayText = new ValueDisplayText("Off");
                    } else {
                        // TravelMax is passed in only so the formatter can pick how many decimals
                        // to show below 1 kHz.
                        displayText = FrequencyDisplayString(value, prepareArgs.TravelMax);
                    }
                    break;

                case DisplayAs.TimeSEC:
                    // The time case formats the converted value in the display units, not the raw
                    // value.
                    displayText = TimeDisplayString(displayValue, displayUnits);
                    break;

                case DisplayAs.VUbridge:
                    displayText = RatioDisplayString(value);
                    break;

                case DisplayAs.Ratio:
                    displayText = PercentDisplayString(value);
                    break;

                case DisplayAs.Percent:
                case DisplayAs.PeakReductionPercent:
                    displayText = PercentDisplayString(value);
                    break;

                case DisplayAs.PhaseRotatorAngle:
                    displayText = PercentDisplayString(value);
                    break;

                case DisplayAs.DisplayBalance:
                    // Maps -1 to 1 onto percentages with L and R, so 0 gives right 50 and left 50,
                    // shown as L50/50R.
                    displayText = BalanceDisplayString(value, -1.0D, 1.0D, 'L', 'R', maxLength);
                    break;

                case DisplayAs.DisplayBalanceFB:
                    // Front/rear balance runs from 0 to 1, so 0.25 gives right 25 and left 75,
                    // shown as F75/25R in the full form.
                    displayText = BalanceDisplayString(value, 0.0D, 1.0D, 'F', 'R', maxLength);
                    break;

                case DisplayAs.SpeedMS:
                    displayText = NumberDisplayString(value, "m/s");
                    break;

                case DisplayAs.TimeMSEC:
                    displayText = DelayDisplayString(displayValue, displayUnits);
                    break;

                case DisplayAs.SelriFen:
                    // Convert.ToInt32 rounds the converted value to the nearest integer and sends
                    // halves to the even neighbour, so 2.5 shows as 2.
                    displayText = new ValueDisplayText(Convert.ToInt32(displayValue).ToString());
                    break;

                case DisplayAs.Sensitivity:
                    // The format keeps up to three decimals and drops trailing zeros, so 1.5 shows
                    // as 1.5 and 2.0 as 2.
                    displayText = new ValueDisplayText(value.ToString("0.###")) {
                        UnitsSuffix = "mV/Pa",
                        Units = "mV/Pa",
                    };
                    break;

                case DisplayAs.InfiniteRatio:
                    // The converted value passes through MapPseudoInfinityToInfinity first, then
                    // shows with two decimals and no units.
                    displayText = NumberDisplayString(RealValueConstants.MapPseudoInfinityToInfinity(displayValue));
                    break;

                case DisplayAs.ToLua:
                    // Text, Units and UnitsSuffix are all set empty, so nothing is shown for this
                    // case.
                    displayText = new ValueDisplayText(string.Empty) {
                        Units = string.Empty,
                        UnitsSuffix = string.Empty,
                    };
                    break;

                case DisplayAs.DiskSpaceSTN:
                    displayText = NumberDisplayString(value, "stn");
                    break;

                default:
                    // Any DisplayAs without its own case shows the converted value with two
                    // decimals and no units.
                    displayText = NumberDisplayString(displayValue);
                    break;
                }

            }
            return displayText;
        }

        /// <summary>
        /// F2 formats with the current culture and rounds to two decimals, so 3.14159 gives 3.14.
        /// The units default to empty, so the suffix and Units are blank unless given.
        /// </summary>
        internal static ValueDisplayText NumberDisplayString(
            double value,
            string units = "") {
            return new ValueDisplayText(value.ToString("F2")) {
                UnitsSuffix = units,
                Units = units,
            };
        }

        internal static ValueDisplayText PercentDisplayString(double value) {
            return NumberDisplayString(value, "%");
        }

        private static ValueDisplayText RatioDisplayString(double value) {
            // The value is the second share, rounded to an integer, and the first share is what
            // remains of 100. So 30 gives 70:30, and ParseRatio turns 70:30 back into
            // 100*30/(70+30) = 30.
            var second = Convert.ToInt32(value);
            var first = 100 - second;
            var text = new StringBuilder().Append(first).Append(":").Append(
                second).ToString();
            return new ValueDisplayText(text);
        }

        private static ValueDisplayText BalanceDisplayString(
            double value,
            double minimum,
            double maximum,
            char leftChar,
            char rightChar,
            int? maxLength) {
            // The value is scaled to a 0 to 100 share for the right side, and the left gets the
            // rest. For example, -0.5 in the range -1 to 1 gives right 25 and left 75.
            var rightPercent = Convert.ToInt32(
                100.0D * (value - minimum) / (maximum - minimum));
            var leftPercent = 100 - rightPercent;
            string text;
            // The compact form shows only the larger side, such as L75 or 75R. An even split shows
            // the two letters around "><".
            if (maxLength.HasValue && (maxLength.Value < 7)) {
                if (leftPercent > 50) {
                    text = new StringBuilder().Append(leftChar).Append(leftPercent).
                                    ToString();
                } else if (leftPercent < 50) {
                    text = new StringBuilder().Append(rightPercent).Append(rightChar).ToString();
                } else {
                    text = new StringBuilder().Append(leftChar).Append("><").Append(rightChar).
                                    ToString();
                }
            } else {
                // The full form always shows both shares, such as L75/25R. Its first number is the
                // left share that ParseBalance reads back.
                text = new StringBuilder().Append(leftChar).Append(leftPercent).Append("/")
                                .Append(rightPercent).Append(rightChar).ToString();
            }

            return new ValueDisplayText(text);
        }

        private static ValueDisplayText FrequencyDisplayString(double frequency, double travelMax) {
            ValueDisplayText displayText;
            // Values of 1000 or more switch to kHz with two decimals, so 1500 gives 1.50 kHz.
            if (frequency >= 1000.0D) {
                var kiloHertz = new ValueDisplayText((frequency / 1000.0D).ToString("F2")) {
                    UnitsSuffix = "kHz",
                };
                displayText = kiloHertz;
            } else {
                // Below 1 kHz the decimals depend on the control's top travel: up to 10 gives two,
                // up to 100 gives one, above that none. So with TravelMax 20000, a value of 440
                // shows as 440 Hz.
                var format = travelMax <= 10.0D
                    ? "F2"
                    : travelMax <= 100.0D ? "F1" : "F0";

                displayText = new ValueDisplayText(frequency.ToString(format)) {
                    UnitsSuffix = "Hz",
                };
            }

            // Both branches copy the suffix into Units here, so each set its suffix only in its
            // initializer.
            displayText.Units = displayText.UnitsSuffix;
            return displayText;
        }

        private static ValueDisplayText DelayDisplayString(
            double value,
            DisplayUnits units) {
            ValueDisplayText displayText;

            // Samples round to an integer with no suffix. Seconds get four decimals, milliseconds
            // three, and the distance units two.
            switch (units) {
            case DisplayUnits.Samples:
                int i = Convert.ToInt32(value);
                displayText = new ValueDisplayText(i.ToString());
                break;

            case DisplayUnits.Seconds:
                var seconds = new ValueDisplayText(value.ToString("F4")) { UnitsSuffix = "s" };
                displayText = seconds;
                break;

            case DisplayUnits.Milliseconds:
                var milliseconds = new ValueDisplayText(value.ToString("F3")) { UnitsSuffix = "ms" };
                displayText = milliseconds;
                break;

            case DisplayUnits.Meters:
                var meters = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "m" };
                displayText = meters;
                break;

            case DisplayUnits.Centimeters:
                var centimeters = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "cm" };
                displayText = centimeters;
                break;

            case DisplayUnits.Feet:
                var feet = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "ft" };
                displayText = feet;
                break;

            case DisplayUnits.Inches:
                var inches = new ValueDisplayText(value.ToString("F2")) { UnitsSuffix = "in" };
                displayText = inches;
                break;

            default:
                log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "DelayDisplayString(): Don't know how to display as {0}",
                    units);

                // An unknown unit is logged and falls back to the general number format.
                displayText = new ValueDisplayText(value.ToString());
                break;
            }

            // Units is made to match whatever suffix the chosen case set.
            displayText.Units = displayText.UnitsSuffix;
            return displayText;
        }

        private static ValueDisplayText TimeDisplayString(
            double value,
            DisplayUnits units) {
            ValueDisplayText displayText;
            switch (units) {
            case DisplayUnits.Samples:
                displayText = NumberDisplayString(value, "ms");
                break;

            case DisplayUnits.Beats:
                // Beats round to a whole number and ask for a space before the BPM suffix; it is
                // the only formatter here that sets SeparateUnitsWithSpace.
                var beats = new ValueDisplayText(value.ToString("F0")) {
                    UnitsSuffix = "BPM",
                    SeparateUnitsWithSpace = true,
                };
                displayText = beats;
                break;

            case DisplayUnits.Hertz:
                // Hertz keeps three decimals, so 1.2345 shows as 1.235 Hz.
                var hertz = new ValueDisplayText(value.ToString("F3")) {
                    UnitsSuffix = "Hz",
                };
                displayText = hertz;
                break;

            default:
                log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "TimeDisplayString(): Don't know how to display as {0}",
                    units);

                displayText = new ValueDisplayText(value.ToString());
                break;
            }

            displayText.Units = displayText.UnitsSuffix;
            return displayText;
        }
    }
}
