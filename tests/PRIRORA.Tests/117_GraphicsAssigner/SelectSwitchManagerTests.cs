using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    public class SelectSwitchManagerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public SelectSwitchManagerTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".117s." + Interlocked.Increment(ref s_next);

        /// <summary>A function that shows a fixed LED and keeps the inputs it gets.</summary>
        private sealed class Probe : AssignerFunction
        {
            public readonly List<SwitchEventType> Inputs = new List<SwitchEventType>();

            public Probe(string name, AssignerRegularity regularity, int regular, LedValueEventArgs led)
                : base(name, regularity, regular, 0, DisplayAs.DisplayAsSwitch, led)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                if (e is SwitchValueEventArgs press)
                {
                    Inputs.Add(press.SwitchValue);
                }
            }
        }

        /// <summary>A manager publishes its selected index under its type's name, so each test has its own type.</summary>
        private class Manager : BankSelectSwitchManager
        {
            public Manager() : base(false) { }
        }

        private sealed class RangeManager : Manager { }

        private sealed class Banks : BankGroupAssigner
        {
            public Banks(IAssignerLayer layer)
            {
                m_layer = layer;
            }
        }

        private static readonly RegularAndRegularity[] Paths =
        {
            new RegularAndRegularity(AssignerRegularity.PerChan, 3),
            new RegularAndRegularity(AssignerRegularity.PerAux, 1),
            new RegularAndRegularity(AssignerRegularity.PerStem, 2),
        };

        /// <summary>A bank of one select switch per path (strips 1 to 3 of bay 0), its LEDs watched.</summary>
        private static List<List<ValueEventArgs>> AddBank(Manager manager, string selectName, out List<EventAssignerControl> presses)
        {
            var layer = new HeterogeneousLayer();
            layer.Add(Paths.ToList());
            manager.AddBank(0, Enumerable.Range(1, Paths.Length).Select(strip => new FunctionId(selectName, AssignerRegularity.PerStrip, strip, 0)), new Banks(layer));

            var leds = new List<List<ValueEventArgs>>();
            presses = new List<EventAssignerControl>();
            for (int strip = 1; strip <= Paths.Length; strip++)
            {
                var shown = new List<ValueEventArgs>();
                var control = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
                control.DisplayChanged += (s, e) => shown.Add(e);
                s_assigner.Value.AssignById(control, new FunctionId(selectName, AssignerRegularity.PerStrip, strip, 0));
                leds.Add(shown);
                presses.Add(control);
            }
            return leds;
        }

        private static LedStatus Last(List<ValueEventArgs> shown) => ((LedValueEventArgs)shown[shown.Count - 1]).LedStatus;

        [Fact]
        public void TheSelectSwitchesShowTheAssignedFunctionsAndFallBackToTheBaseSet()
        {
            string baseName = Unique("Mute");
            string otherName = Unique("Solo");
            string thirdName = Unique("Cut");
            var mutes = Paths.Select((p, i) => new Probe(baseName, p.Regularity, p.Regular, i == 0 ? LedValueEventArgs.On : LedValueEventArgs.Off)).ToList();
            var solos = Paths.Select(p => new Probe(otherName, p.Regularity, p.Regular, LedValueEventArgs.Flash)).ToList();
            var manager = new Manager();
            manager.SetBaseFuncs(baseName, 0, false, SelectSwitchManager.SelectSwitchMode.SingleSelect, AssignerFunctionLocation.Here);
            var leds = AddBank(manager, Unique("Select"), out var buttons);

            Assert.Equal(LedStatus.On, Last(leds[0]));
            Assert.Equal(LedStatus.Off, Last(leds[1]));
            // A single-select press goes through to the function of the switch's path.
            buttons[1].Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.Equal(new[] { SwitchEventType.Press }, mutes[1].Inputs.ToArray());

            int deAssigned = 0;
            manager.Assign(otherName, 0, false, SelectSwitchManager.SelectSwitchMode.SingleSelect, AssignerFunctionLocation.Here, deAssignFunction: () => deAssigned++);
            Assert.All(leds, shown => Assert.Equal(LedStatus.Flash, Last(shown)));

            // A repeat of the current assignment is ignored, its callback with it; only a change of
            // function runs the current one's de-assign callback.
            manager.Assign(otherName, 0, false, SelectSwitchManager.SelectSwitchMode.SingleSelect, AssignerFunctionLocation.Here, deAssignFunction: () => deAssigned += 10);
            Assert.Equal(0, deAssigned);
            manager.Assign(thirdName, 0, false, SelectSwitchManager.SelectSwitchMode.SingleSelect, AssignerFunctionLocation.Here);
            Assert.Equal(1, deAssigned);

            // Removing another assignment changes nothing; removing the current one restores the base set.
            manager.DeAssign(otherName, 0);
            manager.Assign(otherName, 0, false, SelectSwitchManager.SelectSwitchMode.SingleSelect, AssignerFunctionLocation.Here);
            Assert.Equal(LedStatus.Flash, Last(leds[0]));
            manager.DeAssign(otherName, 0);
            Assert.Equal(LedStatus.On, Last(leds[0]));
            Assert.Equal(LedStatus.Off, Last(leds[2]));
        }

        [Fact]
        public void MultiSelectPressesToggleAndARangePressSetsTheSwitchesUpToIt()
        {
            string baseName = Unique("Route");
            var routes = Paths.Select((p, i) => new Probe(baseName, p.Regularity, p.Regular, i == 0 ? LedValueEventArgs.On : LedValueEventArgs.Off)).ToList();
            var manager = new RangeManager();
            manager.SetBaseFuncs(baseName, 0, false, SelectSwitchManager.SelectSwitchMode.MultiSelect, AssignerFunctionLocation.Here);
            AddBank(manager, Unique("Select"), out var buttons);

            // A press turns a lit switch off and a dark one on; a release changes nothing.
            buttons[0].Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            buttons[1].Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            buttons[1].Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Assert.Equal(new[] { SwitchEventType.Off }, routes[0].Inputs.ToArray());
            Assert.Equal(new[] { SwitchEventType.On }, routes[1].Inputs.ToArray());
            Assert.Empty(routes[2].Inputs);

            // With range, the first press anchors; the next sets the anchor's new state on the switches after it.
            manager.Assign(baseName, 0, false, SelectSwitchManager.SelectSwitchMode.MultiSelectWithRange, AssignerFunctionLocation.Here);
            routes.ForEach(r => r.Inputs.Clear());
            buttons[0].Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            buttons[2].Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.Equal(new[] { SwitchEventType.Off }, routes[0].Inputs.ToArray());
            Assert.Equal(new[] { SwitchEventType.Off }, routes[1].Inputs.ToArray());
            Assert.Equal(new[] { SwitchEventType.Off }, routes[2].Inputs.ToArray());
        }

        [Fact]
        public void ASpillingLayerShowsAMastersSlavesAfterItWithinItsLineAndEndsOnANonMaster()
        {
            var underlying = new HeterogeneousLayer();
            var paths = Enumerable.Range(1, 12).Select(i => new RegularAndRegularity(AssignerRegularity.PerAux, i)).ToList();
            paths[9] = new RegularAndRegularity(AssignerRegularity.PerChan, 2);
            paths[3] = new RegularAndRegularity(AssignerRegularity.PerVca, 1);
            underlying.Add(paths);
            var slaves = new List<PathListValueEventArgs.PathId>
            {
                new PathListValueEventArgs.PathId(AssignerRegularity.PerDspChan, 20),
                new PathListValueEventArgs.PathId(AssignerRegularity.PerDspChan, 21),
                new PathListValueEventArgs.PathId(AssignerRegularity.PerDspChan, 22),
            };
            var formatSlaves = new FormatSlavesProbe(new PathListValueEventArgs(slaves));
            var layer = new SpillingLayer(underlying);
            var changes = new List<Tuple<int, int>>();
            layer.OnLayerChanged += (from, to) => changes.Add(Tuple.Create(from, to));

            layer.Spill(9);

            Assert.True(layer.IndexIsSpilled(9));
            Assert.True(layer.GetElementAt(10, out int regular, out AssignerRegularity regularity, out LayerElementFlagEnum flags));
            Assert.Equal(new RegularAndRegularity(AssignerRegularity.PerDspChan, 20), new RegularAndRegularity(regularity, regular));
            Assert.Equal(LayerElementFlagEnum.Spilled, flags);
            // The third slave wraps to the start of the master's line.
            layer.GetRegular(0, out regular, out regularity);
            Assert.Equal(new RegularAndRegularity(AssignerRegularity.PerDspChan, 22), new RegularAndRegularity(regularity, regular));
            Assert.Equal(Tuple.Create(0, 11), changes[changes.Count - 1]);

            // A non-master ends the spill, and the underlying paths show again.
            layer.Spill(3);
            Assert.False(layer.IndexIsSpilledSlave(0));
            layer.GetRegular(0, out regular, out regularity);
            Assert.Equal(paths[0], new RegularAndRegularity(regularity, regular));
            GC.KeepAlive(formatSlaves);
        }

        /// <summary>The channel's slave format function, showing its slaves.</summary>
        private sealed class FormatSlavesProbe : AssignerFunction
        {
            public FormatSlavesProbe(PathListValueEventArgs slaves)
                : base("FormatSlaves", AssignerRegularity.PerChan, 2, 0, DisplayAs.DisplayAsPathList, slaves)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
