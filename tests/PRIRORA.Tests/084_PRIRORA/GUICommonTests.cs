using System;
using PRIRORA.AssignerLib;
using PRIRORA.GUICommon;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.GUICommon
{
    /// <summary>
    /// GUICommon's non-UI job (FrontPanelWindow is WPF and does not run under Mono): the mouse/touch
    /// settings' press and hold duration function.
    /// </summary>
    public class GUICommonTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void TurningThePressHoldDurationKnobSetsTheMouseTouchSettings()
        {
            // The function's console storage keeps its file in the platform's config folder.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            _ = s_assigner.Value;
            MouseTouchSettingsStorage.Instance.CreateAssignerFunctions();
            Assert.Equal(500, MouseTouchSettings.PressHoldDuration);

            var knob = new EventAssignerControl("PressHoldKnob.084", AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(knob, new FunctionId("PressHoldDuration", AssignerRegularity.PerConsole, 0, 0));
            knob.Send(new RealValueEventArgs(750.4));

            Assert.Equal(750, MouseTouchSettings.PressHoldDuration);
        }
    }
}
