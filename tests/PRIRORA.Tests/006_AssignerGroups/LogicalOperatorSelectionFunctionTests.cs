using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AssignerGroups
{
    /// <summary>The logical operator functions (AND: ReferenceCollection, OR: DockingPaneCollection) over assigned LED functions.</summary>
    public class LogicalOperatorSelectionFunctionTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static int s_next;

        private static string Unique(string name) => name + ".006L." + Interlocked.Increment(ref s_next);

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner();
        }

        /// <summary>Each input has an index of its own: the operator names its helper control after the input's regularity, regular and index.</summary>
        private static NetworkFunctionId Led(LedStatus status, int index)
            => new NetworkFunctionId(new ReadonlyLedAssignerFunction(Unique("Led"), AssignerRegularity.PerConsole, 0, index, status).Id);

        /// <summary>Assigns a control to the operator and waits until it shows the expected LED.</summary>
        private static string Shown(Assigner assigner, AssignerFunction function, LedValueEventArgs expected)
        {
            string last = null;
            var control = new EventAssignerControl(Unique("Probe"), AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => last = e.ToDisplayString();
            assigner.AssignById(control, function.Id);
            var watch = Stopwatch.StartNew();
            while (last != expected.ToDisplayString() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            return last;
        }

        [Fact]
        public void AND_is_on_only_when_every_input_is_on_and_OR_when_any_is()
        {
            var assigner = TheAssigner();
            var inputs = new[] { Led(LedStatus.On, 0), Led(LedStatus.Off, 1) };
            var and = new ReferenceCollection(Unique("And"), AssignerRegularity.PerConsole, 0, 0, new[] { "AND" }, inputs);
            var or = new DockingPaneCollection(Unique("Or"), AssignerRegularity.PerConsole, 0, 0, new[] { "OR" }, inputs);

            Assert.Equal(LedValueEventArgs.Off.ToDisplayString(), Shown(assigner, and, LedValueEventArgs.Off));
            Assert.Equal(LedValueEventArgs.On.ToDisplayString(), Shown(assigner, or, LedValueEventArgs.On));
        }

        [Fact]
        public void AND_goes_off_when_a_lit_input_shows_a_value_that_is_no_LED()
        {
            var assigner = TheAssigner();
            var changing = new ReadonlyLedAssignerFunction(Unique("Led"), AssignerRegularity.PerConsole, 0, 2, LedStatus.On);
            var inputs = new[] { Led(LedStatus.On, 3), new NetworkFunctionId(changing.Id) };
            var and = new ReferenceCollection(Unique("And"), AssignerRegularity.PerConsole, 0, 0, new[] { "AND" }, inputs);
            Assert.Equal(LedValueEventArgs.On.ToDisplayString(), Shown(assigner, and, LedValueEventArgs.On));

            changing.SendToDisplays(new IntValueEventArgs(1));

            Assert.Equal(LedValueEventArgs.Off.ToDisplayString(), Shown(assigner, and, LedValueEventArgs.Off));
        }
    }
}
