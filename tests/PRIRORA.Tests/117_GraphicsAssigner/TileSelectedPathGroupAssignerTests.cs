using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    public class TileSelectedPathGroupAssignerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static string WaitFor(Func<string> shown, string expected)
        {
            var watch = Stopwatch.StartNew();
            while (shown() != expected && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            return shown();
        }

        /// <summary>201's control tile makes several assigners (path, encoders; one pair per tile): each follows its own selected path.</summary>
        [Fact]
        public void TwoAssignersEachAssignTheirControlGroupsToTheirSelectedPathsFunctionGroup()
        {
            Assert.NotNull(s_assigner.Value);
            var shown = new string[2];
            for (int i = 0; i < 2; i++)
            {
                int n = i;
                var label = new EventAssignerControl("TSPGroupLabel.117", AssignerRegularity.PerConsole, 0, n);
                label.DisplayChanged += (s, e) => Volatile.Write(ref shown[n], e.ToDisplayString());
                var controls = new ControlGroup("TSPGroupControls.117", AssignerRegularity.PerConsole, n, 0);
                controls.AddControl(label.Id);
                var functions = new FunctionGroup("TSPGroupFunctions.117", AssignerRegularity.PerChan, n + 1, 0);
                functions.AddFunction(new ReadonlyStringAssignerFunction("TSPGroupText.117", AssignerRegularity.PerChan, n + 1, 0, "path " + n).Id);
                var selected = new SelectedRegularityRegularFunction("TSPGroupSelected.117." + n);
                new TileSelectedPathGroupAssigner("TSPGroupControls.117", AssignerRegularity.PerConsole, n, n, "TSPGroupFunctions.117",
                    "TSPGroupTestFunctions.117", AssignerRegularity.PerConsole, 0,
                    new NetworkFunctionId(selected.Id, location: AssignerFunctionLocation.FrontPanel));
                var picker = new EventAssignerControl("TSPGroupPicker.117", AssignerRegularity.PerConsole, 0, n);
                Assigner.TheAssigner.AssignById(picker, selected.Id);
                picker.Send(new RegularityRegularValueEventArgs(AssignerRegularity.PerChan, n + 1));
            }

            Assert.Equal("path 0", WaitFor(() => Volatile.Read(ref shown[0]), "path 0"));
            Assert.Equal("path 1", WaitFor(() => Volatile.Read(ref shown[1]), "path 1"));
        }
    }
}
