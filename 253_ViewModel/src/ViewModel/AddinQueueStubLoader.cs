/*
 * Builds a "Console Functions" menu tree on first access, with one branch per console regular.
 * Each console branch gets optional rehearse items, one mute-group item per visible master display
 * number, and an optional loudness-meter sub-branch. Every item is a button-control
 * SoftKeyFunctionMenuItem. The tree is kept in a field and returned unchanged on later reads, so
 * option or path number map changes made afterwards do not reach it.
 */
using System;

using Options;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace ViewModel
{
    sealed class AddinQueueStubLoader : ClientLayoutStubLoader
    {
        public AddinQueueStubLoader()
            : base()
        {
        }

        /// <summary>
        /// Null until the first ConsoleFunctionsBranch read; both the getter and the builder check
        /// it, so once it holds a node the tree is not rebuilt.
        /// </summary>
        private MenuListNode containerCollection;
        public MenuListNode ConsoleFunctionsBranch
        {
            get { if (this.containerCollection == null) BuildConsoleFunctionsBranch(); return this.containerCollection; }
        }

        private MenuListNode BuildAutomationBranch(String prefix, int consoleRegular)
        {
            var branch = ViewModel.ClientLayoutStubLoader.AllocateCommand("Automation");

            var fireCue = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Fire Cue", "Cue Navigator Fire",
                AssignerRegularity.assignerRegularityNoIntegerData, consoleRegular, 0,
                AssignerFunctionLocation.assignerFunctionLocButtonControl, false, prefix + ": Fire Cue", "");
            branch.AddChild(new FunctionMenuListNode(fireCue));
            var fireNext = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next",
                AssignerRegularity.assignerRegularityNoIntegerData, consoleRegular, 0,
                AssignerFunctionLocation.assignerFunctionLocButtonControl, false, prefix + ": Fire Next", "");
            branch.AddChild(new FunctionMenuListNode(fireNext));
            var firePrev = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev",
                AssignerRegularity.assignerRegularityNoIntegerData, consoleRegular, 0,
                AssignerFunctionLocation.assignerFunctionLocButtonControl, false, prefix + ": Fire Prev", "");
            branch.AddChild(new FunctionMenuListNode(firePrev));
            var undoFire = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Undo Fire", "Cue Navigator Undo Fire",
                AssignerRegularity.assignerRegularityNoIntegerData, consoleRegular, 0,
                AssignerFunctionLocation.assignerFunctionLocButtonControl, false, prefix + ": Undo Fire", "");
            branch.AddChild(new FunctionMenuListNode(undoFire));

            return branch;
        }

        private void BuildConsoleFunctionsBranch()
        {
            if (this.containerCollection == null)
            {
                this.containerCollection = ViewModel.ClientLayoutStubLoader.AllocateCommand("Console Functions");
                // Console regulars come from AllRegulars for the no-integer-data regularity; each
                // one is used both in the branch title "Console n" and as the regular that its
                // items send.
                foreach (var consoleRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.assignerRegularityNoIntegerData))
                {
                    // Console n functions:
                    var consoleName = "Console " + consoleRegular;
                    var consoleBranch = ViewModel.ClientLayoutStubLoader.AllocateCommand(consoleName);
                    // Both option flags can hold at once; the two items then share the display
                    // name "Rehearse Mode" but call different functions, GlobalRehearseMode and
                    // RehearseMode, and differ in their last label.
                    if (Options.Options.HasPerRecorderRehearseMode)
                    {
                        var rehearseItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rehearse Mode", "GlobalRehearseMode",
                            AssignerRegularity.assignerRegularityNoIntegerData, consoleRegular, 0,
                            AssignerFunctionLocation.assignerFunctionLocButtonControl, false, consoleName + ": Rehearse", "");
                        consoleBranch.AddChild(new FunctionMenuListNode(rehearseItem));
                    }
                    if (Options.Options.HasGlobalRecordReturnInSwitching)
                    {
                        var rehearseModeItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rehearse Mode", "RehearseMode",
                            AssignerRegularity.assignerRegularityNoIntegerData, consoleRegular, 0,
                            AssignerFunctionLocation.assignerFunctionLocButtonControl, false, consoleName + ": Rehearse Mode", "");
                        consoleBranch.AddChild(new FunctionMenuListNode(rehearseModeItem));
                    }
                    // The display-to-regular map and the visible list for the master-master
                    // regularity are read again on each pass of the console loop.
                    var rackToMenuIndexes = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.assignerRegularityMasterMaster);
                    var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.assignerRegularityMasterMaster);
                    // Mute groups follow visible display order; the item shows the display
                    // number and sends the master regular found through the map.
                    foreach (var mgDisplayNumber in visibleDisplayNumbers)
                    {
                        // Example: if the visible display numbers are 1 and 3 and the map sends 3
                        // to 7, the second item is titled "Mute Group 3", labelled "Console n:
                        // MG3" and carries 7 where other items pass 0.
                        var mgMasterId = rackToMenuIndexes[mgDisplayNumber];
                        var menuItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "Mute Group "+mgDisplayNumber, "MuteGroupingMasterSwitch",
                            AssignerRegularity.assignerRegularityNoIntegerData, consoleRegular, mgMasterId,
                            AssignerFunctionLocation.assignerFunctionLocButtonControl, false,
                            consoleName+ ": MG" + mgDisplayNumber, "");
                        consoleBranch.AddChild(new FunctionMenuListNode(menuItem));
                    }
                    // A new loudness branch is built for each console, but its items use regular 0
                    // and the "Loudness Meters:" prefix instead of the console's, so the same
                    // three functions appear under every console.
                    if (Options.Options.HasLoudnessMeters)
                    {
                        var loudnessBranch = ViewModel.ClientLayoutStubLoader.AllocateCommand("Loudness Meters");
                        foreach (var fn in new[]{
                            new {DisplayName = "Global Start", FnName="LoudnessMeterGlobalStart"},
                            new {DisplayName = "Global Stop", FnName="LoudnessMeterGlobalStop"},
                            new {DisplayName = "Global Reset", FnName="LoudnessMeterGlobalReset"}})
                        {
                            loudnessBranch.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                                fn.DisplayName, fn.FnName,
                                AssignerRegularity.assignerRegularityNoIntegerData, 0, 0,
                                AssignerFunctionLocation.assignerFunctionLocButtonControl, false,
                                "Loudness Meters: "+fn.DisplayName, "")));
                        }

                        consoleBranch.AddChild(loudnessBranch);
                    }

                    // A console branch is attached only after all its children, so inside each
                    // branch the order is rehearse items, mute groups, loudness meters.
                    containerCollection.AddChild(consoleBranch);
                }
            }
        }
    }
}
