using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.DisplayUtils;
using PRIRORA.ViewModel.ChannelCopy;
using PRIRORA.ViewModel.Delay;
using PRIRORA.ViewModel.Effects;
using PRIRORA.ViewModel.Effects.Delay;
using PRIRORA.ViewModel.LayerManager;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;
using DanteDomainsViewModel = PRIRORA.ViewModel.DanteDomainsViewModel;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's view models that run without WPF: the channel and bus feed copy requests, sent
    /// through the local assigner, the delay mode switch, the delays' BPM display, the Dante domain
    /// request, an effects rack slot's content and a layer manager bank's selection.
    /// </summary>
    public class ViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Keeps what its controls send.</summary>
        private sealed class CopyFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public CopyFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private static readonly System.Lazy<TheAssigner> s_assigner = new System.Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public ViewModelTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".253." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static CopyFunction Build(AssignerControlViewModel viewModel, string controlName)
        {
            viewModel.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Copy") }, controlName);
            var function = new CopyFunction(Unique("CopyFunction"));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        [Fact]
        public void AChannelCopySendsTheChosenSectionsToItsFunctionAndNothingBeforeItIsBuilt()
        {
            var copy = new ChannelCopyParamsViewModel();
            copy.PerformChannelCopy(new List<AutoSection> { AutoSection.Input });
            var function = Build(copy, "ChannelCopyParams");

            copy.PerformChannelCopy(new List<AutoSection> { AutoSection.Input, AutoSection.Labels });

            var sent = (ChannelCopyParamsValueEventArgs)function.Inputs.Single();
            Assert.Equal(new[] { AutoSection.Input, AutoSection.Labels }, sent.AutoSections.ToArray());
        }

        [Fact]
        public void ABusFeedCopySendsTheChosenRegularitiesToItsFunction()
        {
            var copy = new BusFeedCopyBatchParamsViewModel();
            var function = Build(copy, "BusFeedCopyParams");

            copy.PerformBusFeedCopy(new List<AssignerRegularity> { AssignerRegularity.PerAux, AssignerRegularity.PerMatrix });

            var sent = (BusFeedCopyBatchParamsValueEventArgs)function.Inputs.Single();
            Assert.Equal(new[] { AssignerRegularity.PerAux, AssignerRegularity.PerMatrix }, sent.AssignerRegularities.ToArray());
        }

        [Fact]
        public void TheDelayModeSwitchStepsThroughItsModesWrapsAndShowsASelectionOnlyWhileValid()
        {
            var modes = new DelayModeValueSwitchViewModel("Delay", null, DelayMode.DelayInMilliseconds, DelayMode.DelayInDistance, DelayMode.DelayInFrames);

            var fromUnknown = modes.GetNextDelayMode();
            modes.UpdateFromControlValue(DelayMode.DelayInDistance);
            var fromDistance = modes.GetNextDelayMode();
            var selectedWhileInvalid = modes.ValidEnumSelected;
            modes.CommandValid = true;
            modes.UpdateFromControlValue(DelayMode.DelayInFrames);
            var fromFrames = modes.GetNextDelayMode();

            Assert.Equal(DelayMode.DelayInMilliseconds, fromUnknown);
            Assert.Equal(DelayMode.DelayInFrames, fromDistance);
            Assert.False(selectedWhileInvalid);
            Assert.True(modes.ValidEnumSelected);
            Assert.Equal(DelayMode.DelayInMilliseconds, fromFrames);
            Assert.Equal(new[] { false, false, true }, modes.Buttons.Select(b => b.State).ToArray());
        }

        [Fact]
        public void TheDelaysBpmDisplayShowsTheTempoWithoutItsUnits()
        {
            var bpm = new BPMViewModel();
            bpm.ConnectToServer(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Delay") }, "BPM");
            var tempo = new ReadonlyRealAssignerFunction(Unique("Tempo"), AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsBpm, 120, 20, 300);

            s_assigner.Value.AssignById(bpm.BPM.ControlId, tempo.Id);

            Assert.Equal("120.00", bpm.BPM.InputText);
        }

        [Fact]
        public void RequestingADanteDomainSendsItsNameThroughTheSelectedDomainControl()
        {
            var domains = new DanteDomainsViewModel();
            domains.RequestSetSelectedDomain("Before");
            domains.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Dante") });
            var function = new CopyFunction(Unique("SelectedDomain"));
            s_assigner.Value.AssignById(domains.SelectedDomain.ControlId, function.Id);

            domains.RequestSetSelectedDomain("Studio B");

            Assert.Equal("Studio B", ((TextValueEventArgs)function.Inputs.Single()).TxtValue);
        }

        [Fact]
        public void ChoosingNoEffectClearsTheSlotsBlocksChannelModeAndFormat()
        {
            var slot = new RackEffect { RackType = EffectsRackType.Reverb, NumBlocks = 2, ChannelMode = ChannelModes.FourNought, FormatId = new FormatId("4.0", 4) };
            var legsPerBlock = slot.GetNumLegsPerBlock();

            slot.RackType = EffectsRackType.NoType;

            Assert.Equal(2, legsPerBlock);
            Assert.Equal(0, slot.NumBlocks);
            Assert.Equal(ChannelModes.None, slot.ChannelMode);
            Assert.Null(slot.FormatId);
            Assert.Equal(0, slot.GetNumLegsPerBlock());
        }

        [Fact]
        public void ABankEntryBuildsUnderItsCategoryAndTellsWhenItsSelectionGoesOff()
        {
            var bank = new LayerBankBaseViewModel(2, LayerManagerUtils.CollectionType.Bank);
            bank.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Layers") });
            var function = new ToggleSwitchFunction(Unique("BankSelected"), AssignerRegularity.PerConsole, 2, 0);
            s_assigner.Value.AssignById(bank.Selected.ControlId, function.Id);
            var released = 0;
            bank.LayerBankNoLongerSelected += (sender, e) => released++;

            bank.Selected.ActualPressCommand.Execute(null);
            var releasedWhenSelected = released;
            bank.Selected.ActualPressCommand.Execute(null);

            Assert.EndsWith("Bank.Selected", bank.Selected.ControlId.Name);
            Assert.Equal(2, bank.Selected.ControlId.Regular);
            Assert.Equal(0, releasedWhenSelected);
            Assert.Equal(1, released);
        }
    }
}
