using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.SmallScreen
{
    /// <summary>
    /// The small screen's control tile configuration: the page selection row of a control tile is
    /// given its function group by a TileStaticGroupAssigner (as SmallScreenTileAssignment makes
    /// it), the normal group, or the test group while the tile is in test mode.
    /// </summary>
    public class TileConfigTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private sealed class Probe
        {
            private readonly object sync = new object();
            private string last;

            public Probe(string name)
            {
                Control = new EventAssignerControl(name, AssignerRegularity.PerConsole, 0, 0);
                Control.DisplayChanged += (s, e) => { lock (sync) last = e.ToDisplayString(); };
            }

            public EventAssignerControl Control { get; }

            public string WaitFor(string expected)
            {
                var watch = Stopwatch.StartNew();
                string seen;
                while ((seen = Last) != expected && watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(10);
                }
                return seen;
            }

            private string Last { get { lock (sync) return last; } }
        }

        private static void FunctionGroupShowing(string groupName, string text)
        {
            var function = new ReadonlyStringAssignerFunction(groupName + ".Text", AssignerRegularity.PerConsole, 0, 0, text);
            new FunctionGroup(groupName, AssignerRegularity.PerConsole, 0, 0).AddFunction(function.Id);
        }

        [Fact]
        public void ThePageSelectionRowShowsItsFunctionsAndTheTestFunctionsInTestMode()
        {
            var assigner = s_assigner.Value;
            string prefix = "H201.ControlTile." + Interlocked.Increment(ref s_next);
            var probe = new Probe(prefix + ".PageSelectionKey");
            new ControlGroup(prefix + ".PathControls.PageSelection", AssignerRegularity.PerConsole, 0, 0).AddControl(probe.Control.Id);
            FunctionGroupShowing(prefix + ".PathFunctions.PageSelection", "pages");
            FunctionGroupShowing(prefix + ".PathTestFunctions.PageSelection", "test");

            var pageSelection = new TileStaticGroupAssigner(prefix + ".PathControls.PageSelection", AssignerRegularity.PerConsole, 0, 0,
                prefix + ".PathFunctions.PageSelection", AssignerRegularity.PerConsole, 0, 0,
                prefix + ".PathTestFunctions.PageSelection", AssignerRegularity.PerConsole, 0, 0);

            Assert.Equal("pages", probe.WaitFor("pages"));
            pageSelection.SetTestMode(true);
            Assert.Equal("test", probe.WaitFor("test"));
            pageSelection.SetTestMode(false);
            Assert.Equal("pages", probe.WaitFor("pages"));
        }

        [Fact]
        public void ATileWhoseControlGroupIsNotBuiltIsRefused()
        {
            string prefix = "H201.MissingTile." + Interlocked.Increment(ref s_next);

            Assert.Throws<ArgumentException>(() => new TileStaticGroupAssigner(prefix + ".PathControls.PageSelection", AssignerRegularity.PerConsole, 0, 0,
                prefix + ".PathFunctions.PageSelection", AssignerRegularity.PerConsole, 0, 0,
                prefix + ".PathTestFunctions.PageSelection", AssignerRegularity.PerConsole, 0, 0));
        }
    }
}
