using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.CueAutomation;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// The automation screen's fade timers: the cell selection that the cross-fade filter's editor
    /// edits many cells through (the editor itself holds WPF validation rules, which do not load here).
    /// </summary>
    public class FadeTimersTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private static readonly FieldInfo s_theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>The audio server's display number map function of one regularity.</summary>
        private sealed class MapFunction : AssignerFunction
        {
            public MapFunction(AssignerRegularity regularity, List<int> map)
                : base(new NetworkFunctionId(regularity + "PathDisplayNumMap", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer),
                       DisplayAs.DisplayAsPathDisplayNumMap, new PathDisplayNumMapValueEventArgs(map))
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        [Fact]
        public void TheFadeTimersCellSelectionRollsUpAWholeRegularityAndReportsItsChanges()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object viewerBefore = s_theViewer.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
                // A path number map viewer of this test's own: the VCAs are mapped, each regular shown as its number plus one.
                new MapFunction(AssignerRegularity.PerVca, AssignerRegularity.PerVca.AllRegulars().Select(r => r + 1).ToList());
                s_theViewer.SetValue(null, null);
                new PathNumMapViewer();
                var vcas = PathNumMapViewer.TheViewer.GetVisibleRegulars(AssignerRegularity.PerVca);
                var manager = new FadeTimersCellSelectionStateManager("Test.");
                manager.RebuildSectionDictionary(new[] { AutoSection.Fader }, new[] { AssignerRegularity.PerVca });
                var changes = new List<FilterSelectionChangedEventArgs>();
                manager.SelectionChanged += (s, e) => changes.Add(e);
                var firstVca = new FilterUpdateItem(vcas[0], AssignerRegularity.PerVca, AutoSection.Fader);
                var allVcas = new FilterUpdateItem(null, AssignerRegularity.PerVca, AutoSection.Fader);

                manager.EditSelectionState(firstVca, EditType.Set);
                Assert.True(manager.GetSelectionState(firstVca));
                Assert.False(manager.GetSelectionState(allVcas));
                Assert.Equal(new int?[] { vcas[0] }, manager.GetAllCurrentSelectedFilterCellItems().Select(i => i.RawRegular));

                manager.EditSelectionState(allVcas, EditType.Toggle);
                Assert.True(manager.GetSelectionState(allVcas));
                Assert.Null(Assert.Single(manager.GetAllCurrentSelectedFilterCellItems()).RawRegular);
                Assert.Equal(vcas.Count + 1, manager.GetAllCurrentSelectedFilterCellItems(rollUpSelections: false).Count);

                manager.ChangeAllSelections(EditType.Clear);
                manager.ChangeAllSelections(EditType.Clear);
                Assert.Empty(manager.GetAllCurrentSelectedFilterCellItems());
                // the second clear changed nothing, so it raised nothing
                Assert.Equal(3, changes.Count);
            }
            finally
            {
                s_theViewer.SetValue(null, viewerBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
