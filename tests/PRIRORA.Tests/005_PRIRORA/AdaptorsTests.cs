using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AssignerLib
{
    /// <summary>
    /// The adaptors that came into AssignerLib: each joins controls and functions through the
    /// shared assigner.
    /// </summary>
    public class AdaptorsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private enum Speed { Slow, Medium, Fast }

        private static int s_next;

        private static string Unique(string name) => name + ".005a." + System.Threading.Interlocked.Increment(ref s_next);

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner();
        }

        private static List<LedStatus> Leds(EventAssignerControl control)
        {
            var leds = new List<LedStatus>();
            control.DisplayChanged += (s, e) => { if (e is LedValueEventArgs led) leds.Add(led.LedStatus); };
            return leds;
        }

        private static void Press(EventAssignerControl control) => control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

        private sealed class RecordingSwitch : ToggleSwitchFunction
        {
            public readonly List<SwitchEventType> Inputs = new List<SwitchEventType>();
            public RecordingSwitch(string name) : base(name, AssignerRegularity.PerConsole, 0, 0) { }
            protected override void Input(ValueEventArgs e)
            {
                if (e is SwitchValueEventArgs swe) Inputs.Add(swe.SwitchValue);
                base.Input(e);
            }
        }

        [Fact]
        public void ADoublePressRejectSwitchDropsASecondPressWithinItsThreshold()
        {
            var assigner = TheAssigner();
            var original = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var watcher = new EventAssignerControl(Unique("Watch"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(watcher, original.Id);
            var leds = Leds(watcher);
            var reject = new DoublePressRejectSwitch(original.Id, Unique("Reject"), 60000);
            var button = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(button, reject.SwitchFunctionId);

            Press(button);
            Press(button);

            Assert.Equal(new[] { LedStatus.On }, leds.ToArray());
        }

        [Fact]
        public void ADisableableSwitchControlOverridesTheSourceInputValidityWhileItsDisableFunctionIsOn()
        {
            var assigner = TheAssigner();
            var original = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            original.SetInputValidity(InputValidity.InputInvalid);
            var disable = new ToggleSwitchFunction(Unique("Disable"), AssignerRegularity.PerConsole, 0, 0);
            var prefix = Unique("Wrapped");
            new DisableableSwitchControl(prefix, AssignerRegularity.PerConsole, 0, 0, disable.Id);
            assigner.AssignById(new ControlId(prefix + ".DisableableSwitchControl", AssignerRegularity.PerConsole, 0, 0), original.Id);
            var watcher = new EventAssignerControl(Unique("Watch"), AssignerRegularity.PerConsole, 0, 0);
            var validities = new List<InputValidity>();
            watcher.PrepareChanged += (s, e) => validities.Add(e.InputValid);
            assigner.AssignById(watcher, new FunctionId(prefix + ".DisableableSwitchFunction", AssignerRegularity.PerConsole, 0, 0));
            var disableButton = new EventAssignerControl(Unique("DisableButton"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(disableButton, disable.Id);

            Press(disableButton);

            Assert.Equal(InputValidity.InputInvalid, validities[0]);
            Assert.Equal(InputValidity.InputValid, validities[validities.Count - 1]);
        }

        [Fact]
        public void ALastSelectedFunctionForwarderSendsToTheFunctionWhoseLedLitLast()
        {
            var assigner = TheAssigner();
            var first = new ToggleSwitchFunction(Unique("First"), AssignerRegularity.PerConsole, 0, 0);
            var second = new ToggleSwitchFunction(Unique("Second"), AssignerRegularity.PerConsole, 0, 0);
            var firstButton = new EventAssignerControl(Unique("FirstButton"), AssignerRegularity.PerConsole, 0, 0);
            var secondButton = new EventAssignerControl(Unique("SecondButton"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(firstButton, first.Id);
            assigner.AssignById(secondButton, second.Id);
            var forwarderId = new FunctionId(Unique("Forward"), AssignerRegularity.PerConsole, 0, 0);
            new LastSelectedFunctionForwarder(forwarderId, first.Id, second.Id);
            var forwardButton = new EventAssignerControl(Unique("ForwardButton"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(forwardButton, forwarderId);
            var firstLeds = Leds(firstButton);
            var secondLeds = Leds(secondButton);

            Press(secondButton);
            Press(forwardButton);

            Assert.Empty(firstLeds);
            Assert.Equal(new[] { LedStatus.On, LedStatus.Off }, secondLeds.ToArray());
        }

        [Fact]
        public void EnumToRealSetsTheEnumFunctionFromARealControl()
        {
            var assigner = TheAssigner();
            var chosen = new List<Speed>();
            var speed = new EventEnumAssignerFunction<Speed>(Unique("Speed"), AssignerRegularity.PerConsole, 0, 0, Speed.Slow, chosen.Add);
            var realName = Unique("SpeedReal");
            new EnumToReal<Speed>(speed.Id, realName);
            var knob = new EventAssignerControl(Unique("Knob"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(knob, new FunctionId(realName, AssignerRegularity.PerConsole, 0, 0));

            knob.Send(new RealValueEventArgs(2.0));

            Assert.Equal(new[] { Speed.Fast }, chosen.ToArray());
        }

        [Fact]
        public void EnumToRealTakesARealBelowItsRangeAsTheFirstEntry()
        {
            var assigner = TheAssigner();
            var chosen = new List<Speed>();
            var speed = new EventEnumAssignerFunction<Speed>(Unique("Speed"), AssignerRegularity.PerConsole, 0, 0, Speed.Fast, chosen.Add);
            var realName = Unique("SpeedReal");
            new EnumToReal<Speed>(speed.Id, realName);
            var knob = new EventAssignerControl(Unique("Knob"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(knob, new FunctionId(realName, AssignerRegularity.PerConsole, 0, 0));

            knob.Send(new RealValueEventArgs(-3.0));

            Assert.Equal(new[] { Speed.Slow }, chosen.ToArray());
        }

        [Fact]
        public void ALightWhilstPressedSwitchLightsOnlyWhileHeld()
        {
            var assigner = TheAssigner();
            var function = new LightWhilstPressedSwitchAssignerFunction(Unique("Lamp"), AssignerRegularity.PerConsole, 0, 0, new[] { "LAMP" });
            var button = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(button, function.Id);
            var leds = Leds(button);

            Press(button);
            button.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));

            Assert.Equal(new[] { LedStatus.Flash, LedStatus.On }, leds.ToArray());
        }

        [Fact]
        public void AHoldLatchingMomentaryToLatchSwitchForwardsAQuickRelease()
        {
            var assigner = TheAssigner();
            var original = new RecordingSwitch(Unique("Original"));
            var latch = new MomentaryToLatchSwitch(original.Id, Unique("Latch"), true);
            var button = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(button, latch.LatchingAssignerFunction.Id);

            Press(button);
            button.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));

            Assert.Equal(new[] { SwitchEventType.Press, SwitchEventType.Release }, original.Inputs.ToArray());
        }

        [Fact]
        public void APressReleaseSwitchDropsTheSurfacesReleaseAfterItsOwn()
        {
            var assigner = TheAssigner();
            var original = new RecordingSwitch(Unique("Original"));
            var name = Unique("PressRelease");
            new PressReleaseSwitch(original.Id, name);
            var button = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(button, new FunctionId(name, AssignerRegularity.PerConsole, 0, 0));

            Press(button);
            button.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));

            Assert.Equal(new[] { SwitchEventType.Press, SwitchEventType.Release }, original.Inputs.ToArray());
        }

        [Fact]
        public void ARateLimitedSwitchesToScrollSendsNothingForAZeroScroll()
        {
            var assigner = TheAssigner();
            var up = new RecordingSwitch(Unique("Up"));
            var down = new RecordingSwitch(Unique("Down"));
            var scroll = new SwitchesToScroll(up.Id, down.Id, Unique("Scroll"), new[] { "SCRL" }, null, 1);
            var knob = new EventAssignerControl(Unique("Knob"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(knob, scroll.ScrollFunctionId);

            knob.Send(new ScrollValueEventArgs(0));

            Assert.Empty(up.Inputs);
            Assert.Empty(down.Inputs);
        }

        [Fact]
        public void ATwoToOneSwitchWithLockedInputReleasesOnlyTheLockedFunction()
        {
            var assigner = TheAssigner();
            var off = new RecordingSwitch(Unique("Off"));
            var on = new RecordingSwitch(Unique("On"));
            var changeover = new ToggleSwitchFunction(Unique("Changeover"), AssignerRegularity.PerConsole, 0, 0);
            var changeoverButton = new EventAssignerControl(Unique("ChangeoverButton"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(changeoverButton, changeover.Id);
            var combinedId = new FunctionId(Unique("Combined"), AssignerRegularity.PerConsole, 0, 0);
            new TwoToOneSwitch(off.Id, on.Id, combinedId, changeover.Id, lockInputTo: TwoToOneSwitchBase.FunctionType.OffFunction);
            var button = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(button, combinedId);

            Press(changeoverButton);
            Press(button);
            Press(changeoverButton);
            button.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));

            Assert.Empty(on.Inputs);
            Assert.Equal(new[] { SwitchEventType.Press, SwitchEventType.Release }, off.Inputs.ToArray());
        }

        private sealed class RecordingReal : RealAssignerFunction
        {
            public readonly List<double> Inputs = new List<double>();
            public RecordingReal(string name, double value) : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsReal, value, 0, 10) { }
            protected override void Input(ValueEventArgs e)
            {
                if (e is RealValueEventArgs real)
                {
                    Inputs.Add(real.RealValue);
                    SendToDisplays(real);
                }
            }
        }

        [Fact]
        public void ARealToDeltaSwitchAtItsLimitRefusesAPressFromTheStart()
        {
            var assigner = TheAssigner();
            var gain = new RecordingReal(Unique("Gain"), 10);
            var nudge = new RealToDeltaSwitch(gain.Id, Unique("Nudge"), new[] { "Inc" }, 1.0);
            var button = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(button, nudge.SwitchFunction.Id);

            Press(button);

            Assert.Empty(gain.Inputs);
        }

        [Fact]
        public void ARealToDeltaSwitchKeepsItsLedLitWhileHeld()
        {
            var assigner = TheAssigner();
            var gain = new RecordingReal(Unique("Gain"), 5);
            var nudge = new RealToDeltaSwitch(gain.Id, Unique("Nudge"), new[] { "Inc" }, 1.0);
            var button = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(button, nudge.SwitchFunction.Id);
            var leds = Leds(button);

            Press(button);

            Assert.Equal(new[] { 6.0 }, gain.Inputs.ToArray());
            Assert.Equal(new[] { LedStatus.On }, leds.ToArray());
        }
    }
}
