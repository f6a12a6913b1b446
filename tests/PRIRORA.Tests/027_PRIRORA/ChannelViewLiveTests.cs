using System;
using System.Collections.Generic;
using System.Linq;
using ChannelView.ViewModels.Live.ChannelStrips;
using ChannelView.ViewModels.Live.Common;
using PRIRORA.AssignerLib;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.Buses;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ChannelView.ViewModels.Live
{
    /// <summary>
    /// The channel view's live view models (027) on functions of the local assigner: a strip's VCA
    /// list of one kind, the VCA page, the mute groups, the master panel, the DAW/user key selector and the
    /// channel bar tally.
    /// </summary>
    public class ChannelViewLiveTests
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

        public ChannelViewLiveTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".027." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static EchoFunction Assign(AssignerControlViewModel viewModel)
        {
            var function = new EchoFunction(Unique("Echo"));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        private static int Presses(EchoFunction function) =>
            function.Inputs.OfType<SwitchValueEventArgs>().Count(e => e.SwitchValue == SwitchEventType.Press);

        [Fact]
        public void AVcaListOfOneKindShowsThePathsTheVcaControls()
        {
            // As the strip's VCA list (VcaListViewModel, which needs WPF's touch types) makes its channel list.
            var channels = new AssignedPathRegularsWithTitleViewModel("Channel", true);
            var prefix = Unique("Strip") + "VcaChannelAssignedItems.";
            channels.LoadInScope(new AssignerScope { NamePrefix = prefix, Regularity = AssignerRegularity.PerVca, Regular = 3 });
            var items = Assign(channels.AssignedPathRegularViewModel.Items);

            items.SendToDisplays(new RegularityIntListValueEventArgs(AssignerRegularity.PerChan, new List<int> { 12, 4 }));
            var any = channels.AnyRegulars;
            var shown = channels.AssignedPathRegularViewModel.MappedItems.ToList();
            var regularity = channels.AssignedPathRegularViewModel.Items.IntListRegularity;
            items.SendToDisplays(new RegularityIntListValueEventArgs(AssignerRegularity.PerChan, new List<int>()));

            Assert.Equal(prefix + "AssignedItems", channels.AssignedPathRegularViewModel.Items.ControlId.Name);
            Assert.Equal(prefix + "AssignedDryItems", channels.AssignedPathRegularViewModel.DryItems.ControlId.Name);
            Assert.Equal(3, channels.AssignedPathRegularViewModel.Items.ControlId.Regular);
            Assert.True(any);
            Assert.Equal(new List<int> { 12, 4 }, shown);
            Assert.Equal(AssignerRegularity.PerChan, regularity);
            Assert.False(channels.AnyRegulars);
        }

        [Fact]
        public void TheVcaPageShowsEachVcaAtItsNumberAndSendsItsPaging()
        {
            var page = new PagedVcasViewModel(PagedVcasViewModel.VcasPerPage);
            var prefix = Unique("VcaMg");
            page.LoadInScope(new AssignerScope { NamePrefix = prefix, Regularity = AssignerRegularity.PerConsole });
            var fifth = page.Vcas[4];
            var name = Assign(fifth.Name);
            var inOut = Assign(fifth.InOut);
            var paging = Assign(page.VcaPaging);

            name.SendToDisplays(new TextValueEventArgs("Drums"));
            inOut.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            page.VcaPaging.OutputValue = 2;

            Assert.Equal(36, page.Vcas.Count);
            Assert.Equal(prefix + "VCADetails.Name", fifth.Name.ControlId.Name);
            Assert.Equal(5, fifth.Name.ControlId.Index);
            Assert.Equal(prefix + "VcaBayPaging", page.VcaPaging.ControlId.Name);
            Assert.Equal("Drums", fifth.Name.Value);
            Assert.True(fifth.InOut.BoolLedState);
            Assert.Equal(2, paging.Inputs.OfType<IntValueEventArgs>().Single().IntValue);
        }

        [Fact]
        public void TheMuteGroupsLoadTenNumberedGroupsAndTheSafeGroup()
        {
            var groups = new MuteGroupsViewModel();
            var prefix = Unique("Strip");
            groups.LoadInScope(new AssignerScope { NamePrefix = prefix, Regularity = AssignerRegularity.PerConsole });
            var select = Assign(groups.Safe.Select);

            select.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            groups.Safe.Select.SendPress();

            Assert.Equal(Enumerable.Range(1, 10), groups.MuteGroups.Select(group => group.Select.ControlId.Index));
            Assert.Equal(prefix + "MGDetails.ButtonLabel", groups.MuteGroups[9].Label.ControlId.Name);
            Assert.Equal(prefix + "Safe.MGDetails.SelectButton", groups.Safe.Select.ControlId.Name);
            Assert.True(groups.Safe.Select.BoolLedState);
            Assert.Equal(1, Presses(select));
        }

        [Fact]
        public void TheMasterPanelLoadsEightMasterButtonsUnderItsPrefix()
        {
            var panel = new MasterNumPanelViewModel("MasterPanel.");
            var prefix = Unique("Strip");
            panel.LoadInScope(new AssignerScope { NamePrefix = prefix, Regularity = AssignerRegularity.PerConsole });
            var third = panel.MastersViewModelList[2];
            var inOut = Assign(third.InOut);
            var label = Assign(third.Label);

            label.SendToDisplays(new TextValueEventArgs("Main"));
            inOut.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            third.InOut.SendPress();

            Assert.Equal(8, panel.MastersViewModelList.Count);
            Assert.Equal(prefix + "MasterPanel.PanelName", panel.PanelName.ControlId.Name);
            Assert.Equal(prefix + "MasterPanel.InOutButton", third.InOut.ControlId.Name);
            Assert.Equal(prefix + "MasterPanel.FormatName", third.Label.ControlId.Name);
            Assert.Equal(3, third.InOut.ControlId.Index);
            Assert.Equal("Main", third.Label.Value);
            Assert.True(third.InOut.BoolLedState);
            Assert.Equal(1, Presses(inOut));
        }

        [Fact]
        public void TheDawAndUserKeySelectorNamesWhatItShows()
        {
            var selector = new DawUserKeyControlsWrapperViewModel();
            var first = selector.SelectedDawViewModel;
            var firstText = selector.ActiveSelectedControlText;
            selector.IsUserKeysSelected = true;
            var userKeysText = selector.ActiveSelectedControlText;
            selector.SelectedDawViewModel = selector.DawPopoutViewModels[2];
            var stillUserKeys = selector.ActiveSelectedControlText;
            selector.IsUserKeysSelected = false;

            Assert.Equal(AssignerRegularity.PerDawControlMidiPort.AllRegulars(), selector.DawPopoutViewModels.Keys);
            Assert.Same(selector.DawPopoutViewModels[AssignerRegularity.PerDawControlMidiPort.Min()], first);
            Assert.Equal("DAW " + first.DawNum, firstText);
            Assert.Equal("User Keys", userKeysText);
            Assert.Equal("User Keys", stillUserKeys);
            Assert.Equal("DAW 2", selector.ActiveSelectedControlText);
        }

        [Fact]
        public void TheChannelBarTallyShowsOnlyWhileItsLedIsOnAndItsFunctionIsValid()
        {
            var tally = new VisibilityTally(Unique("ChannelBarVisibility"), AssignerRegularity.PerConsole, 0);
            var function = new EchoFunction(Unique("Echo"));
            var changes = 0;
            tally.IsVisibleChanged += (sender, args) => changes++;
            s_assigner.Value.AssignById(tally, function.Id);

            function.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            var lit = tally.IsVisible;
            function.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            function.SetOutputValidity(OutputValidity.OutputInvalid);
            var invalid = tally.IsVisible;
            function.SetOutputValidity(OutputValidity.OutputValid);
            function.SendToDisplays(LedStatus.Off.ToLedValueEventArgs());

            Assert.True(lit);
            Assert.False(invalid);
            Assert.False(tally.IsVisible);
            Assert.Equal(4, changes);
        }
    }
}
