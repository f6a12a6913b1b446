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

        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        public RegularityDisplayNumberTests()
        {
            lock (typeof(Assigner))
                Assert.NotNull(Assigner.TheAssigner ?? new TestAssigner());
        }

        /// <summary>
        /// Runs the test on a viewer of its own, whose constructor maps each regularity this build's
        /// options map (channels, auxes, ...), on a fresh assigner that holds the channels' map, if given;
        /// the program's viewer and assigner are put back after.
        /// </summary>
        private static void WithViewer(List<int> channelMap, Action<MapFunction> test)
        {
            object old = s_theViewer.GetValue(null);
            object assignerBefore = s_theAssigner.GetValue(null);
            s_theViewer.SetValue(null, null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var map = channelMap == null ? null : new MapFunction(AssignerRegularity.PerChan, channelMap);
                new PathNumMapViewer();
                test(map);
            }
            finally
            {
                s_theViewer.SetValue(null, old);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void ItShowsTheMappedDisplayNumberAndFollowsAMapChange()
        {
            WithViewer(new List<int> { 2, -1, 0 }, map =>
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
            WithViewer(null, map =>
            {
                var number = new RegularityDisplayNumberViewModel();
                int changes = 0;
                number.ArgumentsChanged += (sender, e) => changes++;
                Assert.False(number.ArgumentsAreValid);

                number.SetArguments(AssignerRegularity.PerTrackBus, 3, 0);
                number.SetArguments(AssignerRegularity.PerTrackBus, 3, 0);

                Assert.True(number.ArgumentsAreValid);
                Assert.Equal(3, number.DisplayNumber);
                Assert.True(number.ValidateDisplayNumber(40));
                Assert.Equal(1, changes);
            });
        }
    }
}
