using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AssignerGroups
{
    public class AssignerGroupsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".006." + Interlocked.Increment(ref s_next);

        /// <summary>A control that remembers the last string it was shown.</summary>
        private sealed class Probe
        {
            private readonly object sync = new object();
            private string last;

            public Probe(string name)
            {
                Control = new EventAssignerControl(Unique(name), AssignerRegularity.PerConsole, 0, 0);
                Control.DisplayChanged += (s, e) => { lock (sync) last = e.ToDisplayString(); };
            }

            public EventAssignerControl Control { get; }

            public string Last { get { lock (sync) return last; } }

            /// <summary>Assignments run on the group content assigner's thread: wait for them.</summary>
            public string WaitFor(string expected)
            {
                var watch = Stopwatch.StartNew();
                while (Last != expected && watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(10);
                }
                return Last;
            }
        }

        private static FunctionId TextFunction(string text)
        {
            return new ReadonlyStringAssignerFunction(Unique("Text"), AssignerRegularity.PerConsole, 0, 0, text).Id;
        }

        private static FunctionGroup FunctionGroupOf(params string[] texts)
        {
            var group = new FunctionGroup(Unique("FG"), AssignerRegularity.PerConsole, 0, 0);
            foreach (var text in texts)
            {
                group.AddFunction(TextFunction(text));
            }
            return group;
        }

        private static ControlGroup ControlGroupOf(params Probe[] probes)
        {
            var group = new ControlGroup(Unique("CG"), AssignerRegularity.PerConsole, 0, 0);
            foreach (var probe in probes)
            {
                group.AddControl(probe.Control.Id);
            }
            return group;
        }

        [Fact]
        public void AssigningAFunctionGroupToAControlGroupAssignsEachFunctionToTheControlAtItsPosition()
        {
            var assigner = s_assigner.Value;
            var first = new Probe("First");
            var second = new Probe("Second");
            var controls = ControlGroupOf(first, second);
            var functions = FunctionGroupOf("one", "two");

            Singleton<GroupManager>.Instance.Assign(controls.Id, functions.Id);

            Assert.Equal("one", first.WaitFor("one"));
            Assert.Equal("two", second.WaitFor("two"));
            Assert.Same(functions, Singleton<GroupManager>.Instance.FindFunctionGroup(functions.Id));
            Assert.Same(controls, Singleton<GroupManager>.Instance.GetControlGroupDictionary()[controls.Id.HashU64]);
        }

        [Fact]
        public void SwappingAContainedGroupReassignsTheNestedControlGroup()
        {
            var assigner = s_assigner.Value;
            var probe = new Probe("Nested");
            var inner = ControlGroupOf(probe);
            var outer = new ControlGroup(Unique("Outer"), AssignerRegularity.PerConsole, 0, 0).AddControlGroup(inner);
            var a = FunctionGroupOf("a");
            var b = FunctionGroupOf("b");
            var parent = new FunctionGroup(Unique("Parent"), AssignerRegularity.PerConsole, 0, 0).AddFunctionGroup(a, "slot");

            Singleton<GroupManager>.Instance.Assign(outer, parent);
            Assert.Equal("a", probe.WaitFor("a"));

            parent.Swap("slot", b.Id);

            Assert.Equal("b", probe.WaitFor("b"));
            Assert.Equal(new[] { b.Id }, parent.GetContainedFunctionGroupIds());
            Assert.Equal("slot", parent.GetSwapPointKeyForIndex(0));
        }

        [Fact]
        public void AFunctionGroupSwapperSwapsEveryRecordedGroupIntoItsSwapPoint()
        {
            var assigner = s_assigner.Value;
            var probe = new Probe("Swapped");
            var outer = new ControlGroup(Unique("Outer"), AssignerRegularity.PerConsole, 0, 0).AddControlGroup(ControlGroupOf(probe));
            var parent = new FunctionGroup(Unique("Parent"), AssignerRegularity.PerConsole, 0, 0).AddFunctionGroup(FunctionGroupOf("before"), "slot");
            var after = FunctionGroupOf("after");
            var swapper = new FunctionGroupSwapper();
            swapper.AddGroup("slot", parent.Id, after.Id);
            Singleton<GroupManager>.Instance.Assign(outer, parent);
            Assert.Equal("before", probe.WaitFor("before"));

            swapper.Swap();

            Assert.Equal("after", probe.WaitFor("after"));
        }

        [Fact]
        public void PressingAGroupSelectionFunctionLightsItSwitchesOffTheOthersAndSwapsItsGroups()
        {
            var assigner = s_assigner.Value;
            var probe = new Probe("Selected");
            var outer = new ControlGroup(Unique("Outer"), AssignerRegularity.PerConsole, 0, 0).AddControlGroup(ControlGroupOf(probe));
            var parent = new FunctionGroup(Unique("Parent"), AssignerRegularity.PerConsole, 0, 0).AddFunctionGroup(FunctionGroupOf("start"), "page");
            var pageA = FunctionGroupOf("page A");
            var set = new GroupSelectionFunctionIntercancelSet();
            var selectA = new GroupSelectionFunction(Unique("SelectA"), AssignerRegularity.PerConsole, 0, 0, new[] { "A" }, set);
            var selectB = new GroupSelectionFunction(Unique("SelectB"), AssignerRegularity.PerConsole, 0, 0, new[] { "B" }, set);
            selectA.FunctionGroupSwapper.AddGroup("page", parent.Id, pageA.Id);
            var buttonA = new Probe("ButtonA");
            var buttonB = new Probe("ButtonB");
            assigner.AssignById(buttonA.Control, selectA.Id);
            assigner.AssignById(buttonB.Control, selectB.Id);
            Singleton<GroupManager>.Instance.Assign(outer, parent);
            Assert.Equal("start", probe.WaitFor("start"));

            buttonB.Control.Send(SwitchValueEventArgs.Press);
            buttonA.Control.Send(SwitchValueEventArgs.Press);

            Assert.Equal("page A", probe.WaitFor("page A"));
            Assert.Equal(LedValueEventArgs.On.ToDisplayString(), buttonA.Last);
            Assert.Equal(LedValueEventArgs.Off.ToDisplayString(), buttonB.Last);
        }

        [Fact]
        public void ADefaultOnSelectionBuiltAfterTheInitialSelectionsIsSelectedByTheNextCall()
        {
            var assigner = s_assigner.Value;
            GroupSelectionFunction.MakeInitialSelections();
            var late = new GroupSelectionFunction(Unique("Late"), AssignerRegularity.PerConsole, 0, 0, new[] { "L" }, null, defaultOn: true);
            var button = new Probe("LateButton");
            assigner.AssignById(button.Control, late.Id);

            GroupSelectionFunction.MakeInitialSelections();

            Assert.Equal(LedValueEventArgs.On.ToDisplayString(), button.WaitFor(LedValueEventArgs.On.ToDisplayString()));
        }

        [Fact]
        public void PressingALitSelectionWithoutASetThatMaySwitchOffKeepsItLit()
        {
            var assigner = s_assigner.Value;
            var select = new GroupSelectionFunction(Unique("Alone"), AssignerRegularity.PerConsole, 0, 0, new[] { "A" }, null, allowSwitchOff: true);
            var button = new Probe("AloneButton");
            assigner.AssignById(button.Control, select.Id);
            button.Control.Send(SwitchValueEventArgs.Press);
            Assert.Equal(LedValueEventArgs.On.ToDisplayString(), button.WaitFor(LedValueEventArgs.On.ToDisplayString()));

            Assert.Null(Record.Exception(() => button.Control.Send(SwitchValueEventArgs.Press)));
            Assert.Equal(LedValueEventArgs.On.ToDisplayString(), button.Last);
        }

        [Fact]
        public void PressingALitRadioSelectionAgainSelectsTheSwitchOffEntry()
        {
            var assigner = s_assigner.Value;
            var name = Unique("Radio");
            var spec = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);
            var probe = new Probe("Page");
            var outer = new ControlGroup(Unique("Outer"), AssignerRegularity.PerConsole, 0, 0).AddControlGroup(ControlGroupOf(probe));
            var parent = new FunctionGroup(spec.ToFunctionGroupId(name + ".Parent")).AddFunctionGroup(FunctionGroupOf("start"), "page");
            new FunctionGroup(spec.ToFunctionGroupId(name + ".A")).AddFunction(TextFunction("page A"));
            new FunctionGroup(spec.ToFunctionGroupId(name + ".B")).AddFunction(TextFunction("page B"));
            var radio = new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0, name + ".Parent", "page", new[] { spec },
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(name + ".SelA", new[] { "A" }, name + ".A", selectOnSwitchOff: true),
                    new RadioGroupSelectionFunctions.FunctionDetails(name + ".SelB", new[] { "B" }, name + ".B"),
                });
            var buttonA = new Probe("ButtonA");
            var buttonB = new Probe("ButtonB");
            assigner.AssignById(buttonA.Control, new FunctionId(name + ".SelA", AssignerRegularity.PerConsole, 0, 0));
            assigner.AssignById(buttonB.Control, new FunctionId(name + ".SelB", AssignerRegularity.PerConsole, 0, 0));
            Singleton<GroupManager>.Instance.Assign(outer, parent);

            buttonB.Control.Send(SwitchValueEventArgs.Press);
            Assert.Equal("page B", probe.WaitFor("page B"));
            buttonB.Control.Send(SwitchValueEventArgs.Press);

            Assert.Equal("page A", probe.WaitFor("page A"));
            Assert.Equal(LedValueEventArgs.On.ToDisplayString(), buttonA.Last);
            Assert.Equal(LedValueEventArgs.Off.ToDisplayString(), buttonB.Last);
        }

        [Fact]
        public void AnLedDrivenSwapperFollowsTheLedOfItsFunction()
        {
            var assigner = s_assigner.Value;
            var name = Unique("Led");
            var spec = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);
            var probe = new Probe("LedPage");
            var outer = new ControlGroup(Unique("Outer"), AssignerRegularity.PerConsole, 0, 0).AddControlGroup(ControlGroupOf(probe));
            var parent = new FunctionGroup(spec.ToFunctionGroupId(name + ".Parent")).AddFunctionGroup(FunctionGroupOf("start"), "page");
            new FunctionGroup(spec.ToFunctionGroupId(name + ".On")).AddFunction(TextFunction("lit"));
            new FunctionGroup(spec.ToFunctionGroupId(name + ".Off")).AddFunction(TextFunction("unlit"));
            var toggle = new ToggleSwitchFunction(name + ".Toggle", AssignerRegularity.PerConsole, 0, 0);
            var button = new Probe("LedButton");
            assigner.AssignById(button.Control, toggle.Id);
            Singleton<GroupManager>.Instance.Assign(outer, parent);
            new LedDrivenGroupSwapper(".Driver", name + ".Parent", "page", new[] { spec },
                new[]
                {
                    new LedDrivenGroupSwapper.FunctionDetails(toggle.Id, name + ".On"),
                    new LedDrivenGroupSwapper.FunctionDetails(null, name + ".Off"),
                });
            Assert.Equal("unlit", probe.WaitFor("unlit"));

            button.Control.Send(SwitchValueEventArgs.Press);
            Assert.Equal("lit", probe.WaitFor("lit"));
            button.Control.Send(SwitchValueEventArgs.Press);

            Assert.Equal("unlit", probe.WaitFor("unlit"));
        }

        [Fact]
        public void AnEnumDrivenSwapperSwapsInTheGroupOfTheDisplayedValueOrElseTheDefault()
        {
            var assigner = s_assigner.Value;
            var name = Unique("Enum");
            var spec = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);
            var probe = new Probe("EnumPage");
            var outer = new ControlGroup(Unique("Outer"), AssignerRegularity.PerConsole, 0, 0).AddControlGroup(ControlGroupOf(probe));
            var parent = new FunctionGroup(spec.ToFunctionGroupId(name + ".Parent")).AddFunctionGroup(FunctionGroupOf("start"), "page");
            new FunctionGroup(spec.ToFunctionGroupId(name + ".On")).AddFunction(TextFunction("on page"));
            new FunctionGroup(spec.ToFunctionGroupId(name + ".Other")).AddFunction(TextFunction("other page"));
            var mode = new EventEnumAssignerFunction<LedStatus>(name + ".Mode", AssignerRegularity.PerConsole, 0, 0, LedStatus.Off, _ => { });
            Singleton<GroupManager>.Instance.Assign(outer, parent);
            new EnumDrivenGroupSwapper<LedStatus>(mode.Id, ".Driver", name + ".Parent", "page", new[] { spec },
                new[]
                {
                    new EnumDrivenGroupSwapper<LedStatus>.FunctionDetails(LedStatus.On, name + ".On"),
                    new EnumDrivenGroupSwapper<LedStatus>.FunctionDetails(null, name + ".Other"),
                });
            Assert.Equal("other page", probe.WaitFor("other page"));

            mode.SendEnumValueToDisplays(LedStatus.On);
            Assert.Equal("on page", probe.WaitFor("on page"));
            mode.SendEnumValueToDisplays(LedStatus.Off);

            Assert.Equal("other page", probe.WaitFor("other page"));
        }

        [Fact]
        public void ARegularityRegularSwapperSwapsInTheGroupOfTheDisplayedRegular()
        {
            var assigner = s_assigner.Value;
            var name = Unique("Path");
            var probe = new Probe("PathPage");
            var outer = new ControlGroup(Unique("Outer"), AssignerRegularity.PerConsole, 0, 0).AddControlGroup(ControlGroupOf(probe));
            var parent = new FunctionGroup(Unique("Parent"), AssignerRegularity.PerConsole, 0, 0).AddFunctionGroup(FunctionGroupOf("start"), "path");
            new FunctionGroup(name, AssignerRegularity.PerStrip, 3, 0).AddFunction(TextFunction("strip 3"));
            var selected = new ReadonlyRegularityRegularAssignerFunction(Unique("Selected"), AssignerRegularity.PerConsole, 0, 0);
            var callbacks = new List<RegularAndRegularity>();
            Singleton<GroupManager>.Instance.Assign(outer, parent);
            new RegularityRegularGroupSwapper(selected.Id, new[] { parent.Id }, new[] { "path" }, new[] { name }, null, key => callbacks.Add(key));

            selected.SendValue(AssignerRegularity.PerStrip, 3);

            Assert.Equal("strip 3", probe.WaitFor("strip 3"));
            Assert.Equal(new[] { new RegularAndRegularity(AssignerRegularity.PerStrip, 3) }, callbacks);
        }

        [Fact]
        public void AFunctionSelectorPassesTheSelectedEntrysFunctionsThrough()
        {
            var assigner = s_assigner.Value;
            var name = Unique("Selector");
            var selector = new FunctionSelectorAdjuster(name, AssignerRegularity.PerConsole, 0, 0, 1);
            var probe = new Probe("Through");
            assigner.AssignById(probe.Control, new FunctionId(name + ".Function1", AssignerRegularity.PerConsole, 0, 0));

            selector.AddEntry("first", new NetworkFunctionId(TextFunction("first text")));
            selector.AddEntry("second", new NetworkFunctionId(TextFunction("second text")));
            Assert.Equal("first text", probe.WaitFor("first text"));
            selector.SelectByDescription("second");

            Assert.Equal("second text", probe.WaitFor("second text"));
        }

        [Fact]
        public void ASoftKeyPlaceholderShowsTheFunctionThatReplacesIt()
        {
            var assigner = s_assigner.Value;
            var probe = new Probe("SoftKey");
            var softKeys = new SoftKeyFunctionGroup(Unique("SoftKeys"), AssignerRegularity.PerConsole, 0, 0);
            softKeys.AddPlaceholderFunction(0);
            Singleton<GroupManager>.Instance.Assign(ControlGroupOf(probe), softKeys);

            softKeys.ReplaceFunction(0, TextFunction("replacement"));

            Assert.Equal("replacement", probe.WaitFor("replacement"));
        }

        [Fact]
        public void AGroupWhoseFunctionCountDiffersFromTheControlCountAssignsNothing()
        {
            var assigner = s_assigner.Value;
            var first = new Probe("First");
            var second = new Probe("Second");
            var wrong = FunctionGroupOf("only one");
            var right = FunctionGroupOf("x", "y");

            Singleton<GroupManager>.Instance.Assign(ControlGroupOf(first, second), wrong);
            Singleton<GroupManager>.Instance.Assign(ControlGroupOf(new Probe("Later")), FunctionGroupOf("barrier"));
            var later = new Probe("Check");
            Singleton<GroupManager>.Instance.Assign(ControlGroupOf(later), FunctionGroupOf("done"));
            later.WaitFor("done");

            Assert.False(first.Control.FunctionAssigned);
            Assert.False(second.Control.FunctionAssigned);
        }

        [Fact]
        public void AControlGroupWithAMissingSubGroupIsStillClearedAndHidden()
        {
            var assigner = s_assigner.Value;
            var outer = new ControlGroup(Unique("Outer"), AssignerRegularity.PerConsole, 0, 0).AddControlGroup(Unique("Missing"));

            Assert.Null(Record.Exception(() => Singleton<GroupManager>.Instance.AssignNoFunctions(outer)));
            Assert.Null(Record.Exception(() => outer.AttachContext(true)));
        }

        [Fact]
        public void ClearingControlGroupsThatContainEachOtherEnds()
        {
            var assigner = s_assigner.Value;
            var nameA = Unique("CycleA");
            var nameB = Unique("CycleB");
            var a = new ControlGroup(nameA, AssignerRegularity.PerConsole, 0, 0).AddControlGroup(nameB);
            new ControlGroup(nameB, AssignerRegularity.PerConsole, 0, 0).AddControlGroup(nameA);

            Singleton<GroupManager>.Instance.AssignNoFunctions(a);

            Assert.Equal(new[] { new ControlGroupId(nameB, AssignerRegularity.PerConsole, 0, 0) }, a.GetContainedControlGroupIds());
        }

        [Fact]
        public void DisposingTheGroupContentAssignerStopsItsWorker()
        {
            Assert.NotNull(Singleton<GroupManager>.Instance);
            var type = typeof(GroupManager).Assembly.GetType("PRIRORA.AssignerGroups.WindowContext");
            var before = ThreadManager.GetLiveThreads().Select(entry => entry.Key).ToList();
            var contentAssigner = (IDisposable)Activator.CreateInstance(type, nonPublic: true);
            var worker = ThreadManager.GetLiveThreads().Select(entry => entry.Key).Except(before).Single(thread => thread.Name == "Grouping Make Assignment");

            contentAssigner.Dispose();

            Assert.True(worker.Join(5000));
        }

        [Fact]
        public void FunctionsCannotBeAddedOnceTheGroupIsAssigned()
        {
            var assigner = s_assigner.Value;
            var functions = FunctionGroupOf("first");
            Singleton<GroupManager>.Instance.Assign(ControlGroupOf(new Probe("P")), functions);

            functions.AddFunction(TextFunction("second"));

            Assert.Equal(1, functions.NumFunctions);
        }

        [Fact]
        public void AssigningUnknownGroupIdsChangesNothing()
        {
            var assigner = s_assigner.Value;
            var probe = new Probe("Unknown");
            var controls = ControlGroupOf(probe);

            Singleton<GroupManager>.Instance.Assign(controls.Id, new FunctionGroupId(Unique("Missing"), AssignerRegularity.PerConsole, 0, 0));

            Assert.Null(Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId(Unique("Missing"), AssignerRegularity.PerConsole, 0, 0)));
            Assert.DoesNotContain(controls, Singleton<GroupManager>.Instance.GetFunctionGroupDictionary().Values.SelectMany(g => g.GetControlGroups()));
        }

        [Fact]
        public void SpecifiersBuildIdsThatDifferOnlyByName()
        {
            var specifier = new ControlGroupSpecifier(AssignerRegularity.PerStrip, 3, 2);

            var id = specifier.ToControlGroupId("Strip");
            var built = specifier.BuildSpecifiedControlGroup(Unique("Built"));

            Assert.Equal(new ControlGroupId("Strip", AssignerRegularity.PerStrip, 3, 2), id);
            Assert.Equal(3, built.Id.Regular);
            Assert.Equal(new FunctionGroupId("F", AssignerRegularity.PerStrip, 3, 2), new FunctionGroupSpecifier(AssignerRegularity.PerStrip, 3, 2).ToFunctionGroupId("F"));
        }
    }

    [Collection("Console")]
    public class AssignerGroupsCommandTests
    {
        private static int s_next;

        private static string Unique(string name) => name + ".Cmd" + Interlocked.Increment(ref s_next);

        [Fact]
        public void TheGroupCommandShowsAFunctionGroupsContents()
        {
            var functions = new FunctionGroup(Unique("Shown"), AssignerRegularity.PerConsole, 0, 0);
            functions.AddFunction(new FunctionId(Unique("Text"), AssignerRegularity.PerConsole, 0, 0));
            var output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), string.Format("ASSigner.GROUP.FUNC {0} PerConsole 0 0 -c", functions.Id.Name));

            Assert.Contains("(1 Functions, 0 Groups)", output);
            Assert.Contains("Contains Functions:", output);
        }
    }
}
