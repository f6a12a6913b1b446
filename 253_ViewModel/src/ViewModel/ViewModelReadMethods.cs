/*
 * Builds the soft-key menu trees exposed by three FileAttributePartitionOptions subclasses; each
 * tree is made of named branches returned by DisposeAssembly and FunctionMenuListNode leaves that
 * wrap SoftKeyFunctionMenuItem objects. Two of the classes build their tree on the first read of a
 * property, under a per-instance lock, and return the same cached tree on later reads. The third
 * builds a new mute-group branch on every call. The monitor tree is generated by loops over
 * AssignerRegularityHelper values, and its helper methods split 24 numbered entries into four
 * sub-branches of six. The classes share no state; each tree lives in a field of its own instance.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    /// <summary>
    /// Holds the fixed "Menu Select" tree of screen-page items. The tree is built once per instance
    /// on first access through MenuSelectBranch.
    /// </summary>
    internal class ConnectionManagerPartitionOptions : FileAttributePartitionOptions
    {
        /// <summary>
        /// Per-instance lock object, used only by the MenuSelectBranch getter so that the null
        /// check and the build happen as one step.
        /// </summary>
        private readonly object syncRoot = new object();
        public ConnectionManagerPartitionOptions()
        {
        }

        #region Composite part

        /// <summary>
        /// Cached root of the tree; it stays null until MenuSelectBranch is first read and is never
        /// reset afterwards.
        /// </summary>
        private MenuListNode menuSelectBranch;

        /// <summary>
        /// Returns the same MenuListNode instance on every read from the same object, so callers
        /// that change the returned tree change it for all later readers.
        /// </summary>
        public MenuListNode MenuSelectBranch
        {
            get
            {
                // Without the lock, two threads could both see null, both build a tree, and one of
                // them could receive a tree that is then overwritten in the field.
                lock (syncRoot)
                {
                    if (menuSelectBranch == null)
                        CreateMenuSelectBranch();
                    return menuSelectBranch;
                }
            }
        }

        /// <summary>
        /// Must only be called with syncRoot held and the field null, as the getter does; a second
        /// call would replace the cached root with a new tree.
        /// </summary>
        private void CreateMenuSelectBranch()
        {
            // The root is assigned to the field before any children are added, so the field
            // already points at the root while it is being filled. Callers still see only the
            // finished tree, because they are blocked on the lock until the build ends.
            menuSelectBranch = DisposeAssembly(@"Menu Select");

            // Every leaf in this tree uses the same trailing arguments (OneRegular, 0, 0,
            // DawParent, false) and differs only in its label and function key. The six top-level
            // leaves come first, then the Setup and Tools branches.
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Channel View", @"ScreenPageMenuRootItemChannelView",
                AssignerRegularity.OneRegular,
                0, 0, AssignerFunctionLocation.DawParent, false)));

            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Automation", @"ScreenPageMenuRootItemAutomation",
                AssignerRegularity.OneRegular,
                0, 0, AssignerFunctionLocation.DawParent, false)));

            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Overview", @"ScreenPageMenuRootItemOverview",
                AssignerRegularity.OneRegular,
                0, 0, AssignerFunctionLocation.DawParent, false)));

            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Effects", @"ScreenPageMenuRootItemEffects",
                AssignerRegularity.OneRegular,
                0, 0, AssignerFunctionLocation.DawParent, false)));

            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Matrix", @"ScreenPageMenuRootItemMatrix",
                AssignerRegularity.OneRegular,
                0, 0, AssignerFunctionLocation.DawParent, false)));

            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Screen Query", @"ScreenPageMenuRootItemScreenQuery",
                AssignerRegularity.OneRegular,
                0, 0, AssignerFunctionLocation.DawParent, false)));

            // Setup is attached to the root before it is filled. This is harmless because the root
            // keeps a reference to the same node that later receives children.
            var setupBranch = DisposeAssembly(@"Setup");
            menuSelectBranch.AddChild(setupBranch);

            // Options is the first child of Setup, so it comes before Setup's own leaves and
            // before File Manager.
            var setupOptionsBranch = DisposeAssembly(@"Options");
            setupBranch.AddChild(setupOptionsBranch);

            setupOptionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Console", @"ScreenPageFullSetupOptionsItemConsole",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            setupOptionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"System", @"ScreenPageFullSetupOptionsItemSystem",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            setupOptionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Surface", @"ScreenPageFullSetupOptionsItemSurface",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            setupOptionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"User", @"ScreenPageFullSetupOptionsItemUser",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            setupOptionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"User Keys", @"ScreenPageFullSetupOptionsItemUserKeys",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            setupOptionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Remote", @"ScreenPageFullSetupOptionsItemRemote",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            setupOptionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Network", @"ScreenPageFullSetupOptionsItemNetwork",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            setupOptionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"DAW", @"ScreenPageFullSetupOptionsItemDaw",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            setupOptionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"External Control", @"ScreenPageFullSetupOptionsItemExternalControl",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            // These four leaves hang directly under Setup, after the Options branch and before
            // File Manager.
            setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Console Configuration", @"ScreenPageFullSetupItemConsoleConfiguration",
                AssignerRegularity.OneRegular,
                0, 0, AssignerFunctionLocation.DawParent, false)));

            setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Layer Manager", @"ScreenPageFullSetupItemLayerManager",
                AssignerRegularity.OneRegular,
                0, 0, AssignerFunctionLocation.DawParent, false)));

            setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"I/O", @"ScreenPageFullSetupItemIO",
                AssignerRegularity.OneRegular,
                0, 0, AssignerFunctionLocation.DawParent, false)));

            setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"XY Routing", @"ScreenPageFullSetupItemMelleNor",
                AssignerRegularity.OneRegular,
                0, 0, AssignerFunctionLocation.DawParent, false)));

            // File Manager is the last child of Setup and holds three leaves.
            var fileManagerBranch = DisposeAssembly(@"File Manager");
            setupBranch.AddChild(fileManagerBranch);

            fileManagerBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Showfiles", @"ScreenPageFullSetupFileManagerItemShowfiles",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            fileManagerBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Patch Manager", @"ScreenPageFullSetupFileManagerItemPatchManager",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            fileManagerBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Presets", @"ScreenPageFullSetupFileManagerItemPresets",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            // Tools is the last child of the root, added after Setup and all its descendants.
            var toolsBranch = DisposeAssembly(@"Tools");
            menuSelectBranch.AddChild(toolsBranch);

            toolsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Talkback Groups", @"ScreenPageFullToolsItemTalkbackGroups",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            toolsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Signal Switcher", @"ScreenPageFullToolsItemSignalSwitcher",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));

            toolsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"Event Manager", @"ScreenPageFullToolsItemEventManager",
                AssignerRegularity.OneRegular, 0, 0, AssignerFunctionLocation.DawParent, false)));
        }

        #endregion
    }

    /// <summary>
    /// Builds the "Monitor Functions" tree: one branch per main monitor and one per studio monitor,
    /// each filled with toggles, external-input selectors and source selectors generated in loops.
    /// </summary>
    internal sealed class MenuItemTypePartitionOptions : FileAttributePartitionOptions
    {
        /// <summary>
        /// Per-instance lock, taken only by the MonitorFunctionsBranch getter.
        /// </summary>
        private readonly object syncRoot = new object();
        public MenuItemTypePartitionOptions()
        {
        }

        #region Composite part

        /// <summary>
        /// Cached tree root; it stays null until the first read of MonitorFunctionsBranch.
        /// </summary>
        private MenuListNode monitorFunctionsBranch;

        /// <summary>
        /// Builds the tree under the lock on the first read and returns that same instance on every
        /// later read from this object.
        /// </summary>
        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                // Holding the lock across both the check and the build stops concurrent first
                // reads from building two separate trees.
                lock (syncRoot)
                {
                    if (monitorFunctionsBranch == null)
                        CreateMonitorFunctionsBranch();
                    return monitorFunctionsBranch;
                }
            }
        }

        /// <summary>
        /// Builds "Ext{n}" for one main monitor: a source-select leaf, then four range branches
        /// with six input leaves each. The monitor number is passed as the fourth constructor
        /// argument of every item, so each leaf is tied to that monitor.
        /// </summary>
        private MenuListNode CreateExternalBranch(string groupName, int monitor, int externalIndex)
        {
            // The branch name, item labels and function keys are all built from externalIndex, so
            // calls with 1 and 2 give two branches with the same structure but different keys.
            var externalBranch = DisposeAssembly(@"Ext" + externalIndex.ToString());
            // The last argument is groupName followed by ": Ext{n}". For example, monitor 1 and
            // index 2 give the text "Main Monitor 1: Ext2".
            var sourceItem = new SoftKeyFunctionMenuItem(
                "External " + externalIndex.ToString(),
                "MonitorSectionMainMonitorSource.Ext" + externalIndex.ToString(),
                AssignerRegularity.SixSidedDie, monitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                true,
                null, null,
                groupName + ": Ext" + externalIndex.ToString()
            );
            externalBranch.AddChild(new FunctionMenuListNode(sourceItem));

            // Four passes of six give inputs 1 to 24. The loop bounds are fixed here, so changing
            // the input count means changing both the 4 and the 6.
            for (int i = 0; i < 4; i++)
            {
                // For i = 2: firstInput = 2*6+1 = 13 and lastInput = 18, so this pass gives the
                // branch "Ext1: 13-18" holding inputs 13 through 18.
                var firstInput = i * 6 + 1;
                var lastInput = firstInput + 5;
                var rangeBranch = DisposeAssembly(@"Ext" + externalIndex.ToString() + ": " + firstInput.ToString() + "-" + lastInput.ToString());
                for (var input = firstInput; input <= lastInput; input++)
                {
                    // Each input gets its own function key that ends in ".{input}", such as
                    // "MonitorSectionExternal1Select.13", while the fifth argument stays 0.
                    var inputItem = new SoftKeyFunctionMenuItem(
                        @"Ext" + externalIndex.ToString() + ": " + input.ToString(),
                        @"MonitorSectionExternal" + externalIndex.ToString() + "Select." + input.ToString(),
                        AssignerRegularity.SixSidedDie, monitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                        true,
                        null, null,
                        groupName + ": Ext" + externalIndex.ToString() + "-" + input.ToString()
                    );
                    rangeBranch.AddChild(new FunctionMenuListNode(inputItem));
                }
                externalBranch.AddChild(rangeBranch);
            }
            return externalBranch;
        }

        /// <summary>
        /// Builds "Ext{n} Sum" with the same 4×6 layout as CreateExternalBranch, but with no
        /// leading source leaf.
        /// </summary>
        private MenuListNode CreateExternalSumBranch(string groupName, int monitor, int externalIndex)
        {
            // The branch is named only by externalIndex. Range branches inside it are named "Sum:
            // a-b", with no external index in the name.
            var sumMenu = DisposeAssembly(@"Ext" + externalIndex.ToString() + " Sum");

            // The ranges are 1-6, 7-12, 13-18 and 19-24, computed the same way as in
            // CreateExternalBranch.
            for (var range = 0; range < 4; range++)
            {
                var firstSection = range * 6 + 1;
                var lastSection = firstSection + 5;
                var rangeBranch = DisposeAssembly(@"Sum: " + firstSection.ToString() + "-" + lastSection.ToString());
                for (var section = firstSection; section <= lastSection; section++)
                {
                    // Unlike the input leaves, all 24 sum leaves share one function key,
                    // "MonitorSectionExt{n}SumSelect". They are told apart only by the fifth
                    // argument, section - 1, which runs 0 to 23. For example, "Sum: 7" passes 6.
                    var sumItem = new SoftKeyFunctionMenuItem(
                        @"Sum: " + section.ToString(),
                        @"MonitorSectionExt" + externalIndex.ToString() + @"SumSelect",
                        AssignerRegularity.SixSidedDie, monitor, section - 1, AssignerFunctionLocation.TouchScreenPeripheralData,
                        true,
                        null, null,
                        groupName + ": Ext" + externalIndex.ToString() + @" Sum-" + section.ToString()
                    );
                    rangeBranch.AddChild(new FunctionMenuListNode(sumItem));
                }
                sumMenu.AddChild(rangeBranch);
            }
            return sumMenu;
        }

        /// <summary>
        /// Builds a studio monitor's "Source" branch with four ranges of six numbered source
        /// leaves, using FiveSidedDie and the studio monitor number.
        /// </summary>
        private MenuListNode CreateStudioMonitorSourceBranch(string groupName, int monitor)
        {
            var sourceMenu = DisposeAssembly(@"Source");

            // The range arithmetic matches the other two helpers: range 3 gives sections 19-24.
            for (var range = 0; range < 4; range++)
            {
                var firstSection = range * 6 + 1;
                var lastSection = firstSection + 5;
                var rangeBranch = DisposeAssembly(@"Source: " + firstSection.ToString() + "-" + lastSection.ToString());
                for (var section = firstSection; section <= lastSection; section++)
                {
                    // This uses the shorter constructor form, where groupName is the seventh
                    // argument and no separate label text is passed. The source number appears
                    // only in the label and in the key suffix, for example
                    // "StudioMonitorMonitorSourceSelect.5".
                    var sourceItem = new SoftKeyFunctionMenuItem(
                        @"Source: " + section.ToString(),
                        @"StudioMonitorMonitorSourceSelect." + section.ToString(),
                        AssignerRegularity.FiveSidedDie, monitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                        true,
                        groupName
                    );
                    rangeBranch.AddChild(new FunctionMenuListNode(sourceItem));
                }
                sourceMenu.AddChild(rangeBranch);
            }
            return sourceMenu;
        }

        /// <summary>
        /// Fills monitorFunctionsBranch. All main-monitor branches are added first, then all
        /// studio-monitor branches, in the order the two AllRegulars calls return their values.
        /// </summary>
        private void CreateMonitorFunctionsBranch()
        {
            // Because of this check, a call made after the tree exists does nothing, so the cached
            // tree is never replaced.
            if (monitorFunctionsBranch == null)
            {
                monitorFunctionsBranch = DisposeAssembly("Monitor Functions");

                // One branch is made for each value returned by AllRegulars(SixSidedDie). If that
                // sequence is empty, no main-monitor branches are added.
                foreach (var monitor in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SixSidedDie))
                {
                    {
                        // groupName is used as the branch name, as the group argument of the Cut
                        // and Dim leaves, and as the prefix of the label text of the other leaves.
                        var groupName = "Main Monitor " + monitor.ToString();

                        var monitorBranch = DisposeAssembly(groupName);

                        // Cut and Dim use the seventh-argument group form, while the later leaves
                        // pass null, null and a "{group}: {suffix}" text.
                        var cutItem = new SoftKeyFunctionMenuItem(
                            "Cut", "MonitorSectionMainCutState",
                            AssignerRegularity.SixSidedDie, monitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            groupName
                        );
                        monitorBranch.AddChild(new FunctionMenuListNode(cutItem));

                        var dimItem = new SoftKeyFunctionMenuItem(
                            "Dim", "MonitorSectionMainDimState",
                            AssignerRegularity.SixSidedDie, monitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            groupName
                        );
                        monitorBranch.AddChild(new FunctionMenuListNode(dimItem));

                        // Both Ext1 and Ext2 are added to every main monitor, after Cut and Dim.
                        monitorBranch.AddChild(CreateExternalBranch(groupName, monitor, 1));

                        monitorBranch.AddChild(CreateExternalBranch(groupName, monitor, 2));

                        // Only the monitor equal to Min(SixSidedDie) gets the Ext1 Sum selector
                        // branch. It sits between Ext2 and Insert A, so that monitor's child order
                        // differs from the others.
                        if (monitor == AssignerRegularityHelper.Min(AssignerRegularity.SixSidedDie))
                            monitorBranch.AddChild(CreateExternalSumBranch(groupName, monitor, 1));

                        // The Insert A and Insert B keys are held in constants but are used only
                        // as the second constructor argument, like the other inline keys.
                        const string insertAFunction = "MonitorSectionMainInsertA";
                        var insertAItem = new SoftKeyFunctionMenuItem(
                            "Insert A",
                            insertAFunction,
                            AssignerRegularity.SixSidedDie, monitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            null, null, groupName + ": InsertA"
                        );
                        monitorBranch.AddChild(new FunctionMenuListNode(insertAItem));

                        const string insertBFunction = "MonitorSectionMainInsertB";
                        var insertBItem = new SoftKeyFunctionMenuItem(
                            "Insert B",
                            insertBFunction,
                            AssignerRegularity.SixSidedDie, monitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            null, null, groupName + ": InsertB"
                        );
                        monitorBranch.AddChild(new FunctionMenuListNode(insertBItem));

                        var altReturnItem = new SoftKeyFunctionMenuItem(
                            "Alt Return", "MonitorSectionAltStereoReturn",
                            AssignerRegularity.SixSidedDie, monitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            null, null, groupName + ": AltReturn"
                        );
                        monitorBranch.AddChild(new FunctionMenuListNode(altReturnItem));

                        var altInputItem = new SoftKeyFunctionMenuItem(
                            "Alt Input", "MonitorSectionAltMonitor",
                            AssignerRegularity.SixSidedDie, monitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            null, null, groupName + ": AltInput"
                        );
                        monitorBranch.AddChild(new FunctionMenuListNode(altInputItem));

                        // The same Min test adds an Ext1 Sum enable leaf for the first monitor
                        // only, placed after Alt Input and before the recall leaves.
                        if (monitor == AssignerRegularityHelper.Min(AssignerRegularity.SixSidedDie))
                        {
                            // The fifth argument is 1 here, while every other main-monitor leaf
                            // passes 0.
                            var ext1SumItem = new SoftKeyFunctionMenuItem(
                                "Ext1 Sum", "MonitorSectionExternalSumEnable",
                                AssignerRegularity.SixSidedDie, monitor, 1, AssignerFunctionLocation.TouchScreenPeripheralData,
                                true,
                                null, null, groupName + ": Ext1Sum"
                            );
                            monitorBranch.AddChild(new FunctionMenuListNode(ext1SumItem));
                        }

                        // The two preset-recall leaves come last under every main monitor, and
                        // their keys end in ".RecallPresetLevel".
                        var recallMainLevelItem = new SoftKeyFunctionMenuItem(
                            "Recall Main Level Preset", "MonitorSectionMainLevel.RecallPresetLevel",
                            AssignerRegularity.SixSidedDie, monitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            null, null, groupName + ": RecallMainLevel"
                        );
                        monitorBranch.AddChild(new FunctionMenuListNode(recallMainLevelItem));

                        var recallAltTrimLevelItem = new SoftKeyFunctionMenuItem(
                            "Recall Alt Trim Level Preset", "MonitorSectionAltTrim.RecallPresetLevel",
                            AssignerRegularity.SixSidedDie, monitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            null, null, groupName + ": RecallAltTrimLevel"
                        );
                        monitorBranch.AddChild(new FunctionMenuListNode(recallAltTrimLevelItem));

                        // The monitor branch is attached only after all its children are added, so
                        // the root never holds a partly filled main-monitor branch.
                        monitorFunctionsBranch.AddChild(monitorBranch);
                    }
                }

                // One studio branch is made for each value returned by AllRegulars(FiveSidedDie),
                // and every item in it uses FiveSidedDie rather than SixSidedDie.
                foreach (var studioMonitor in AssignerRegularityHelper.AllRegulars(AssignerRegularity.FiveSidedDie))
                {
                    {
                        // The studio group name is passed to every leaf and to the Source helper,
                        // so it appears in every item's group argument.
                        var studioMonitorGroupName = "Studio Monitor " + studioMonitor.ToString();

                        var studioMonitorBranch = DisposeAssembly(studioMonitorGroupName);

                        var studioMonitorCutItem = new SoftKeyFunctionMenuItem(
                            "Cut", "StudioMonitorCutState",
                            AssignerRegularity.FiveSidedDie, studioMonitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            studioMonitorGroupName
                        );
                        studioMonitorBranch.AddChild(new FunctionMenuListNode(studioMonitorCutItem));

                        var studioMonitorDimItem = new SoftKeyFunctionMenuItem(
                            "Dim", "StudioMonitorDimState",
                            AssignerRegularity.FiveSidedDie, studioMonitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            studioMonitorGroupName
                        );
                        studioMonitorBranch.AddChild(new FunctionMenuListNode(studioMonitorDimItem));

                        var studioMonitorTalkbackItem = new SoftKeyFunctionMenuItem(
                            "Talkback", "StudioMonitorTalkbackState",
                            AssignerRegularity.FiveSidedDie, studioMonitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            studioMonitorGroupName
                        );
                        studioMonitorBranch.AddChild(new FunctionMenuListNode(studioMonitorTalkbackItem));

                        var studioMonitorSoloItem = new SoftKeyFunctionMenuItem(
                            "Solo", "StudioMonitorSoloState",
                            AssignerRegularity.FiveSidedDie, studioMonitor, 0, AssignerFunctionLocation.TouchScreenPeripheralData,
                            true,
                            studioMonitorGroupName
                        );
                        studioMonitorBranch.AddChild(new FunctionMenuListNode(studioMonitorSoloItem));

                        // The Source branch is the last child of each studio monitor, after Cut,
                        // Dim, Talkback and Solo.
                        studioMonitorBranch.AddChild(CreateStudioMonitorSourceBranch(studioMonitorGroupName, studioMonitor));

                        // As with main monitors, the branch is added to the root only once it is
                        // complete.
                        monitorFunctionsBranch.AddChild(studioMonitorBranch);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds no cached state and no lock. Its one method returns a newly built tree on each call.
    /// </summary>
    internal class MethodSitePartitionOptions : FileAttributePartitionOptions
    {
        public MethodSitePartitionOptions()
        {
        }

        #region Composite part
        /// <summary>
        /// Each call builds and returns a separate "Mute Group Masters" branch, so two calls give
        /// two unrelated trees and changes to one do not show in the other.
        /// </summary>
        internal MenuListNode ShowConnection()
        {
            var muteGroupMasters = DisposeAssembly(@"Mute Group Masters");
            // The range runs from Min(MuteGroup) to Max(MuteGroup) inclusive. If Min were greater
            // than Max, the loop would not run and an empty branch would be returned.
            for (var master = AssignerRegularityHelper.Min(AssignerRegularity.MuteGroup); master <= AssignerRegularityHelper.Max(AssignerRegularity.MuteGroup); master++)
            {
                // Every leaf shares the key "MuteGroupingMasterSwitch" and the regularity
                // NineSideDie with 0 as the fourth argument. The master number is passed as the
                // fifth argument and also goes into the label, for example "MG Master 3" with a
                // fifth argument of 3.
                muteGroupMasters.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(@"MG Master " + master.ToString(), @"MuteGroupingMasterSwitch",
                    AssignerRegularity.NineSideDie, 0, master, AssignerFunctionLocation.TouchScreenPeripheralData, false)));
            }
            // The caller receives the only reference to the new branch; nothing in this class
            // keeps it.
            return muteGroupMasters;
        }
        #endregion
    }
}
