using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    public class GraphicsAssignerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public GraphicsAssignerTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static int Next() => Interlocked.Increment(ref s_next);

        private static string Unique(string name) => name + ".117." + Next();

        /// <summary>A control assigned to the function, remembering what the function shows.</summary>
        private static EventAssignerControl AssignedControl(FunctionId functionId, List<ValueEventArgs> shown = null)
        {
            var control = new EventAssignerControl(Unique("Control"), AssignerRegularity.PerConsole, 0, 0);
            if (shown != null)
            {
                control.DisplayChanged += (s, e) => shown.Add(e);
            }
            s_assigner.Value.AssignById(control, functionId);
            return control;
        }

        private static RegularAndRegularity Path(AssignerRegularity regularity, int regular) => new RegularAndRegularity(regularity, regular);

        [Fact]
        public void AHeterogeneousLayerPadsToWholeBanksAndFindsItsPaths()
        {
            var layer = new HeterogeneousLayer();
            int changes = 0;
            layer.OnLayerChanged += (a, b) => changes++;

            layer.Add(new List<RegularAndRegularity> { Path(AssignerRegularity.PerChan, 3), Path(AssignerRegularity.PerAux, 1), Path(AssignerRegularity.PerChan, 7) });
            layer.FillToNextBank();

            Assert.Equal(12, layer.GetNumberOfRegulars());
            Assert.True(layer.GetRegular(1, out int regular, out AssignerRegularity regularity));
            Assert.Equal(Path(AssignerRegularity.PerAux, 1), Path(regularity, regular));
            Assert.Equal(2, layer.IndexOfRegular(0, 7, AssignerRegularity.PerChan));
            Assert.Equal(-1, layer.IndexOfRegular(3, 7, AssignerRegularity.PerChan));
            // Padding counts as the layer's last element.
            Assert.True(layer.GetLastRegular(out regular, out regularity));
            Assert.Equal(RegularAndRegularity.Empty, Path(regularity, regular));
            Assert.False(layer.GetRegular(12, out regular, out regularity));

            layer.SetRegulars(new List<RegularAndRegularity> { Path(AssignerRegularity.PerStem, 2) });
            Assert.True(changes > 0);
            Assert.Equal(1, layer.GetNumberOfRegulars());
        }

        [Fact]
        public void ASwappingMoveIntoAnOverlappingRangeKeepsEveryPathOnce()
        {
            var layer = new HeterogeneousLayer(new List<RegularAndRegularity> { Path(AssignerRegularity.PerChan, 1), Path(AssignerRegularity.PerChan, 2), Path(AssignerRegularity.PerChan, 3), Path(AssignerRegularity.PerChan, 4) });

            // Paths 1 and 2 (positions 1 and 2) move one slot on; path 3 goes to the vacated slot.
            layer.MoveRegulars(1, new List<RegularAndRegularity> { Path(AssignerRegularity.PerChan, 1), Path(AssignerRegularity.PerChan, 2) }, new List<int> { 1, 2 }, 1);

            var regulars = new List<int>();
            for (int i = 0; i < layer.GetNumberOfRegulars(); i++)
            {
                Assert.True(layer.GetRegular(i, out int regular, out AssignerRegularity regularity));
                regulars.Add(regular);
            }
            Assert.Equal(new[] { 3, 1, 2, 4 }, regulars.ToArray());
        }

        [Fact]
        public void AHomogeneousLayerIsClampedToItsRegularitysRange()
        {
            AssignerRegularity midiPorts = AssignerRegularity.PerDawControlMidiPort;
            var layer = new HomogeneousLayer(midiPorts, -4, 1000);

            Assert.Equal(AssignerRegularityHelper.NumRegulars(midiPorts), layer.GetNumberOfRegulars());
            Assert.True(layer.GetRegular(0, out int regular, out AssignerRegularity regularity));
            Assert.Equal(Path(midiPorts, AssignerRegularityHelper.Min(midiPorts)), Path(regularity, regular));
            Assert.True(layer.GetLastRegular(out regular, out regularity));
            Assert.Equal(AssignerRegularityHelper.Max(midiPorts), regular);
            Assert.Equal(1, layer.IndexOfRegular(0, AssignerRegularityHelper.Min(midiPorts) + 1, midiPorts));
            Assert.Equal(-1, layer.IndexOfRegular(0, 1, AssignerRegularity.PerChan));
        }

        [Fact]
        public void ASelectionFunctionTogglesOnPressAndOnlyDeselectsOnReleaseWhenAllowed()
        {
            var toggling = new SelectionFunction(Unique("Toggle"), 0, AssignerRegularity.PerConsole, 0, toggleSelect: true);
            var selections = new List<bool>();
            toggling.OnSelect += (f, selected) => selections.Add(selected);
            var control = AssignedControl(toggling.Id);

            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.Equal(new[] { true, false }, selections.ToArray());
            Assert.False(toggling.Selected);

            var latching = new SelectionFunction(Unique("Latch"), 0, AssignerRegularity.PerConsole, 0);
            var latchingControl = AssignedControl(latching.Id);
            latchingControl.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            latchingControl.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Assert.True(latching.Selected);
            latchingControl.Send(new SwitchValueEventArgs(SwitchEventType.Off, 0));
            Assert.True(latching.Selected);
        }

        [Fact]
        public void AToggleSelectionFunctionStaysSelectedWhenItsSwitchIsReleased()
        {
            var toggling = new SelectionFunction(Unique("Toggle"), 0, AssignerRegularity.PerConsole, 0, toggleSelect: true);
            var control = AssignedControl(toggling.Id);

            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            control.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Assert.True(toggling.Selected);

            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            control.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Assert.False(toggling.Selected);
        }

        [Fact]
        public void ASoftKeyReplacementReachesItsGroupsLabelAndTrackerAndARenameWinsOverTheDefaultLabel()
        {
            var manager = new PRIRORA.GraphicsAssignerLib.SoftKeys.SoftKeyFunctionGroupManager();
            var group = new PRIRORA.AssignerGroups.SoftKeyFunctionGroup(Unique("MuteKeys"), AssignerRegularity.PerConsole, 0, 0);
            group.AddSoftKeyLabelFunction(3);
            manager.AddSoftKeyFunctionGroups(SoftKeyGroupId.MuteUser, group);
            var labels = new List<ValueEventArgs>();
            AssignedControl(new FunctionId(group.Id.Name + "SoftKeyLabel3", AssignerRegularity.PerConsole, 0, 0), labels);
            var tracked = new List<ValueEventArgs>();
            AssignedControl(new FunctionId("MuteUser" + PRIRORA.GraphicsAssignerLib.SoftKeys.SoftKeyFunctionGroupManager.SoftKeyReplacementTrackerNameSuffix,
                AssignerRegularity.PerSoftKey, 0, 3), tracked);
            var solo = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Solo Clear", "SoloClear", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.Here, false);

            manager.ReplaceFunction(SoftKeyGroupId.MuteUser, 3, solo);

            Assert.Equal(solo, manager.GetFunctionInfo(SoftKeyGroupId.MuteUser, 3));
            Assert.Equal(solo, ((SoftKeyReplaceFunctionValueEventArgs)tracked[tracked.Count - 1]).Item);
            string defaultLabel = manager.GetFunctionLabel(SoftKeyGroupId.MuteUser, 3, solo);
            Assert.False(string.IsNullOrEmpty(defaultLabel));
            Assert.Equal(defaultLabel, labels[labels.Count - 1].ToDisplayString());

            manager.RenameFunctionSlot(SoftKeyGroupId.MuteUser, 3, "Quiet");
            Assert.Equal("Quiet", labels[labels.Count - 1].ToDisplayString());
            Assert.Equal("Quiet", manager.GetRenamedFunctionSlot(SoftKeyGroupId.MuteUser, 3));

            // Taking the function away clears the slot's custom name too.
            manager.ReplaceFunction(SoftKeyGroupId.MuteUser, 3, null);
            Assert.Null(manager.GetFunctionInfo(SoftKeyGroupId.MuteUser, 3));
            Assert.Equal("", labels[labels.Count - 1].ToDisplayString());
            manager.ReplaceFunction(SoftKeyGroupId.MuteUser, 3, solo);
            Assert.Equal(defaultLabel, labels[labels.Count - 1].ToDisplayString());
        }

        [Fact]
        public void ASelectionBlockKeepsOnePathSelectedAndFollowsTheSelectionFunction()
        {
            int index = 2000 + Next();
            string name = Unique("Block");
            var published = new SelectedRegularityRegularFunction(name + ".SelectedRegular", AssignerRegularity.PerConsole, 0, index);
            var shown = new List<ValueEventArgs>();
            AssignedControl(published.Id, shown);
            var block = SelectionBlock.GetBlock(name, AssignerFunctionLocation.Here, index);

            SelectionFunction first = block.GetSelectedFunction(AssignerRegularity.PerChan, 4, index, false);
            SelectionFunction second = block.GetSelectedFunction(AssignerRegularity.PerAux, 2, index, false);
            AssignedControl(first.Id).Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            var selectSecond = AssignedControl(second.Id);
            selectSecond.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.False(first.Selected);
            Assert.True(second.Selected);
            var last = (RegularityRegularValueEventArgs)shown[shown.Count - 1];
            Assert.Equal(Path(AssignerRegularity.PerAux, 2), Path(last.Regularity, last.Regular));

            // A selection made elsewhere through the published function moves the block's selection.
            var elsewhere = AssignedControl(published.Id);
            elsewhere.Send(new RegularityRegularValueEventArgs(AssignerRegularity.PerChan, 4));
            Assert.True(first.Selected);
            Assert.False(second.Selected);
        }

        [Fact]
        public void FavouriteViewButtonsStoreTheSelectionAndRecallIt()
        {
            int index = 1000 + Next();
            // The program registers the showfile storage items with its project client at start.
            if (PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary.TheItemDictionary == null)
            {
                var client = new PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
                client.SetAllowedLoadOrderedProjectItemNames(new List<string> { PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.Misc.ToString() });
                new PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary(client);
            }
            var selected = new SelectedSSFavouriteViewFunction("", AssignerRegularity.PerConsole, 0, index);
            var mixView = new SetSSFavouriteViewFunction(Unique("SetMix"), AssignerRegularity.PerConsole, 0, index, "MixView");
            var fxView = new SetSSFavouriteViewFunction(Unique("SetFx"), AssignerRegularity.PerConsole, 0, index, "FxView");
            var recall = new GotoSSFavouriteViewFunction(Unique("Goto"), AssignerRegularity.PerConsole, 0, index);

            var mixLeds = new List<ValueEventArgs>();
            var fxLeds = new List<ValueEventArgs>();
            var mixButton = AssignedControl(mixView.Id, mixLeds);
            AssignedControl(fxView.Id, fxLeds);

            var selection = new List<ValueEventArgs>();
            AssignedControl(new FunctionId("SelectedSSFavoriteView", AssignerRegularity.PerConsole, 0, index), selection);
            mixButton.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.Equal("MixView", ((TextValueEventArgs)selection[selection.Count - 1]).TxtValue);
            Assert.Equal(LedStatus.On, ((LedValueEventArgs)mixLeds[mixLeds.Count - 1]).LedStatus);
            Assert.Equal(LedStatus.Off, ((LedValueEventArgs)fxLeds[fxLeds.Count - 1]).LedStatus);

            // The recall button forwards its presses to the function the selection names.
            var mixViewPresses = new List<SwitchEventType>();
            var target = new SelectionFunction("MixView", 0, AssignerRegularity.PerConsole, index, toggleSelect: true);
            target.OnSelect += (f, on) => mixViewPresses.Add(SwitchEventType.Press);
            mixButton.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            var recallButton = AssignedControl(recall.Id);
            recallButton.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.Single(mixViewPresses);
            Assert.True(target.Selected);
        }

        [Fact]
        public void TheDisplayStoreKeepsOneFunctionPerPairOfDisplayAndAlternateStrings()
        {
            var text = Unique("Display");

            var split = PRIRORA.GraphicsAssignerLib.Functions.CommonFunctionStore.GetDisplayFunctionId(text, LedColourType.Red, "Alt");
            var joined = PRIRORA.GraphicsAssignerLib.Functions.CommonFunctionStore.GetDisplayFunctionId(text + "Alt", LedColourType.Red);

            Assert.NotEqual(split, joined);
            Assert.EndsWith(text + "Alt", joined.Name);
        }
    }
}
