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
    public class RegularityRegularGroupAssignerTests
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

        /// <summary>The start makes several assigners (109's FX screens, bay popup, ...): each follows its own selection.</summary>
        [Fact]
        public void TwoAssignersEachAssignTheirControlGroupToTheSelectedPathsFunctionGroup()
        {
            Assert.NotNull(s_assigner.Value);
            var shown = new string[2];
            for (int i = 0; i < 2; i++)
            {
                int n = i;
                var label = new EventAssignerControl("RRGroupLabel.117", AssignerRegularity.PerConsole, 0, n);
                label.DisplayChanged += (s, e) => Volatile.Write(ref shown[n], e.ToDisplayString());
                var controls = new ControlGroup("RRGroupControls.117", AssignerRegularity.PerConsole, n, 0);
                controls.AddControl(label.Id);
                var functions = new FunctionGroup("RRGroupFunctions.117." + n, AssignerRegularity.PerChan, 0, 0);
                functions.AddFunction(new ReadonlyStringAssignerFunction("RRGroupText.117." + n, AssignerRegularity.PerChan, 0, 0, "path " + n).Id);
                var selected = new SelectedRegularityRegularFunction("RRGroupSelected.117." + n);
                new RegularityRegularGroupAssigner("RRGroupControls.117", AssignerRegularity.PerConsole, n, "RRGroupFunctions.117." + n, selected.Id);
            }

            Assert.Equal("path 0", WaitFor(() => Volatile.Read(ref shown[0]), "path 0"));
            Assert.Equal("path 1", WaitFor(() => Volatile.Read(ref shown[1]), "path 1"));
        }
    }
}
