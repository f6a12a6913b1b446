using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerGroups.GenericFunction;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AssignerGroupsGenericFunction
{
    public class GroupSelectionEnumGenericFunctionTests
    {
        private enum Layout
        {
            Mixing,
            Monitoring
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".090." + Interlocked.Increment(ref s_next);

        private static readonly FunctionGroupSpecifier Console = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);

        public GroupSelectionEnumGenericFunctionTests()
        {
            // Controls and functions register with the assigner as they are made.
            _ = s_assigner.Value;
        }

        /// <summary>A control that remembers the last string it was shown.</summary>
        private sealed class Probe
        {
            private readonly object sync = new object();
            private string last;

            public Probe()
            {
                Control = new EventAssignerControl(Unique("Probe"), AssignerRegularity.PerConsole, 0, 0);
                Control.DisplayChanged += (s, e) => { lock (sync) last = e.ToDisplayString(); };
            }

            public EventAssignerControl Control { get; }

            /// <summary>Group assignments run on the group content assigner's thread: wait for them.</summary>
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

        private static FunctionGroup FunctionGroupShowing(string name, string text)
        {
            var group = new FunctionGroup(name, AssignerRegularity.PerConsole, 0, 0);
            group.AddFunction(new ReadonlyStringAssignerFunction(Unique("Text"), AssignerRegularity.PerConsole, 0, 0, text).Id);
            return group;
        }

        /// <summary>
        /// A parent group whose swap point holds "before", assigned to a control group with the
        /// probe, and one group for each layout under the names the function is given.
        /// </summary>
        private static GroupSelectionEnumGenericFunction<Layout> SelectionOverGroups(Probe probe, Layout initial)
        {
            var mixing = Unique("Mixing");
            var monitoring = Unique("Monitoring");
            FunctionGroupShowing(mixing, "mixing");
            FunctionGroupShowing(monitoring, "monitoring");
            var parent = new FunctionGroup(Unique("Parent"), AssignerRegularity.PerConsole, 0, 0)
                .AddFunctionGroup(FunctionGroupShowing(Unique("Before"), "before"), "slot");
            var controls = new ControlGroup(Unique("Outer"), AssignerRegularity.PerConsole, 0, 0)
                .AddControlGroup(new ControlGroup(Unique("Inner"), AssignerRegularity.PerConsole, 0, 0).AddControl(probe.Control.Id));
            Singleton<GroupManager>.Instance.Assign(controls, parent);
            Assert.Equal("before", probe.WaitFor("before"));

            return new GroupSelectionEnumGenericFunction<Layout>(Unique("Layout"), AssignerRegularity.PerConsole, 0, 0, new[] { "Layout" },
                initial, parent.Id.Name, "slot", new[] { Console },
                new[] { Layout.Mixing, Layout.Monitoring }, new[] { mixing, monitoring }, new FunctionGroupSpecifier[] { null, null });
        }

        [Fact]
        public void SelectingAValueSwapsItsGroupIntoTheSwapPoint()
        {
            var probe = new Probe();
            var function = SelectionOverGroups(probe, Layout.Mixing);

            function.SetValue(EnumValueEventArgs<Layout>.GetEnumValueEventArgs(Layout.Monitoring));

            Assert.Equal("monitoring", probe.WaitFor("monitoring"));
        }

        [Fact]
        public void TheInitialSelectionsSwapInTheGroupOfEachFunctionsStartingValue()
        {
            var probe = new Probe();
            SelectionOverGroups(probe, Layout.Mixing);

            GroupSelectionEnumGenericFunctionCollection.MakeInitialSelections();

            Assert.Equal("mixing", probe.WaitFor("mixing"));
        }
    }
}
