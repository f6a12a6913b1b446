using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Effects.Tools.LoudnessMeter;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// The loudness meter's range histogram: its graph and range meters in its scope, the graph
    /// showing the meter runs its function prepares, and the loudness to bin rule.
    /// </summary>
    public class LoudnessRangeHistogramTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Prepares its controls as a graph of the meter runs given.</summary>
        private sealed class GraphFunction : AssignerFunction
        {
            private static List<MeterGraphPrepareEventArgs.SourceInfo> s_sources;

            private GraphFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsGraph)
            {
            }

            public static GraphFunction Make(string name, List<MeterGraphPrepareEventArgs.SourceInfo> sources)
            {
                lock (typeof(GraphFunction))
                {
                    s_sources = sources;
                    return new GraphFunction(name);
                }
            }

            protected override void CollatePrepareData()
            {
                if (!(PrepareData is MeterGraphPrepareEventArgs))
                {
                    var graph = new MeterGraphPrepareEventArgs();
                    graph.SourceInfoList.AddRange(s_sources);
                    PrepareData = graph;
                }
                base.CollatePrepareData();
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".253h." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        [Fact]
        public void TheHistogramLoadsItsGraphAndMetersInItsScopeAndItsGraphShowsThePreparedMeterRuns()
        {
            var assigner = s_assigner.Value;
            var prefix = Unique("Loudness");
            var histogram = new LoudnessRangeHistogramViewModel();
            histogram.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix });
            var bins = new MeterGraphPrepareEventArgs.SourceInfo(new MeterEntry(1, 0), LoudnessRangeHistogramViewModel.NumHistogramBins,
                new MeterSourceFormattingInfo("LRA", FormatComponentType.Xyz));
            var function = GraphFunction.Make(Unique("Histogram"), new List<MeterGraphPrepareEventArgs.SourceInfo> { bins });

            assigner.AssignById(histogram.Graph.ControlId, function.Id);

            Assert.Equal(prefix + "LRAHistogram.Graph", histogram.Graph.ControlId.Name);
            Assert.Equal(prefix + "LRAHistogram.RangeMin", histogram.RangeMin.ControlId.Name);
            Assert.Equal(prefix + "LRAHistogram.RangeMax", histogram.RangeMax.ControlId.Name);
            var shown = Assert.Single(histogram.Graph.SourceInfoList);
            Assert.Equal(LoudnessRangeHistogramViewModel.NumHistogramBins, shown.NumMeters);
            Assert.Equal(new MeterEntry(1, 0), shown.FirstMeter);
        }

        [Fact]
        public void ALoudnessOnABinEdgeFallsInTheBinBelowBelowTheRangeInNoneAndAboveItInTheLast()
        {
            Assert.Equal(10, LoudnessRangeHistogramViewModel.LoudnessToBinNumber(-59.5));
            Assert.Equal(9, LoudnessRangeHistogramViewModel.LoudnessToBinNumber(-60));
            Assert.Null(LoudnessRangeHistogramViewModel.LoudnessToBinNumber(-70));
            Assert.Equal(LoudnessRangeHistogramViewModel.NumHistogramBins - 1, LoudnessRangeHistogramViewModel.LoudnessToBinNumber(80));
        }

        [Fact]
        public void ALoudnessJustBelowTheHistogramStartFallsInNoBin()
        {
            Assert.Null(LoudnessRangeHistogramViewModel.LoudnessToBinNumber(-70.5));
        }
    }
}
