using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.Effects.ViewModels;
using PRIRORA.Effects.ViewModels.Tools;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.Effects.ViewModels
{
    /// <summary>
    /// The effects' view models (064) on functions of the local assigner: the stereo ident generator's
    /// switches in a rack slot's scope, and the share of the DSP slots in use.
    /// </summary>
    public class EffectsViewModelsTests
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

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public EffectsViewModelsTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".064." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static EchoFunction Assign(AssignerControlViewModel viewModel)
        {
            var function = new EchoFunction(Unique("Echo"));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        [Fact]
        public void TheStereoIdentGeneratorLoadsItsSwitchesUnderTheToolsNamesAndSendsTheChoice()
        {
            var generator = new StereoIdentGeneratorViewModel();
            var prefix = Unique("Rack");
            generator.LoadInScope(new AssignerScope { NamePrefix = prefix, Regularity = AssignerRegularity.PerRackSlot, Regular = 4 });
            var ebu = Assign(generator.Ebu);

            ebu.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            generator.Ebu.ActualPressCommand.Execute(null);

            Assert.Equal(prefix + "IdentType.EBU", generator.Ebu.ControlId.Name);
            Assert.Equal(prefix + "GainOption.PMS", generator.PermittedMaxSignal.ControlId.Name);
            Assert.Equal(AssignerRegularity.PerRackSlot, generator.Generate.ControlId.Regularity);
            Assert.Equal(4, generator.Generate.ControlId.Regular);
            Assert.True(generator.Ebu.BoolLedState);
            Assert.False(generator.Glits.BoolLedState);
            Assert.Single(ebu.Inputs.OfType<SwitchValueEventArgs>(), e => e.SwitchValue == SwitchEventType.Press);
        }

        [Fact]
        public void TheSlotsUsageIsTheShareOfTheDspSlotsInUse()
        {
            var usage = new OverallSlotsUsageViewModel();
            usage.LoadInScope(new AssignerScope { NamePrefix = Unique("Racks"), Regularity = AssignerRegularity.PerConsole });
            var controls = usage.Children.OfType<IntAssignerControlViewModel>().ToArray();
            var maxDsp = Assign(controls[1]);
            var inUse = Assign(controls[2]);

            inUse.SendToDisplays(new IntValueEventArgs(3));
            var withoutMaximum = usage.SlotsUsage;
            maxDsp.SendToDisplays(new IntValueEventArgs(12));

            Assert.Equal(0.0, withoutMaximum);
            Assert.Equal(3, usage.NumSlotsInUse);
            Assert.Equal(12, usage.MaxNumSlotsWithDsp);
            Assert.Equal(25.0, usage.SlotsUsage);
        }
    }
}
