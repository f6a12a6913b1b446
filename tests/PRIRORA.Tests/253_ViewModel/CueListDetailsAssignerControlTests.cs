using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.ViewModel.CueAutomation;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>The tablet's follower of the cue list ("CueListDetails"): the current cue's number and scene name.</summary>
    public class CueListDetailsAssignerControlTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class CueListFunction : AssignerFunction
        {
            public CueListFunction()
                : base("CueListDetails (follower test)", AssignerRegularity.PerConsole, 1, 0, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void Show(ValueEventArgs e) => SendToDisplays(e);

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static CueValueEventArgs Cue(string number, int uniqueId, string sceneName) =>
            new CueValueEventArgs(false, number, uniqueId, uniqueId, null, new InputActionEventArgs[0], new OutputActionEventArgs[0],
                sceneName, 0, null, default(CueGroupId), "", false);

        private static CueNavigatorValueEventArgs Navigator(int currentCueId, List<CueValueEventArgs> cues) =>
            new CueNavigatorValueEventArgs(currentCueId, currentCueId, null, false, cues, false, false, false, false, new bool[0], false, false,
                new bool[0], false, false, new List<bool>(), false, false, CueLockMode.Individual, 0, 0, false);

        [Fact]
        public void TheCurrentCueFollowsTheCueList()
        {
            Assert.NotNull(s_assigner.Value);
            var function = new CueListFunction();
            var control = new CueListDetailsAssignerControl("Test_CueListDetails", AssignerRegularity.PerConsole, 1, 0);
            int changes = 0;
            control.CurrentCueChanged += (sender, e) => changes++;
            Assigner.TheAssigner.AssignByName(control, "CueListDetails (follower test)", AssignerRegularity.PerConsole, 1, 0);
            changes = 0;

            var cues = new List<CueValueEventArgs> { Cue("1", 10, "Intro"), Cue("1.5", 11, "Verse") };
            function.Show(Navigator(11, cues));
            Assert.Equal("1.5", control.CurrentCue.Number);
            Assert.Equal("Verse", control.CurrentCue.SceneName);

            function.Show(Navigator(11, cues));
            function.Show(Navigator(99, cues));

            Assert.Null(control.CurrentCue);
            Assert.Equal(2, changes);
        }
    }
}
