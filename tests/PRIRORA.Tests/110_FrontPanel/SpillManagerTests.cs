using System;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.FrontPanelShared
{
    public class SpillManagerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_screen = 9100;

        [Fact]
        public void TheSpillButtonIsUsableForAChannelPathAndNotForAMasterPath()
        {
            // A screen number of its own, so the manager's functions and controls are this test's.
            int screen = Interlocked.Increment(ref s_screen);
            // Functions register with the assigner as they are made.
            _ = s_assigner.Value;
            new SpillManager().Initialise(screen, 8);

            // The selected path, as the master selected path sends it to the manager's control.
            var selectedPath = new ReadonlyRegularityRegularAssignerFunction("SpillTestSelectedPath" + screen, AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(new ControlId("ChanStripSpillManagerSelectedCtrl", AssignerRegularity.PerConsole, 0, screen), selectedPath);

            // The spill button on the screen.
            var button = new EventAssignerControl("SpillTestButton" + screen, AssignerRegularity.PerConsole, 0, 0);
            InputValidity shown = InputValidity.InputValid;
            button.PrepareChanged += (sender, e) => shown = e.InputValid;
            s_assigner.Value.AssignById(button, new FunctionId("SpillEnabled", AssignerRegularity.PerConsole, 0, screen));

            selectedPath.SendValue(AssignerRegularity.PerMaster, 1);
            Assert.Equal(InputValidity.InputInvalid, shown);
            selectedPath.SendValue(AssignerRegularity.PerChan, 3);
            Assert.Equal(InputValidity.InputValid, shown);
        }
    }
}
