using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UIFramework.Assigner
{
    /// <summary>
    /// The label, int, enum, string list, meter and LED view models, each on a function of the
    /// local assigner.
    /// </summary>
    public class ControlViewModelsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Takes what its controls send and displays what the test gives it.</summary>
        private sealed class EchoFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public EchoFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        /// <summary>Prepares its controls as a meter of the sources given.</summary>
        private sealed class MeterFunction : AssignerFunction
        {
            private static List<MeterPrepareEventArgs.SourceInfo> s_sources;

            private MeterFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsMeter)
            {
            }

            public static MeterFunction Make(string name, List<MeterPrepareEventArgs.SourceInfo> sources)
            {
                lock (typeof(MeterFunction))
                {
                    s_sources = sources;
                    return new MeterFunction(name);
                }
            }

            protected override void CollatePrepareData()
            {
                if (!(PrepareData is MeterPrepareEventArgs))
                    PrepareData = new MeterPrepareEventArgs { SourceInfoList = s_sources };
                base.CollatePrepareData();
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public ControlViewModelsTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".246c." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static AssignerScope Scope(string prefix) => new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix };

        private static EchoFunction Build(AssignerControlViewModel viewModel, string controlName)
        {
            viewModel.BuildAssignerControl(Scope(Unique("Panel")), controlName);
            var function = new EchoFunction(Unique("Echo"));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        [Fact]
        public void ALabelShowsItsFunctionsTextInTheLengthAllowedAndNothingWhileTheOutputIsInvalid()
        {
            var label = new LabelDisplayViewModel();
            var function = Build(label, "Name");
            var changes = 0;
            label.ValueChanged += (sender, e) => changes++;

            function.SendToDisplays(new StringListValueEventArgs(new List<string> { "Gain", "Input Gain" }));
            var unlimited = label.Value;
            label.MaxLabelLength = 5;
            var limited = label.Value;
            function.SetOutputValidity(OutputValidity.OutputInvalid);

            Assert.Equal("Input Gain", unlimited);
            Assert.Equal("Gain", limited);
            Assert.Equal(string.Empty, label.Value);
            Assert.Equal(3, changes);
        }

        [Fact]
        public void AnIntControlFollowsTheDisplayedIntAndSendsTheRequestedOne()
        {
            var number = new IntAssignerControlViewModel(-1);
            var function = Build(number, "Count");
            var changes = new List<int>();
            number.IntValueChanged += (sender, e) => changes.Add(e.IntValue);

            function.SendToDisplays(new IntValueEventArgs(4));
            number.EventAssignerControl.Display(new IntValueEventArgs(4));
            number.RequestSetValue(7);

            Assert.Equal(4, number.IntValue);
            Assert.Equal(new[] { 4 }, changes.ToArray());
            Assert.Equal(7, ((IntValueEventArgs)function.Inputs.Single()).IntValue);
        }

        [Fact]
        public void ASampleRateControlShowsTheRateAndSendsTheChosenOne()
        {
            var rate = new SampleRateAssignerControlViewModel();
            var function = Build(rate, "SampleRate");
            var changes = 0;
            rate.ValueChanged += (sender, e) => changes++;

            function.SendToDisplays(EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs(SampleRate.Rate96000));
            rate.RequestSetInServer(SampleRate.Rate48000);

            Assert.Equal(SampleRate.Rate96000, rate.Value);
            Assert.Equal(1, changes);
            Assert.Equal(SampleRate.Rate48000, ((EnumValueEventArgs<SampleRate>)function.Inputs.Single()).EnumValue);
        }

        [Fact]
        public void AnEnumValueControlSendsAnIntAsAValueOfThePreparedEnum()
        {
            var chosen = new List<DelayMode>();
            var function = new EventEnumAssignerFunction<DelayMode>(Unique("Mode"), AssignerRegularity.PerConsole, 0, 0, DelayMode.DelayInSeconds, chosen.Add);
            var mode = new EnumValueAssignerControlViewModel();
            mode.BuildAssignerControl(Scope(Unique("Delay")), "Mode");
            mode.RequestSetValue((int)DelayMode.DelayInFrames);
            s_assigner.Value.AssignById(mode.ControlId, function.Id);

            function.SendEnumValueToDisplays(DelayMode.DelayInDistance);
            mode.RequestSetValue((int)DelayMode.DelayInSamples);

            Assert.Equal((int)DelayMode.DelayInDistance, mode.CurrentValue);
            Assert.Equal(new[] { DelayMode.DelayInSamples }, chosen.ToArray());
        }

        [Fact]
        public void AStringListLedIsLitInItsColourWhileTheListHoldsAString()
        {
            var led = new StringListAsLedAssignerControlViewModel(LedColourType.Orange);
            var function = Build(led, "RouteIn");

            function.SendToDisplays(new StringListValueEventArgs(new List<string> { "Aux 1" }));
            var lit = led.BoolLedState;
            function.SendToDisplays(new StringListValueEventArgs(new List<string>()));

            Assert.True(lit);
            Assert.False(led.BoolLedState);
            Assert.Equal(LedColourType.Orange, led.MainColour);
        }

        [Fact]
        public void ListsShowWhatTheFunctionDisplays()
        {
            var addresses = new StringListAssignerControlViewModel();
            var indices = new IntListViewModel();
            var routes = new RouteNamesAssignerControlViewModel();
            var addressFunction = Build(addresses, "IpAddresses");
            var indexFunction = Build(indices, "Indices");
            var routeFunction = Build(routes, "Routes");
            var indicesBefore = indices.IntListDisplayList;

            addressFunction.SendToDisplays(new StringListValueEventArgs(new List<string> { "10.0.0.2", "10.1.0.2" }));
            indexFunction.SendToDisplays(new IntListValueEventArgs(new List<int> { 2, 5 }));
            routeFunction.SendToDisplays(new StringListValueEventArgs(new List<string> { "Stagebox 1" }));

            Assert.Equal(new[] { "10.0.0.2", "10.1.0.2" }, addresses.StringList.ToArray());
            Assert.Null(indicesBefore);
            Assert.Equal(new[] { 2, 5 }, indices.IntListDisplayList.ToArray());
            Assert.True(routes.Any);
        }

        [Fact]
        public void AMeterGroupsItsFunctionsSourcesIntoTheBarsItMayShow()
        {
            MeterPrepareEventArgs.SourceInfo Source(int meter, string label, double x) =>
                new MeterPrepareEventArgs.SourceInfo(new MeterEntry(1, meter), new MeterSourceFormattingInfo(label, FormatComponentType.Xyz, x, 0, 0));
            var function = MeterFunction.Make(Unique("Meter"), new List<MeterPrepareEventArgs.SourceInfo> { Source(0, "L", -1), Source(1, "R", 1), Source(2, "C", 0) });
            var meter = new MeterViewModel { MaxDisplayBars = 8 };
            meter.BuildAssignerControl(Scope(Unique("Strip")), "Meter");
            s_assigner.Value.AssignById(meter.ControlId, function.Id);

            var eachSource = meter.SingleMeterBars.Select(b => b.Label).ToArray();
            meter.MaxDisplayBars = 2;

            Assert.Equal(new[] { "L", "R", "C" }, eachSource);
            Assert.Equal(new[] { "L", "R" }, meter.SingleMeterBars.Select(b => b.Label).ToArray());
        }

        [Fact]
        public void ALabelledLedBuildsItsLabelAndLedInOneScope()
        {
            var led = new LedAssignerControlViewModel();
            var button = new LabelLedViewModel(led);
            var prefix = Unique("Slot");

            button.LoadInScope(Scope(prefix).Extend("InButton."), "ButtonName", "OnOffLedLabel");

            Assert.Equal(prefix + "InButton.ButtonName", button.Label.ControlId.Name);
            Assert.Equal(prefix + "InButton.OnOffLedLabel", led.ControlId.Name);
        }
    }
}
