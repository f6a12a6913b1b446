using System;
using PRIRORA.AssignerLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.MeterSlots
{
    /// <summary>
    /// MeterSettings is a process-wide singleton and the setting functions register once per
    /// assigner, so the settings job is one test.
    /// </summary>
    public class MeterSettingsTests
    {
        private sealed class MeterSettingsTestAssigner : LocalAssigner
        {
            public MeterSettingsTestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new MeterSettingsTestAssigner(); });

        private static EventAssignerControl ControlFor(string functionName)
        {
            var control = new EventAssignerControl(functionName + ".152Test", AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, new FunctionId(functionName, AssignerRegularity.PerConsole, 0, 0));
            return control;
        }

        [Fact]
        public void MeterSettingsFollowTheConsoleMeterSettingFunctions()
        {
            _ = s_assigner.Value;
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            TempestMeterSettingsFunctions.CreateAssignerFunctions();
            TempestMeterSettingsControls.CreateAssignerControls();
            var settings = Singleton<MeterSettings>.Instance;

            Assert.Equal(1.0, settings.PeakHoldDuration);
            Assert.Equal(5.0, settings.OverloadHoldDuration);
            Assert.Equal(500, settings.ReleaseRate);
            Assert.Equal(-40, settings.ReleaseDelta);
            Assert.Equal(MeterScale.LiveSignalMinus42Sensitivity, settings.SignalMeterScale);

            ControlFor("MeterPeakHoldDuration").Send(new RealValueEventArgs(4));
            ControlFor("MeterOverloadHoldDuration").Send(new RealValueEventArgs(90));
            Assert.Equal(4.0, settings.PeakHoldDuration);
            Assert.Equal(60.0, settings.OverloadHoldDuration);

            int scaleChanges = MeterTableScale.MeterScaleChangedSequenceNumber;
            ControlFor("SignalMeterScale.LiveSignalMinus60Sensitivity").Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.Equal(MeterScale.LiveSignalMinus60Sensitivity, settings.SignalMeterScale);
            Assert.True(MeterTableScale.MeterScaleChangedSequenceNumber > scaleChanges);
            Assert.Equal(-60, MeterTableScale.MinScaleVal(MeterDisplayType.SignalLarge));
        }

        [Fact]
        public void RatesBecomeDeltasThatFallOnRelease()
        {
            Assert.Equal(2000, MeterSettings.RateToDelta(10, true));
            Assert.Equal(-40, MeterSettings.RateToDelta(500, false));
            Assert.Equal(20000, MeterSettings.RateToDelta(0, true));
        }

        [Fact]
        public void TheScaleArgumentPicksTheSignalScaleAndItsFill()
        {
            Assert.Equal(-42, MeterTableScale.MinScaleVal(MeterDisplayType.SignalLarge, MeterScale.LiveSignalMinus42Sensitivity));
            Assert.Equal(-60, MeterTableScale.MinScaleVal(MeterDisplayType.SignalLarge, MeterScale.LiveSignalMinus60Sensitivity));

            Assert.Equal(0.0, MeterTableScale.GetMeterFill(-80, MeterDisplayType.SignalLarge, MeterScale.LiveSignalMinus42Sensitivity));
            Assert.Equal(1.0, MeterTableScale.GetMeterFill(0, MeterDisplayType.SignalLarge, MeterScale.LiveSignalMinus42Sensitivity));
            Assert.Equal(1.0, MeterTableScale.GetMeterFill(-24, MeterDisplayType.CompressorLarge));
            Assert.Equal(0.0, MeterTableScale.GetMeterFill(0, MeterDisplayType.CompressorLarge));
            Assert.Equal(-21, MeterTableScale.GetDb(MeterTableScale.GetMeterFill(-21, MeterDisplayType.SignalLarge, MeterScale.LiveSignalMinus42Sensitivity), MeterDisplayType.SignalLarge, MeterScale.LiveSignalMinus42Sensitivity), 6);
        }

        [Fact]
        public void ScaledDeltaUsesTheBandOfTheCurrentLevel()
        {
            var below = MeterTableScale.GetScaledDeltaDb(true, -100, MeterDisplayType.SignalLarge, MeterScale.LiveSignalMinus42Sensitivity, 10, -10);
            Assert.Equal(10, below);
            var release = MeterTableScale.GetScaledDeltaDb(false, -100, MeterDisplayType.SignalLarge, MeterScale.LiveSignalMinus42Sensitivity, 10, -10);
            Assert.Equal(-10, release);
        }
    }
}
