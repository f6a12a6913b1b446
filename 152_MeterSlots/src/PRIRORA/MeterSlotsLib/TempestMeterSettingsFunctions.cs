/*
 * Registers the console-wide meter settings as assigner functions in one call: attack, release,
 * peak-hold and overload-hold as real values, and, when the option allows a variable signal meter
 * scale, a scale choice plus one switch per scale. None of the created objects are kept here. Both
 * unlimited-hold flags are fixed to false, so the hold ranges top out at 10 and 60.
 */
using System.Collections.Generic;
using PRIRORA.MeterSlotsLib;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;

namespace PRIRORA.MeterSlotsLib
{
    public static class TempestMeterSettingsFunctions
    {
        /// <summary>
        /// Used as the maximum of each hold range while the matching unlimited flag is false.
        /// </summary>
        private const double MaxPeakHoldDuration = 10.0;
        private const double MaxOverloadHoldDuration = 60.0;

        /// <summary>
        /// Fixed to false, so each ternary below takes its second branch: the maximum is the Max
        /// constant and the last argument is NaN.
        /// </summary>
        private static bool HasUnlimitedPeakHold => false;

        private static bool HasUnlimitedOverloadHold => false;

        public static void CreateAssignerFunctions()
        {
            // The instant-attack option gives a default of 0.0, otherwise 1.0.
            var attackRateDefaultValue = Options.Options.IsMeterBallisticAttackRateInstant ? 0.0 : 1.0;
            new MeterSettingRealGenericFunction("MeterAttackRate", 0, AssignerRegularity.PerConsole, 0,
                new[] { "Att", "Attack Ratio" }, 10.0, attackRateDefaultValue, 100.0);
            new MeterSettingRealGenericFunction("MeterReleaseRate", 0, AssignerRegularity.PerConsole, 0,
                new[] { "Rel", "Release Ratio" }, 500.0, 100.0, 1000.0);
            // With HasUnlimitedPeakHold false this passes 10.0 and then NaN; were it true it would
            // pass 1e12 and then 10.0.
            new MeterSettingRealGenericFunction("MeterPeakHoldDuration", 0,
                AssignerRegularity.PerConsole, 0, new[] { "PkH", "Peak Hold Duration" }, 1.0, 0.0,
                HasUnlimitedPeakHold ? 1e12 : MaxPeakHoldDuration, double.NaN,
                HasUnlimitedPeakHold ? MaxPeakHoldDuration : double.NaN);
            // Same pattern as peak hold: false passes 60.0 and then NaN, true would pass 1e12 and
            // then 60.0.
            new MeterSettingRealGenericFunction("MeterOverloadHoldDuration", 0, AssignerRegularity.PerConsole,
                0, new[] { "OvH", "Overload Hold Duration" }, 5.0, 0.0,
                HasUnlimitedOverloadHold ? 1e12 : MaxOverloadHoldDuration, double.NaN,
                HasUnlimitedOverloadHold ? MaxOverloadHoldDuration : double.NaN);

            // Without this option neither the scale function nor any scale switch is created.
            if (Options.Options.HasVariableSignalMeterScale)
            {
                var defaultMeterScale = MeterScale.LiveSignalMinus42Sensitivity;

                // This order sets the order in which the switches below are created.
                var allScaleValues = new[]
                {
                    MeterScale.LiveSignalMinus42Sensitivity,
                    MeterScale.LiveSignalMinus60Sensitivity
                };

                // Legends keyed by scale, short form first, then the long form.
                var legendValues = new Dictionary<MeterScale, string[]>
                {
                    { MeterScale.LiveSignalMinus42Sensitivity, new[] { "-42", "-42dB" } },
                    { MeterScale.LiveSignalMinus60Sensitivity, new[] { "-60", "-60dB" } }
                };

                // create overall meter scale function
                var meterScaleFunction = new MeterScaleFunction(
                    new FunctionId("SignalMeterScale", AssignerRegularity.PerConsole, 0, 0), new[] { "Scl", "Meter Scale" },
                    defaultMeterScale, allScaleValues);

                // add a switch for each potential value
                foreach (var meterScale in allScaleValues)
                {
                    // Both listed scales have entries, so each switch receives its pair of
                    // legends; a key missing from the dictionary would leave the variable null.
                    legendValues.TryGetValue(meterScale, out var legendValuesForScale);

                    // Each switch is tied to the scale function by its id and is named after the
                    // scale, e.g. "SignalMeterScale.LiveSignalMinus60Sensitivity".
                    new EnumToSwitch<MeterScale>(meterScaleFunction.GenericAssignerFunction.Id,
                        $"SignalMeterScale.{meterScale}",
                        legendValuesForScale, meterScale);
                }
            }
        }

    }
}
