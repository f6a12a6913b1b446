using System.Collections.Generic;
using GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.Tests.RalneRenPlatform;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    /// <summary>
    /// The on-values function (ImageToken): the values of the function it follows, as display
    /// numbers of a path regularity's map, with an LED lit while any is shown. Run on the DAW
    /// channels, the one path regularity with a range, through a fresh map viewer and assigner.
    /// </summary>
    public class OnValuesFunctionTests
    {
        /// <summary>A source function whose shown list the test sets.</summary>
        private sealed class ValuesFunction : AssignerFunction
        {
            public ValuesFunction(string name, OutputValidity validity = OutputValidity.OutputValid)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsIntList, new IntListValueEventArgs(new List<int>()), InputValidity.InputInvalid, validity)
            {
            }

            public void Show(params int[] values) => SendToDisplays(new IntListValueEventArgs(new List<int>(values)));

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        [Fact]
        public void TheFollowedValuesShowAsSortedDisplayNumbersWithoutUnmappedOnesAndLightTheLed()
        {
            using (new PathNumMapFixture(AssignerRegularity.PerDawChan))
            {
                var source = new ValuesFunction("OnValuesFunctionTests.Values");
                var onValues = new ImageToken("OnValuesFunctionTests.OnValues", AssignerRegularity.PerConsole, 0, 0, "Led", source.Name, AssignerRegularity.PerDawChan);
                var viewer = PathNumMapViewer.TheViewer;
                int two = viewer.GetDisplayNumber(AssignerRegularity.PerDawChan, 2);
                int five = viewer.GetDisplayNumber(AssignerRegularity.PerDawChan, 5);
                Assert.True(two != -1 && five != -1 && two < five);

                source.Show(5, 2, 100000, 5);
                Assert.Equal(new[] { two, five }, Assert.IsType<IntListValueEventArgs>(onValues.LastDisplayedValue).IntListValue);
                Assert.Equal(LedStatus.On, Assert.IsType<LedValueEventArgs>(onValues.DisableMenu.LastDisplayedValue).LedStatus);

                source.Show(100000);
                Assert.Empty(Assert.IsType<IntListValueEventArgs>(onValues.LastDisplayedValue).IntListValue);
                Assert.Equal(LedStatus.Off, Assert.IsType<LedValueEventArgs>(onValues.DisableMenu.LastDisplayedValue).LedStatus);
            }
        }

        [Fact]
        public void ValuesOfAFollowedFunctionWithoutValidOutputAreNotShown()
        {
            using (new PathNumMapFixture(AssignerRegularity.PerDawChan))
            {
                var source = new ValuesFunction("OnValuesFunctionTests.InvalidValues", OutputValidity.OutputInvalid);
                var onValues = new ImageToken("OnValuesFunctionTests.InvalidOnValues", AssignerRegularity.PerConsole, 0, 0, "Led", source.Name, AssignerRegularity.PerDawChan);

                source.Show(2, 5);
                Assert.Empty(Assert.IsType<IntListValueEventArgs>(onValues.LastDisplayedValue).IntListValue);
                Assert.Equal(LedStatus.Off, Assert.IsType<LedValueEventArgs>(onValues.DisableMenu.LastDisplayedValue).LedStatus);
            }
        }
    }
}
