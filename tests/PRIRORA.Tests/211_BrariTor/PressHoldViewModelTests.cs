using System;
using PRIRORA.AssignerLib;
using PressHoldViewModel = PRIRORA.BrariTor.Helper.PressHoldViewModel;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.BrariTor
{
    /// <summary>
    /// The press / press-and-hold pair with its status LED (the part's WPF views do not run here).
    /// </summary>
    public class PressHoldViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public PressHoldViewModelTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".211." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        [Fact]
        public void LoadedInAScopeItBuildsItsButtonsAndLedAndShowsTheHoldButtonsLegend()
        {
            var prefix = Unique("Talk");
            var pressHold = new PressHoldViewModel();
            pressHold.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix });

            Assert.Equal(prefix + "PressButton", pressHold.PressViewModel.ControlId.Name);
            Assert.Equal(prefix + "PressHoldButton", pressHold.HoldViewModel.ControlId.Name);
            Assert.Equal(prefix + "StatusLed", pressHold.StatusViewModel.ControlId.Name);

            var function = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0, new[] { "Talk", "Talkback" });
            s_assigner.Value.AssignById(pressHold.HoldViewModel.ControlId, function.Id);

            Assert.Equal("Talkback", pressHold.LongHoldLegend);
            Assert.Equal("", pressHold.LongPressLegend);
        }
    }
}
