using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.Options;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    public static class TempestMeterSettingsControls
    {
        /// <summary>
        /// Builds the global attack, release, peak-hold and overload-hold controls on the main
        /// meter and hands them to MeterSettings. These four have no initial value argument.
        /// </summary>
        public static void CreateAssignerControls()
        {
            var meterAttackRate = new FunctionViewerControl(
                new NetworkFunctionId(functionName: "MeterAttackRate",
                    regularity: AssignerRegularity.GlueCommonValue,
                    binding: 0,
                    rotaryCount: 0,
                    location: AssignerFunctionLocation.MainMeter),
                null);

            var MeterReleaseRate = new FunctionViewerControl(
                new NetworkFunctionId(functionName: "MeterReleaseRate",
                    regularity: AssignerRegularity.GlueCommonValue,
                    binding: 0,
                    rotaryCount: 0,
                    location: AssignerFunctionLocation.MainMeter),
                null);

            var meterPeakHoldDuration = new FunctionViewerControl(
                new NetworkFunctionId(functionName: "MeterPeakHoldDuration",
                    regularity: AssignerRegularity.GlueCommonValue,
                    binding: 0,
                    rotaryCount: 0,
                    location: AssignerFunctionLocation.MainMeter),
                null);

            var meterOverloadHoldDuration = new FunctionViewerControl(
                new NetworkFunctionId(functionName: "MeterOverloadHoldDuration",
                    regularity: AssignerRegularity.GlueCommonValue,
                    binding: 0,
                    rotaryCount: 0,
                    location: AssignerFunctionLocation.MainMeter),
                null);
            // The release control goes in as the second argument, so the argument order must match
            // the method's parameters.
            Singleton<MeterSettings>.Instance.RegisterGlobalAttackAndReleaseRateControls(meterAttackRate, MeterReleaseRate);
            Singleton<MeterSettings>.Instance.RegisterGlobalPeakHoldAndOverloadDurationControls(
                                        meterPeakHoldDuration, meterOverloadHoldDuration);
            // The scale control exists only when the option allows it, and it starts at VU_OR_FS.
            // When it is absent, the scale stays at whatever MeterSettings holds.
            if( Options.Options.HasVariableSignalMeterScale)
            {
                var signalMeterScale  = new FunctionViewerControl(
                        new NetworkFunctionId(functionName: "SignalMeterScale",
                            regularity: AssignerRegularity.GlueCommonValue,
                            binding: 0,
                            rotaryCount: 0,
                            location: AssignerFunctionLocation.MainMeter),
                        new EnumValueEventArgs<MeterScale>(MeterScale.VU_OR_FS));
                Singleton<MeterSettings>.Instance.RegisterSignalMeterScaleControl(signalMeterScale);
            }
        }
    }
}
