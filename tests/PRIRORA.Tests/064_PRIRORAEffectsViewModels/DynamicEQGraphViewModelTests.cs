using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.Effects.ViewModels
{
    /// <summary>
    /// One curve of the dynamic EQ on functions of the local assigner: each band's graph function
    /// feeds the curve that plots the bands together.
    /// </summary>
    public class DynamicEQGraphViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class GraphFunction : AssignerFunction
        {
            public GraphFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void Show(EQGraphValueEventArgs graph) => SendToDisplays(graph);

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".064dyn." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static EQGraphValueEventArgs FlatGain(double factor) =>
            new EQGraphValueEventArgs(new List<EQGraphValueEventArgs.EQBiquadParams> { new EQGraphValueEventArgs.EQBiquadParams(0, 0, 0, 0, factor, -1) }, 48000, true);

        [Fact]
        public void Each_bands_graph_function_adds_its_band_to_the_curve_of_all_the_bands()
        {
            var assigner = s_assigner.Value;
            var prefix = Unique("DynEq");
            var curve = new DynamicEQGraphViewModel(4, "BelowThresh.");
            curve.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix });

            var band2 = new GraphFunction(Unique("BelowThreshGraph2"));
            assigner.AssignById(curve.BandGraphs[1].ControlId, band2.Id);
            var band4 = new GraphFunction(Unique("BelowThreshGraph4"));
            assigner.AssignById(curve.BandGraphs[3].ControlId, band4.Id);
            band2.Show(FlatGain(2));
            band4.Show(FlatGain(0.5));

            Assert.Equal(prefix + "BelowThresh.Band2", curve.BandGraphs[1].ControlId.Name);
            bool inCircuit;
            Assert.All(curve.GraphCalc.GetSinglePlotValueArray(1, out inCircuit), db => Assert.Equal(6.02, db, 2));
            Assert.All(curve.GraphCalc.GetSinglePlotValueArray(3, out inCircuit), db => Assert.Equal(-6.02, db, 2));
            Assert.All(curve.GraphCalc.GetPlotValueArray(true), db => Assert.Equal(0, db, 6));
        }
    }
}
