using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AssignerLib.Modifiers;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AssignerLib
{
    /// <summary>
    /// The functions, adaptors and viewers of 206's copy of the assigner library, which AssignerLib (005) builds.
    /// </summary>
    public class AssignerLibFunctionsTests
    {
        private sealed class FunctionsTestAssigner : LocalAssigner
        {
            public FunctionsTestAssigner() : base(100, 100) { }
        }

        public enum Shade { Red, Green, Blue }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new FunctionsTestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".206." + System.Threading.Interlocked.Increment(ref s_next);

        private static EventAssignerControl ControlFor(FunctionId functionId)
        {
            var control = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, functionId);
            return control;
        }

        private static void Press(EventAssignerControl control) => control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

        [Fact]
        public void AssigningWithLocationsReachesALocalFunction()
        {
            var function = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var control = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);

            var byId = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);

            s_assigner.Value.AssignById(control, function.Id, AssignerFunctionLocation.Here);
            s_assigner.Value.AssignById(byId.Id, AssignerControlLocation.Here, function.Id, AssignerFunctionLocation.Here);

            Assert.True(control.FunctionAssigned);
            Assert.True(byId.FunctionAssigned);
        }

        [Fact]
        public void AFunctionViewerFollowsTheValueOfItsFunction()
        {
            Assert.NotNull(s_assigner.Value);
            var function = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var viewer = new FunctionViewerControl(new NetworkFunctionId(function.Id, location: AssignerFunctionLocation.Here));
            int changes = 0;
            viewer.ValueChanged += (s, e) => changes++;

            Press(ControlFor(function.Id));

            Assert.Equal(LedStatus.On, ((LedValueEventArgs)viewer.Value).LedStatus);
            Assert.True(changes > 0);
        }

        [Fact]
        public void AFunctionViewerShowsItsDefaultWhileTheOutputIsInvalid()
        {
            var fallback = new TextValueEventArgs("none");
            var viewer = new FunctionViewerControl(new NetworkFunctionId(Unique("Missing"), AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), fallback);

            viewer.Prepare(new PrepareEventArgs { OutputValid = OutputValidity.OutputInvalid });
            viewer.Display(new TextValueEventArgs("ignored"));

            Assert.Same(fallback, viewer.Value);
        }

        [Fact]
        public void AnEventSwitchFunctionHandsItsSwitchInputToItsAction()
        {
            Assert.NotNull(s_assigner.Value);
            var received = new List<SwitchEventType>();
            var function = new EventSwitchAssignerFunction(Unique("Event"), AssignerRegularity.PerConsole, 0, 0, (f, e) => received.Add(e.SwitchValue));

            Press(ControlFor(function.Id));

            Assert.Equal(new[] { SwitchEventType.Press }, received.ToArray());
        }

        [Fact]
        public void AnEnumToSwitchStepsThroughTheValuesOnEachPress()
        {
            Assert.NotNull(s_assigner.Value);
            var chosen = new List<Shade>();
            var enumFunction = new EventEnumAssignerFunction<Shade>(Unique("Shade"), AssignerRegularity.PerConsole, 0, 0, Shade.Red, v => chosen.Add(v));
            var toSwitch = new EnumToSwitch<Shade>(enumFunction.Id, Unique("ShadeSwitch"), new[] { "Shade" }, new List<Shade> { Shade.Red, Shade.Green, Shade.Blue });
            var button = ControlFor(toSwitch.SwitchAssignerFunction.Id);

            Press(button);
            enumFunction.SendEnumValueToDisplays(chosen[chosen.Count - 1]);
            Press(button);
            enumFunction.SendEnumValueToDisplays(chosen[chosen.Count - 1]);
            Press(button);

            Assert.Equal(new[] { Shade.Green, Shade.Blue, Shade.Red }, chosen.ToArray());
        }

        [Fact]
        public void AForwardingFunctionSendsInputToTheFunctionTheSelectorPicks()
        {
            Assert.NotNull(s_assigner.Value);
            var hits = new List<string>();
            var first = new EventSwitchAssignerFunction(Unique("First"), AssignerRegularity.PerConsole, 0, 0, (f, e) => hits.Add("first"));
            var second = new EventSwitchAssignerFunction(Unique("Second"), AssignerRegularity.PerConsole, 0, 0, (f, e) => hits.Add("second"));
            var selector = new ToggleSwitchFunction(Unique("Selector"), AssignerRegularity.PerConsole, 0, 0);
            var forwarder = new FunctionForwardingAssignerFunction<LedValueEventArgs>(Unique("Forward"), AssignerRegularity.PerConsole, 0, 0,
                selector.Id, AssignerFunctionLocation.Here, led => led != null && led.LedStatus == LedStatus.On ? 1 : 0,
                AssignerFunctionLocation.Here, first.Id, second.Id);
            var button = ControlFor(forwarder.Id);

            Press(button);
            Press(ControlFor(selector.Id));
            Press(button);

            Assert.Equal(new[] { "first", "second" }, hits.ToArray());
        }

        [Fact]
        public void AForwardingFunctionDropsInputWhenTheSelectionIsOutOfRange()
        {
            Assert.NotNull(s_assigner.Value);
            var hits = 0;
            var only = new EventSwitchAssignerFunction(Unique("Only"), AssignerRegularity.PerConsole, 0, 0, (f, e) => hits++);
            var selector = new ToggleSwitchFunction(Unique("Selector"), AssignerRegularity.PerConsole, 0, 0);
            var forwarder = new FunctionForwardingAssignerFunction<LedValueEventArgs>(Unique("Forward"), AssignerRegularity.PerConsole, 0, 0,
                selector.Id, AssignerFunctionLocation.Here, led => -1, AssignerFunctionLocation.Here, only.Id);

            Press(ControlFor(forwarder.Id));

            Assert.Equal(0, hits);
        }

        [Fact]
        public void ADisableableSwitchPassesInputOnAndShowsItsOriginal()
        {
            Assert.NotNull(s_assigner.Value);
            var original = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var adaptor = new DisableableSwitch(original.Id, Unique("Guarded"));
            var button = ControlFor(adaptor.DisableableFunctionId);
            var shown = new List<ValueEventArgs>();
            button.DisplayChanged += (s, e) => shown.Add(e);

            Press(button);

            Assert.Equal(LedStatus.On, ((LedValueEventArgs)shown[shown.Count - 1]).LedStatus);
        }

        [Fact]
        public void ADisabledSwitchIsPreparedAsNotAcceptingInput()
        {
            Assert.NotNull(s_assigner.Value);
            var original = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var adaptor = new DisableableSwitch(original.Id, Unique("Guarded"));
            var button = ControlFor(adaptor.DisableableFunctionId);
            PrepareEventArgs prepared = null;
            button.PrepareChanged += (s, e) => prepared = e;

            adaptor.SetAdaptorFunctionDisable(true);

            Assert.Equal(InputValidity.InputInvalid, prepared.InputValid);
        }

        [Fact]
        public void TriggerFunctionsRunTheirActionOnAPress()
        {
            Assert.NotNull(s_assigner.Value);
            int triggered = 0, passed = 0;
            var led = new LedEventTriggerSwitchAssignerFunction(Unique("Trigger"), AssignerRegularity.PerConsole, 0, 0, "Go", () => triggered++);
            var param = new ParamEventTriggerSwitchAssignerFunction<int>(Unique("Param"), AssignerRegularity.PerConsole, 0, 0, new[] { "Go" }, v => passed = v, 42);

            Press(ControlFor(led.Id));
            Press(ControlFor(param.Id));

            Assert.Equal(1, triggered);
            Assert.Equal(42, passed);
        }

        [Fact]
        public void AConnectivityTextFunctionShowsTextAndHandsTypedTextOn()
        {
            Assert.NotNull(s_assigner.Value);
            string typed = null;
            var function = new ConnectivityTextAssignerFunction(Unique("Address"), AssignerRegularity.PerConsole, 0, 0, null, t => typed = t);
            var field = ControlFor(function.Id);
            var shown = new List<ValueEventArgs>();
            field.DisplayChanged += (s, e) => shown.Add(e);

            function.SendValue("10.0.0.9");
            field.Send(new TextValueEventArgs("10.0.0.7"));

            Assert.Equal("10.0.0.9", ((TextValueEventArgs)shown[shown.Count - 1]).TxtValue);
            Assert.Equal("10.0.0.7", typed);
        }

        [Fact]
        public void FollowersTakeTheBaseColourOfTheLeadingFunction()
        {
            Assert.NotNull(s_assigner.Value);
            var leader = new ToggleSwitchFunction(Unique("Leader"), AssignerRegularity.PerConsole, 0, 0);
            var follower = new ToggleSwitchFunction(Unique("Follower"), AssignerRegularity.PerConsole, 0, 0);
            new BaseColourFollowModifier(new AssignerFunction[] { follower }, leader.Id.Name, leader.Id.Regularity, leader.Id.Regular, leader.Id.Index, AssignerFunctionLocation.Here);
            var followerButton = ControlFor(follower.Id);
            PrepareEventArgs prepared = null;
            followerButton.PrepareChanged += (s, e) => prepared = e;

            leader.SetBaseColour(LedColourType.Cyan);

            Assert.Equal(LedColourType.Cyan, prepared.BaseColour);
        }
    }
}
