using System;
using System.Collections.Generic;
using System.Linq;
using ChannelView.ViewModels.Common.ChannelStrips;
using PRIRORA.AssignerLib;
using PRIRORA.ChannelView.ViewModels.Common;
using PRIRORA.ChannelView.ViewModels.Common.UserKeys;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ChannelView.ViewModels.Common
{
    /// <summary>
    /// The channel view's common view models (026) on functions of the local assigner: the bank
    /// selector's layers per tile, the user keys, the DAW pages and the LED state of a strip.
    /// </summary>
    public class ChannelViewCommonTests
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

        public ChannelViewCommonTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".026." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static EchoFunction Assign(AssignerControlViewModel viewModel)
        {
            var function = new EchoFunction(Unique("Echo"));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        private static int Presses(EchoFunction function) =>
            function.Inputs.OfType<SwitchValueEventArgs>().Count(e => e.SwitchValue == SwitchEventType.Press);

        [Fact]
        public void TheBankSelectorShowsTheCurrentTilesRememberedLayerAndPressesIt()
        {
            var selector = new BankSelectorViewModel(6, 3, 4, 4);
            selector.Load();
            var tiles = Assign(selector.BankSelectorTileList);
            var currentTile = Assign(selector.BankSelectorCurrentTile);
            var firstLayer = Assign(selector.LayerPanel[0].SelectedButton);
            var thirdLayer = Assign(selector.LayerPanel[2].SelectedButton);

            tiles.SendToDisplays(new TileNamesValueEventArgs(new List<Tuple<int, string>> { Tuple.Create(5, "Tile A"), Tuple.Create(7, "Tile B") }));
            currentTile.SendToDisplays(new IntValueEventArgs(7));
            var firstName = selector.CurrentTileName;
            var firstShown = selector.LayerPanel[0].ShowAsSelected;
            selector.LayerPanel[2].SelectCommand.Execute(null);
            currentTile.SendToDisplays(new IntValueEventArgs(5));
            currentTile.SendToDisplays(new IntValueEventArgs(7));

            Assert.Equal("BankSelectLayerPanel.SelectedButton", selector.LayerPanel[2].SelectedButton.ControlId.Name);
            Assert.Equal(AssignerRegularity.PerLayer, selector.LayerPanel[2].SelectedButton.ControlId.Regularity);
            Assert.Equal(3, selector.LayerPanel[2].SelectedButton.ControlId.Regular);
            Assert.Equal("Tile B", firstName);
            Assert.True(firstShown);
            Assert.Equal(2, selector.LayerSelectedStatesDict[7]);
            Assert.Equal(0, selector.LayerSelectedStatesDict[5]);
            Assert.True(selector.LayerPanel[2].ShowAsSelected);
            Assert.False(selector.LayerPanel[0].ShowAsSelected);
            Assert.Equal(2, Presses(firstLayer));
            Assert.Equal(2, Presses(thirdLayer));
        }

        [Fact]
        public void AnEmptyLayerSlotCannotBeSelected()
        {
            var selector = new BankSelectorViewModel(3, 3, 1, 1);
            var panel = selector.LayerPanel[1];
            panel.LoadInScope(new AssignerScope { NamePrefix = Unique("Layers"), Regularity = AssignerRegularity.PerLayer, Regular = 2 });
            var empty = Assign(panel.Empty);
            var button = Assign(panel.SelectedButton);

            empty.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            panel.Select();

            Assert.True(panel.Empty.BoolValue);
            Assert.False(panel.ShowAsSelected);
            Assert.Equal(0, Presses(button));
        }

        [Fact]
        public void TheUserKeysLoadOneSoftKeyPerSlotAndEachFollowsItsFunction()
        {
            var keys = new UserKeyButtonsViewModel();
            var prefix = Unique("Surface");
            keys.LoadInScope(new AssignerScope { NamePrefix = prefix, Regularity = AssignerRegularity.PerConsole });
            var third = keys.UserKeyButtons[2];
            var function = Assign(third);
            var label = Assign(third.Label);

            function.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            label.SendToDisplays(new StringListValueEventArgs(new List<string> { "Mute", "Mute All" }));
            third.ActualPressCommand.Execute(null);

            Assert.Equal(16, keys.UserKeyButtons.Length);
            Assert.Equal(prefix + "ChannelViewUserButton.Switch", third.ControlId.Name);
            Assert.Equal(prefix + "ChannelViewUserButton.DisplayName", third.Label.ControlId.Name);
            Assert.Equal(AssignerRegularity.PerSoftKey, third.ControlId.Regularity);
            Assert.Equal(3, third.ControlId.Index);
            Assert.True(third.BoolLedState);
            Assert.Equal("Mute All", third.Label.Value);
            Assert.Equal(1, Presses(function));
        }

        [Fact]
        public void EachDawControlPortGetsItsOwnPageOfSwitches()
        {
            var daw = new DawControlViewModel();
            var page = daw.DawPopoutViewModels[1];
            page.LoadInScope(new AssignerScope { NamePrefix = Unique("Unused") });
            var play = Assign(page.Play);

            play.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            page.Play.SendPress();

            Assert.Equal(AssignerRegularity.PerDawControlMidiPort.AllRegulars(), daw.DawPopoutViewModels.Keys);
            Assert.Same(daw.DawPopoutViewModels[AssignerRegularity.PerDawControlMidiPort.Min()], daw.SelectedDawViewModel);
            Assert.Equal("Daw.Play", page.Play.ControlId.Name);
            Assert.Equal(AssignerRegularity.PerDawControlMidiPort, page.Play.ControlId.Regularity);
            Assert.Equal(1, page.Play.ControlId.Regular);
            Assert.True(page.Play.BoolLedState);
            Assert.Equal(1, Presses(play));
        }

        [Fact]
        public void AStripLedStateIsLitOnlyWhileTheLedIsOnAndItsFunctionIsValid()
        {
            var state = new BoolLedStateViewModel();
            state.BuildAssignerControl(new AssignerScope { NamePrefix = Unique("Strip"), Regularity = AssignerRegularity.PerConsole }, "LedState");
            var function = Assign(state);

            function.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            var lit = state.BoolValue;
            function.SetOutputValidity(OutputValidity.OutputInvalid);
            var invalid = state.BoolValue;
            function.SetOutputValidity(OutputValidity.OutputValid);
            function.SendToDisplays(LedStatus.Off.ToLedValueEventArgs());

            Assert.True(lit);
            Assert.False(invalid);
            Assert.False(state.BoolValue);
        }
    }
}
