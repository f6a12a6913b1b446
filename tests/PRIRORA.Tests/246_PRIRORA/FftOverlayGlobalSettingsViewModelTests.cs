using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UI.FFTOverlay;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UI.FFTOverlay
{
    public class FftOverlayGlobalSettingsViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void LoadedInTheRootScopeItsGlobalEnableSwitchesTheOverlayFunctionTheGroupGivesIt()
        {
            var assigner = s_assigner.Value;
            var prefix = "FftGlobal.246." + Guid.NewGuid() + ".";
            var settings = new FftOverlayGlobalSettingsViewModel();
            settings.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix });
            var enable = new ToggleSwitchFunction(prefix + "FftOverlayEnable", AssignerRegularity.PerConsole, 0, 0, new[] { "FFT", "FFT Overlay" });
            assigner.AssignById(new ControlId(prefix + "FftGlobalEnable", AssignerRegularity.PerConsole, 0, 0), enable.Id);

            settings.GlobalEnable.ActualPressCommand.Execute(null);

            Assert.True(settings.GlobalEnable.BoolLedState);
            Assert.False(settings.FollowSelectedPath.BoolLedState);
            Assert.Equal(prefix + "FftFollowSelectedPath", settings.FollowSelectedPath.ControlId.Name);
            settings.Dispose();
        }
    }
}
