using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UIFramework.Assigner
{
    /// <summary>
    /// The EQ transfer function display on functions of the local assigner: each section's graph
    /// function feeds its curve to the display's calculator.
    /// </summary>
    public class EQDisplayViewModelTests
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

        private static string Unique(string name) => name + ".246eq." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static EQGraphValueEventArgs FlatGain(double factor) =>
            new EQGraphValueEventArgs(new List<EQGraphValueEventArgs.EQBiquadParams> { new EQGraphValueEventArgs.EQBiquadParams(0, 0, 0, 0, factor, -1) }, 48000, true);

        [Fact]
        public void A_sections_graph_function_puts_its_curve_in_the_sum_of_the_eq_at_its_own_place()
        {
            var assigner = s_assigner.Value;
            var prefix = Unique("Eq");
            var display = new EQDisplayViewModel(50, 6);
            display.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix });
            var changed = new List<int>();
            display.GraphCalc.GraphChanged += (sender, e) => { int index; e.GetIndex(out index); changed.Add(index); };

            var band2 = new GraphFunction(Unique("Band2Graph"));
            assigner.AssignById(display.Band2Graph.ControlId, band2.Id);
            var hpf = new GraphFunction(Unique("HPFGraph"));
            assigner.AssignById(display.HPFGraph.ControlId, hpf.Id);
            band2.Show(FlatGain(2));
            hpf.Show(FlatGain(2));

            Assert.Equal(prefix + "HPFGraph", display.HPFGraph.ControlId.Name);
            Assert.Equal(prefix + "Band4Graph", display.Band4Graph.ControlId.Name);
            Assert.Equal(new[] { 3, 0 }, changed);
            bool inCircuit;
            Assert.All(display.GraphCalc.GetSinglePlotValueArray(3, out inCircuit), db => Assert.Equal(6.02, db, 2));
            Assert.True(inCircuit);
            Assert.All(display.GraphCalc.GetPlotValueArray(true), db => Assert.Equal(12.04, db, 2));
            Assert.Equal(50, display.GraphCalc.NumPoints);
        }
    }
}
