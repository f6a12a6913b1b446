/*
 * Creates the per-console front-panel assigner controls for meter ballistics and hands them to the
 * MeterSettings singleton. These cover attack and release rates and the peak-hold and
 * overload-hold durations, plus a signal meter scale control when the options allow one. Each
 * control is identified by a NetworkFunctionId that differs only in its name; all use per-console
 * regularity, regular 0 and index 0. The rate and duration controls get null as their second
 * argument, while the scale control receives an initial enum value. The settings object owns the
 * registered controls afterwards, and MeterTableScale reacts to its scale-change event.
 */
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using Options;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    public static class TempestMeterSettingsControls
    {
        public static void CreateAssignerControls()
        {
            // The control's identity is its function name together with the per-console
            // front-panel location.
            var meterAttackRate = new FunctionViewerControl(
                new NetworkFunctionId(name: "MeterAttackRate",
                    regularity: AssignerRegularity.PerConsole,
                    regular: 0,
                    index: 0,
                    location: AssignerFunctionLocation.FrontPanel),
                null);

            var MeterReleaseRate = new FunctionViewerControl(
                new NetworkFunctionId(name: "MeterReleaseRate",
                    regularity: AssignerRegularity.PerConsole,
                    regular: 0,
                    index: 0,
                    location: AssignerFunctionLocation.FrontPanel),
                null);

            var meterPeakHoldDuration = new FunctionViewerControl(
                new NetworkFunctionId(name: "MeterPeakHoldDuration",
                    regularity: AssignerRegularity.PerConsole,
                    regular: 0,
                    index: 0,
                    location: AssignerFunctionLocation.FrontPanel),
                null);

            var meterOverloadHoldDuration = new FunctionViewerControl(
                new NetworkFunctionId(name: "MeterOverloadHoldDuration",
                    regularity: AssignerRegularity.PerConsole,
                    regular: 0,
                    index: 0,
                    location: AssignerFunctionLocation.FrontPanel),
                null);
            // Attack and release are registered together as one call, attack first, and the two
            // durations in a second call.
            Singleton<MeterSettings>.Instance.RegisterGlobalAttackAndReleaseRateControls(meterAttackRate, MeterReleaseRate);
            Singleton<MeterSettings>.Instance.RegisterGlobalPeakHoldAndOverloadDurationControls(
                                        meterPeakHoldDuration, meterOverloadHoldDuration);
            // The scale control exists only when the option allows it, and it starts at LiveSignalMinus42Sensitivity.
            // When it is absent, the scale stays at whatever MeterSettings holds.
            if( Options.Options.HasVariableSignalMeterScale)
            {
                var signalMeterScale  = new FunctionViewerControl(
                        new NetworkFunctionId(name: "SignalMeterScale",
                            regularity: AssignerRegularity.PerConsole,
                            regular: 0,
                            index: 0,
                            location: AssignerFunctionLocation.FrontPanel),
                        EnumValueEventArgs<MeterScale>.GetEnumValueEventArgs(MeterScale.LiveSignalMinus42Sensitivity));
                Singleton<MeterSettings>.Instance.RegisterSignalMeterScaleControl(signalMeterScale);
            }
        }
    }
}
