using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AssignerLib
{
    public class AssignerLibTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".005." + System.Threading.Interlocked.Increment(ref s_next);

        private static List<ValueEventArgs> Displays(EventAssignerControl control)
        {
            var displays = new List<ValueEventArgs>();
            control.DisplayChanged += (s, e) => displays.Add(e);
            return displays;
        }

        [Fact]
        public void AssigningConnectsAControlToAFunctionBothWays()
        {
            var assigner = s_assigner.Value;
            var function = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var control = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            var displays = Displays(control);

            assigner.AssignById(control, function.Id);
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.True(control.FunctionAssigned);
            Assert.Equal(new[] { LedStatus.Off, LedStatus.On }, displays.ConvertAll(d => ((LedValueEventArgs)d).LedStatus).ToArray());
        }

        [Fact]
        public void AnUnassignedControlNoLongerFollowsItsFormerFunction()
        {
            var assigner = s_assigner.Value;
            var function = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var control = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            var other = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(control, function.Id);
            assigner.AssignById(other, function.Id);

            assigner.Assign(control, assigner.NoFunction);
            var displays = Displays(control);
            other.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.Empty(displays);
        }

        [Fact]
        public void AnInvertSwitchShowsTheOppositeOfItsOriginal()
        {
            var assigner = s_assigner.Value;
            var original = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var invert = new InvertSwitch(original.Id, Unique("Inverted"));
            var control = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            var displays = Displays(control);

            assigner.AssignById(control, invert.InvertedFunctionId);

            Assert.Equal(LedStatus.On, ((LedValueEventArgs)displays[displays.Count - 1]).LedStatus);
        }

        [Fact]
        public void AControlWhoseFunctionIsNotRegisteredYetStaysUnassigned()
        {
            var assigner = s_assigner.Value;
            var control = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);

            assigner.AssignById(control, new FunctionId(Unique("Later"), AssignerRegularity.PerConsole, 0, 0));

            Assert.False(control.FunctionAssigned);
        }

        [Fact]
        public void TheAssignerRefusesDuplicateControlsAndFunctions()
        {
            Assert.NotNull(s_assigner.Value);
            var controlName = Unique("Button");
            var functionName = Unique("Toggle");
            new EventAssignerControl(controlName, AssignerRegularity.PerConsole, 0, 0);
            new ToggleSwitchFunction(functionName, AssignerRegularity.PerConsole, 0, 0);

            Assert.Throws<InvalidOperationException>(() => new EventAssignerControl(controlName, AssignerRegularity.PerConsole, 0, 0));
            Assert.Throws<InvalidOperationException>(() => new ToggleSwitchFunction(functionName, AssignerRegularity.PerConsole, 0, 0));
        }

        [Fact]
        public void ADeprecatedFunctionNameCannotBeRegistered()
        {
            var assigner = s_assigner.Value;
            var name = Unique("Old");
            assigner.DeprecateFunctionName(name);

            Assert.Throws<InvalidOperationException>(() => new ToggleSwitchFunction(name, AssignerRegularity.PerConsole, 0, 0));
        }

        [Fact]
        public void AResetSwitchIsValidWhileItsTargetTakesInput()
        {
            var assigner = s_assigner.Value;
            var target = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var reset = new FuncToResetSwitch(target.Id, Unique("Reset"));
            var control = new EventAssignerControl(Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            var prepares = new List<PrepareEventArgs>();
            control.PrepareChanged += (s, e) => prepares.Add(e);

            assigner.AssignById(control, reset.SwitchFunction.Id);

            Assert.Equal(OutputValidity.OutputValid, prepares[prepares.Count - 1].OutputValid);
        }

        [Fact]
        public void ALegendControlShownBeforeAnyPrepareSendsAnEmptyLegend()
        {
            var control = new LegendOrLabelEventAssignerControl(Unique("Label"), AssignerRegularity.PerConsole, 0, 0);
            var legends = new List<string>();
            control.LegendOrLabelChanged += (s, e) => legends.Add(e.TxtValue);

            control.Display(new TextValueEventArgs("Gain"));

            Assert.Equal(new[] { string.Empty }, legends.ToArray());
        }

        [Fact]
        public void AScrollFaderScrollsOnFromItsInitialValue()
        {
            var assigner = s_assigner.Value;
            var fader = new ScrollInputRealOutputAssignerFunction(Unique("Fader"), AssignerRegularity.PerConsole, 0, 0,
                DisplayAs.DisplayAsGain, 5, 0, 10);
            var control = new EventAssignerControl(Unique("Wheel"), AssignerRegularity.PerConsole, 0, 0);
            var displays = Displays(control);
            assigner.AssignById(control, fader.Id);

            control.Send(new ScrollValueEventArgs(1, 0));

            Assert.Equal(6, ((RealValueEventArgs)displays[displays.Count - 1]).RealValue);
        }
    }
}
