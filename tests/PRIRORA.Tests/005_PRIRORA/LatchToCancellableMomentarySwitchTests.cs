using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AssignerLib
{
    /// <summary>
    /// The front panel's momentary solo (109's shared functions): a held switch is momentary (its release is
    /// followed by a second release), but a short tap of another switch of the same intercancel set
    /// turns the held one into a latch (its release comes alone).
    /// </summary>
    public class LatchToCancellableMomentarySwitchTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class RecordingSwitch : ToggleSwitchFunction
        {
            public readonly List<SwitchEventType> Inputs = new List<SwitchEventType>();
            public RecordingSwitch(string name) : base(name, AssignerRegularity.PerChan, 1, 0) { }
            protected override void Input(ValueEventArgs e)
            {
                if (e is SwitchValueEventArgs swe) Inputs.Add(swe.SwitchValue);
                base.Input(e);
            }
        }

        [Fact]
        public void ATapOfAnotherSwitchLatchesTheHeldOne()
        {
            Assigner assigner;
            lock (typeof(Assigner)) assigner = Assigner.TheAssigner ?? new TestAssigner();
            string tag = ".005.cancel." + Guid.NewGuid().ToString("N");
            var soloA = new RecordingSwitch("SoloA" + tag);
            var soloB = new RecordingSwitch("SoloB" + tag);
            var set = new MomentaryIntercancelSet();
            var momentaryA = new LatchToCancellableMomentarySwitch("SoloA" + tag, AssignerRegularity.PerChan, 1, 0, "Momentary.SoloA" + tag, set);
            var momentaryB = new LatchToCancellableMomentarySwitch("SoloB" + tag, AssignerRegularity.PerChan, 1, 0, "Momentary.SoloB" + tag, set);
            var buttonA = new EventAssignerControl("ButtonA" + tag, AssignerRegularity.PerChan, 1, 0);
            var buttonB = new EventAssignerControl("ButtonB" + tag, AssignerRegularity.PerChan, 1, 0);
            assigner.AssignById(buttonA, momentaryA.MomentaryAssignerFunction.Id);
            assigner.AssignById(buttonB, momentaryB.MomentaryAssignerFunction.Id);

            buttonB.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Thread.Sleep(400);
            buttonA.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            buttonA.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            buttonB.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));

            Assert.Equal("Press,Release", string.Join(",", soloA.Inputs));
            Assert.Equal("Press,Release", string.Join(",", soloB.Inputs));
        }
    }
}
