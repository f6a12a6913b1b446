using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel.Routing;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// The routing screen's regularity display number, which reads the path number map through
    /// 253's PathNumMapViewModel and so through 209's PathNumMapViewer.
    /// </summary>
    public class RegularityDisplayNumberTests
    {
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

        private static readonly FieldInfo s_theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);

        public RegularityDisplayNumberTests()
        {
            lock (typeof(Assigner))
                Assert.NotNull(Assigner.TheAssigner ?? new TestAssigner());
        }

        /// <summary>
        /// Runs the test on a viewer of its own, which maps the given regularity, if any, as the
        /// viewer's constructor maps each regularity of a console with mapped paths (this build's
        /// options map none); the program's viewer is put back after.
        /// </summary>
        private static void WithViewer(AssignerRegularity? mapped, Action test)
        {
            object old = s_theViewer.GetValue(null);
            s_theViewer.SetValue(null, null);
            try
            {
                var viewer = new PathNumMapViewer();
                var controls = (Dictionary<AssignerRegularity, PathNumMapViewerControl>)typeof(PathNumMapViewer)
                    .GetField("m_mapViewerControls", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
                if (mapped.HasValue)
                    controls.Add(mapped.Value, new PathNumMapViewerControl(mapped.Value, viewer));
                test();
            }
            finally
            {
                s_theViewer.SetValue(null, old);
            }
        }

        [Fact]
        public void ItShowsTheMappedDisplayNumberAndFollowsAMapChange()
        {
            var map = new MapFunction(AssignerRegularity.PerChan, new List<int> { 2, -1, 0 });
            WithViewer(AssignerRegularity.PerChan, () =>
            {
                var number = new RegularityDisplayNumberViewModel();
                int changes = 0;
                number.ArgumentsChanged += (sender, e) => changes++;

                number.SetArguments(AssignerRegularity.PerChan, 0, 1);

                Assert.Equal(2, number.DisplayNumber);
                Assert.True(number.ValidateDisplayNumber(0));
                Assert.False(number.ValidateDisplayNumber(1));
                Assert.Equal(1, changes);

                map.SendToDisplays(new PathDisplayNumMapValueEventArgs(new List<int> { 5, 2, 0 }));

                Assert.Equal(5, number.DisplayNumber);
                Assert.True(number.ValidateDisplayNumber(5));
                Assert.Equal(2, changes);

                // A change that leaves this path's number as it was is not told.
                map.SendToDisplays(new PathDisplayNumMapValueEventArgs(new List<int> { 5, -1, 0 }));
                Assert.Equal(2, changes);

                number.SetArguments(AssignerRegularity.PerChan, 1, 1);
                Assert.Equal(-1, number.DisplayNumber);
            });
        }

        [Fact]
        public void AnUnmappedRegularityShowsTheRegularItselfAndAcceptsAnyNumber()
        {
            WithViewer(null, () =>
            {
                var number = new RegularityDisplayNumberViewModel();
                int changes = 0;
                number.ArgumentsChanged += (sender, e) => changes++;
                Assert.False(number.ArgumentsAreValid);

                number.SetArguments(AssignerRegularity.PerAux, 3, 0);
                number.SetArguments(AssignerRegularity.PerAux, 3, 0);

                Assert.True(number.ArgumentsAreValid);
                Assert.Equal(3, number.DisplayNumber);
                Assert.True(number.ValidateDisplayNumber(40));
                Assert.Equal(1, changes);
            });
        }
    }
}
