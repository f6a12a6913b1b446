using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.Effects.ViewModels
{
    /// <summary>
    /// The dynamic EQ's gain selection switches (the small screen's effects container makes them): one set per
    /// effects rack slot, over every slot of the racks, at most one switch lit in a slot.
    /// </summary>
    public class DynamicEQGainSelectionFunctionsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        static DynamicEQGainSelectionFunctionsTests()
        {
            // The ranges file is looked for in the platform's config folder first.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void EveryRackSlotGetsItsOwnGainSelectionSwitchesOneLitASlot()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                {
                    new TestAssigner();
                }
            }
            new DynamicEQGainSelectionFunctions(EffectsRackType.DynamicEQ2);

            // The last slot is the last rack's last element.
            int last = AssignerRegularity.PerRackSlot.Max();
            EffectsRackMap.GetRackAndRackElement(last, out int rack, out int element);
            Assert.Equal(AssignerRegularity.PerRack.Max(), rack);
            Assert.Equal(EffectsRackMap.MaxRackElement, element);

            var shown = new Dictionary<EventAssignerControl, List<ValueEventArgs>>();
            EventAssignerControl Switch(string name, int slot)
            {
                var control = new EventAssignerControl("DynamicEQGainSelectionTest", AssignerRegularity.PerRackSlot, slot, shown.Count);
                shown[control] = new List<ValueEventArgs>();
                control.DisplayChanged += (s, e) => shown[control].Add(e);
                Assigner.TheAssigner.AssignById(control, new FunctionId(name, AssignerRegularity.PerRackSlot, slot, 0));
                return control;
            }
            bool Lit(EventAssignerControl control) => ((LedValueEventArgs)shown[control].Last()).LedStatus != LedStatus.Off;

            var firstStatic = Switch("DynamicEQ2.Band1.SelectStaticGain", AssignerRegularity.PerRackSlot.Min());
            var lastStatic = Switch("DynamicEQ2.Band1.SelectStaticGain", last);
            var lastGain = Switch("DynamicEQ2.Band2.SelectGain", last);

            firstStatic.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            lastStatic.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            lastGain.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.True(Lit(lastGain));
            Assert.False(Lit(lastStatic));
            Assert.True(Lit(firstStatic));
        }

        [Fact]
        public void APressedGainSelectionSwitchStaysLitWhenReleased()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                {
                    new TestAssigner();
                }
            }
            new DynamicEQGainSelectionFunctions(EffectsRackType.DynamicEQ);

            int slot = AssignerRegularity.PerRackSlot.Min();
            var shown = new Dictionary<EventAssignerControl, List<ValueEventArgs>>();
            EventAssignerControl Switch(string name)
            {
                var control = new EventAssignerControl("DynamicEQGainSelectionReleaseTest", AssignerRegularity.PerRackSlot, slot, shown.Count);
                shown[control] = new List<ValueEventArgs>();
                control.DisplayChanged += (s, e) => shown[control].Add(e);
                Assigner.TheAssigner.AssignById(control, new FunctionId(name, AssignerRegularity.PerRackSlot, slot, 0));
                return control;
            }
            bool Lit(EventAssignerControl control) => ((LedValueEventArgs)shown[control].Last()).LedStatus != LedStatus.Off;

            var staticGain = Switch("DynamicEQ.Band3.SelectStaticGain");
            var gain = Switch("DynamicEQ.Band3.SelectGain");

            // A press and its release: the pressed switch stays the slot's one lit switch.
            staticGain.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            staticGain.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Assert.True(Lit(staticGain));

            gain.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            gain.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Assert.True(Lit(gain));
            Assert.False(Lit(staticGain));
        }
    }
}
