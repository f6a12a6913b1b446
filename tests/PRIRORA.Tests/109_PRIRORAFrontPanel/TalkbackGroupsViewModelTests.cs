using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data.TalkbackGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanel.Data
{
    /// <summary>
    /// The talkback groups screen's data: hiding the screen switches off each group left in assign mode, and no other.
    /// Its assigned paths lists follow the path number map of each talkback-assignable bus routing destination that 244's
    /// settings list (auxes, stems and masters), each of which 166's HasPathNumMappedPaths maps. The test's own viewer is
    /// made on a fresh assigner (its map controls would clash with the program's viewer's), and the program's viewer and
    /// assigner are put back after.
    /// </summary>
    // Both this and the other test class that builds automatic controls take the next free automatic control id.
    [Collection("Automatic controls")]
    public class TalkbackGroupsViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>A group's assign switch function that counts what its controls send.</summary>
        private sealed class AssignFunction : ToggleSwitchFunction
        {
            public int Inputs;

            public AssignFunction(int group)
                : base("TalkbackGroupsTestAssign", AssignerRegularity.PerTalkbackGroup, group, 0)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs++;
                base.Input(e);
            }
        }

        private static readonly FieldInfo s_theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        static TalkbackGroupsViewModelTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void HidingTheScreenSwitchesOffOnlyTheGroupsLeftInAssignMode()
        {
            object oldAssigner = s_theAssigner.GetValue(null);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            object old = s_theViewer.GetValue(null);
            s_theViewer.SetValue(null, null);
            TalkbackGroupsViewModel screen = null;
            try
            {
                new PathNumMapViewer();

                screen = new TalkbackGroupsViewModel();
                screen.Load();
                var visible = new ToggleSwitchFunction("TalkbackGroupsTestVisible", AssignerRegularity.PerConsole, 0, 0, initialState: true);
                Assigner.TheAssigner.AssignById(screen.UiOnScreen.ControlId, visible.Id);
                var assigns = new List<AssignFunction>();
                foreach (var group in screen.TalkbackGroups)
                {
                    var assign = new AssignFunction(assigns.Count);
                    Assigner.TheAssigner.AssignById(group.GroupAssign.ControlId, assign.Id);
                    assigns.Add(assign);
                }
                Assert.True(screen.TalkbackGroups.Count > 2);
                screen.TalkbackGroups[1].GroupAssign.SendOn();
                // A switch of the screen that follows the same visibility function.
                var hide = new LedSwitchAssignerControlViewModel();
                hide.BuildAutomaticControlAndAssign(new NetworkFunctionId(visible.Id));

                Assert.True(screen.UiOnScreen.BoolLedState);
                Assert.Equal(new[] { false, true, false }, screen.TalkbackGroups.Take(3).Select(g => g.GroupAssign.BoolLedState));
                hide.SendOff();

                Assert.False(screen.UiOnScreen.BoolLedState);
                Assert.All(screen.TalkbackGroups, g => Assert.False(g.GroupAssign.BoolLedState));
                // The group in assign mode had its switch-on and the switch-off; the others were sent nothing.
                Assert.Equal(2, assigns[1].Inputs);
                Assert.All(assigns.Where((a, i) => i != 1), a => Assert.Equal(0, a.Inputs));
                hide.DestroyAssignerControl();
            }
            finally
            {
                screen?.UnloadAllAssignerChildren();
                s_theViewer.SetValue(null, old);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, oldAssigner);
            }
        }
    }
}
