/*
 * Builds and caches one "Console Functions" menu tree per event menu type. ProcessVector takes a
 * lock, builds the tree on the first request for a type through RemoveProcess, and returns the
 * cached root on later requests. RemoveProcess loops over the Console regulars and, depending on
 * Options flags and the menu type, adds branches of soft-key function items. EventDestination
 * menus also get tempo tap items, a Save Showfile item and an Automation branch from ChangePane.
 * Each item carries a label, a function name, a regularity, a regular and an index that together
 * identify what it triggers.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes; // PathNumberMapViewer
using PRIRORA.UIFramework; 
using PRIRORA; // DisplayUtils
using PRIRORA.DisplayUtils; // DisplayUtils
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using System.Linq;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using UIFramework = PRIRORA.UIFramework;
using MiscAssignerArgs = PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    /// <summary>
    /// Builds the console functions menu for each event menu type
    /// </summary>
    sealed class DriveProviderLineContext : ConditionServiceLineContext
    {
        /// <summary>
        /// Cache of root menus keyed by event menu type. An entry is stored before its branches are
        /// added, so it is read and written only under the lock.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, UIFramework.MenuListNode> uriMap
            = new Dictionary<MenuListsManager.EventMenuType, UIFramework.MenuListNode>();
        /// <summary>
        /// Lock object guarding uriMap, so one caller builds a given menu type while other callers
        /// wait for the finished tree.
        /// </summary>
        private readonly object valuesList = new object();

        public DriveProviderLineContext()
        {
        }

        /// <summary>
        /// Returns the root for captionID and builds it on the first request. Later calls for the
        /// same type get the same node instance rather than a new tree.
        /// </summary>
        public UIFramework.MenuListNode ProcessVector(MenuListsManager.EventMenuType captionID)
        {
            lock(valuesList)
            {
                // The check and the build both run inside the lock, so two threads asking for an
                // unbuilt type cannot both build it.
                if (!uriMap.ContainsKey(captionID))
                {
                    RemoveProcess(captionID);
                }

                // RemoveProcess stores an entry for captionID near its start, so this lookup finds
                // it once that call returns.
                return uriMap[captionID];
            }
        }


        /// <summary>
        /// Builds an "Automation" branch of seven cue-navigator items. Each uses Console regularity
        /// with rootLog as the regular, index 0 and firstAddress as the parent path. The only
        /// caller passes "Console" and the current console regular, so each console gets its own
        /// branch.
        /// </summary>
        private UIFramework.MenuListNode ChangePane(MenuListsManager.EventMenuType captionID, string firstAddress, int rootLog)
        {
            // automation
            UIFramework.MenuListNode auto = RegisterTextFile("Automation");
            MiscAssignerArgs.SoftKeyFunctionMenuItem cueNavigatorFireNext =
                new MiscAssignerArgs.SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next",
                    AssignerRegularity.Console, rootLog, 0,
                    AssignerFunctionLocation.EventEditor, false, firstAddress);
            auto.AddChild(new UIFramework.FunctionMenuListNode(cueNavigatorFireNext));

            MiscAssignerArgs.SoftKeyFunctionMenuItem cueNavigatorFirePrev =
                new MiscAssignerArgs.SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev",
                    AssignerRegularity.Console, rootLog, 0,
                    AssignerFunctionLocation.EventEditor, false, firstAddress);
            auto.AddChild(new UIFramework.FunctionMenuListNode(cueNavigatorFirePrev));

            // The first string is the shown label and the second is the function name. For
            // example, "Save Scene" triggers "Cue Navigator Store".
            MiscAssignerArgs.SoftKeyFunctionMenuItem cueNavigatorStore =
                new MiscAssignerArgs.SoftKeyFunctionMenuItem("Save Scene", "Cue Navigator Store",
                    AssignerRegularity.Console, rootLog, 
                    0,
                    AssignerFunctionLocation.EventEditor, false, firstAddress);
            auto.AddChild(new UIFramework.FunctionMenuListNode(cueNavigatorStore));

            MiscAssignerArgs.SoftKeyFunctionMenuItem cueNavigatorEnableInputs =
                new MiscAssignerArgs.SoftKeyFunctionMenuItem("Arm All Input Actions", "Cue Navigator EnableAllInputs",
                    AssignerRegularity.Console, rootLog, 
                    0,
                    AssignerFunctionLocation.EventEditor, false, firstAddress);
            auto.AddChild(new UIFramework.FunctionMenuListNode(cueNavigatorEnableInputs));

            MiscAssignerArgs.SoftKeyFunctionMenuItem cueNavigatorDisableInputs =
                new MiscAssignerArgs.SoftKeyFunctionMenuItem("Disarm All Input Actions", "Cue Navigator DisableAllInputs",
                    AssignerRegularity.Console, rootLog, 
                    0,
                    AssignerFunctionLocation.EventEditor, false, firstAddress);
            auto.AddChild(new UIFramework.FunctionMenuListNode(cueNavigatorDisableInputs));

            MiscAssignerArgs.SoftKeyFunctionMenuItem cueNavigatorEnableOutputs =
                new MiscAssignerArgs.SoftKeyFunctionMenuItem("Arm All Output Actions", "Cue Navigator EnableAllOutputs",
                    AssignerRegularity.Console, rootLog, 
                    0,
                    AssignerFunctionLocation.EventEditor, false, firstAddress);
            auto.AddChild(new UIFramework.FunctionMenuListNode(cueNavigatorEnableOutputs));

            MiscAssignerArgs.SoftKeyFunctionMenuItem cueNavigatorDisableOutputs =
                new MiscAssignerArgs.SoftKeyFunctionMenuItem("Disarm All Output Actions", "Cue Navigator DisableAllOutputs",
                    AssignerRegularity.Console, rootLog, 
                    0,
                    AssignerFunctionLocation.EventEditor, false, firstAddress);
            auto.AddChild(new UIFramework.FunctionMenuListNode(cueNavigatorDisableOutputs));

            return auto;
        }


        /// <summary>
        /// Fills the tree for captionID. ProcessVector calls it while holding the lock.
        /// </summary>
        private void RemoveProcess(MenuListsManager.EventMenuType captionID)
        {
            // Returns early so a second call cannot replace a cached tree with a rebuilt one.
            if (uriMap.ContainsKey(captionID))
            {
                return;
            }

            UIFramework.MenuListNode consoleMenu = RegisterTextFile("Console Functions");
            // The root goes into the map before any branch is added, so the ProcessVector lookup
            // succeeds as soon as this method returns.
            uriMap[captionID] = consoleMenu;

            // Most sections below are added once per console regular, so two consoles give two
            // copies of each such branch under one root.
            bool loudnessMetersAdded = false;
            // Runs once for each regular that AllRegulars returns for Console. If there are no
            // regulars, the root stays empty.
            foreach (int console in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Console))
            {
                string parentName = "Console";
                // Adds one rehearse switch directly under the root for this console. Its hideable
                // parent is "Console: Rehearse".
                if (Options.Options.HasPerRecorderRehearseMode)
                {
                    MiscAssignerArgs.SoftKeyFunctionMenuItem rehSwitch = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rehearse Mode",
                        "GlobalRehearseMode", AssignerRegularity.Console, console, 0, AssignerFunctionLocation.EventEditor, false, parentPath: null,
                        hideableParent: parentName + ": Rehearse");


                    consoleMenu.AddChild(new UIFramework.FunctionMenuListNode(rehSwitch));

                }

                //original load reh switch
                if (Options.Options.HasGlobalRecordReturnInSwitching)
                {
                    // Builds a submenu with five rehearse toggles (global, then groups 1 to 4).
                    // Each toggle uses the current console regular and the parent path "Console".
                    UIFramework.MenuListNode subNode = RegisterTextFile("Rehearse Mode");
                    OutlineDesignerLineContext<string, string>[] rehearseMenuFunctions =
                    {
                        new OutlineDesignerLineContext<string, string>("Global Reh Enabled", "RehearseMode"),
                        new OutlineDesignerLineContext<string, string>("Reh Group 1 Enabled", "Group1RehearseMode"),
                        new OutlineDesignerLineContext<string, string>("Reh Group 2 Enabled",
                            "Group2RehearseMode"),
                        new OutlineDesignerLineContext<string, string>("Reh Group 3 Enabled", "Group3RehearseMode"),
                        new OutlineDesignerLineContext<string, string>("Reh Group 4 Enabled", "Group4RehearseMode")
                    };

                    // populate the menu
                    foreach (OutlineDesignerLineContext<string, string> sliceLineContext in rehearseMenuFunctions)
                    {
                        subNode.AddChild(
                            new UIFramework.FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(sliceLineContext.DisplayName, sliceLineContext.FnName,
                                AssignerRegularity.Console, console, 0, AssignerFunctionLocation.EventEditor, false, "Console")));

                    }
                    consoleMenu.AddChild(subNode);
                }

                // Adds a single production-automation switch under the root, bound to the current
                // console regular.
                if (Options.Options.HasProductionAutomation)
                {
                    MiscAssignerArgs.SoftKeyFunctionMenuItem prodAutoEnableSwitch = new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Production Auto Enable", "ProductionAutomationEnable",
                        AssignerRegularity.Console, console, 0, AssignerFunctionLocation.EventEditor, false, parentName);

                    consoleMenu.AddChild(new UIFramework.FunctionMenuListNode(prodAutoEnableSwitch));
                }
                // The mute group branch is added on every console pass, whatever the Options flags
                // are.
                if (true) // always have mute group methods!!!!!
                {
                    UIFramework.MenuListNode mutMasterMenu = RegisterTextFile("Mute Group Masters");
                    {   // Mute Group Masters
                        // Maps display numbers to regulars. The mapped regular becomes the item's
                        // index, and the console stays its regular. For example, display 3 mapped
                        // to regular 7 gives "MG Master 3" with index 7 and hideable parent
                        // "Console: MG3".
                        Dictionary<int, int> viewerDictionary = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MuteGroupMaster);
                        foreach (int mutMasters in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MuteGroupMaster))
                        {
                            // If a visible display number has no entry in the map, this indexer
                            // throws KeyNotFoundException.
                            int ind = viewerDictionary[mutMasters];
                            MiscAssignerArgs.SoftKeyFunctionMenuItem mmSettings =
                              new MiscAssignerArgs.SoftKeyFunctionMenuItem("MG Master " + mutMasters,
                               "MuteGroupingMasterSwitch", AssignerRegularity.Console, console, ind, AssignerFunctionLocation.EventEditor, false, hideableParent: parentName + ": MG" + mutMasters);
                            mutMasterMenu.AddChild(new UIFramework.FunctionMenuListNode(mmSettings));
                        }
                    }
                    consoleMenu.AddChild(mutMasterMenu);
                }

                if (Options.Options.HasTalkbackGroups)
                {
                    UIFramework.MenuListNode tbGroupFuncs = RegisterTextFile("Talkback Groups");

                    foreach (int tbLp in AssignerRegularityHelper.AllRegulars(AssignerRegularity.TalkbackGroups))
                    {
                        // Falls back to a generic name when no path label is set. For example,
                        // group 3 with no label becomes "Group 3", and its item reads "Group 3
                        // IN".
                        string label = PathLabelsMonitor.GetPathLabel(AssignerRegularity.TalkbackGroups, tbLp) ?? string.Format("Group {0}", tbLp);

                        // These items use TalkbackGroups regularity, with the group number as the
                        // regular instead of the console regular. The label serves as the parent
                        // path, and "TB IN" is the hideable parent.
                        tbGroupFuncs.AddChild(new UIFramework.FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(label + " IN", "Momentary.TalkbackGroupIn",
                                AssignerRegularity.TalkbackGroups, tbLp, 0, AssignerFunctionLocation.EventEditor, true, label, hideableParent: "TB IN")));
                    }

                    consoleMenu.AddChild(tbGroupFuncs);

                }

                // Tempo tap items are added only to EventDestination menus. The loop covers every
                // EffectsRack regular from Min to Max inclusive, giving one "Rack n Tap Tempo"
                // item per rack.
                if (captionID == MenuListsManager.EventMenuType.EventDestination)
                {
                    UIFramework.MenuListNode tempoLink = RegisterTextFile("Tempo Link");
                    for (int rackReg = AssignerRegularityHelper.Min(AssignerRegularity.EffectsRack); rackReg <= AssignerRegularityHelper.Max(AssignerRegularity.EffectsRack); ++rackReg)
                    {
                        MiscAssignerArgs.SoftKeyFunctionMenuItem tapChild =
                            new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rack " + rackReg + " Tap Tempo",
                                "TempoDelay.TapTempo", AssignerRegularity.EffectsRack, rackReg, 0,
                                AssignerFunctionLocation.EventEditor, false, parentName);

                        tempoLink.AddChild(new UIFramework.FunctionMenuListNode(tapChild));
                    }
                    consoleMenu.AddChild(tempoLink);
                }

                // The flag is set on the first pass, so the Loudness Meters branch appears once no
                // matter how many console regulars there are. Its items use regular 0 rather than
                // the current console.
                if (Options.Options.HasLoudnessMeters && !loudnessMetersAdded)
                {
                    loudnessMetersAdded = true;
                    UIFramework.MenuListNode loudMeterMenu = RegisterTextFile("Loudness Meters");

                    OutlineDesignerLineContext<string, string>[] menuCommands =
                    {
                        new OutlineDesignerLineContext<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                        new OutlineDesignerLineContext<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                        new OutlineDesignerLineContext<string, string>("Global Reset", "LoudnessMeterGlobalReset")
                    };

                    foreach (OutlineDesignerLineContext<string, string> sliceContext in menuCommands)
                    {
                        loudMeterMenu.AddChild(
                          new UIFramework.FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(sliceContext.DisplayName, sliceContext.FnName,
                            AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.EventEditor, false, "Loudness Meters")));
                    }
                    consoleMenu.AddChild(loudMeterMenu);
                }
                //Solo setup functions
                UIFramework.MenuListNode soloMenu = RegisterTextFile("Solo Setup");
                // Each entry holds a label, a function name, a regularity, a regular and a
                // location. "Additive Solo A" and "Additive Solo B" share the "AdditiveSolo"
                // function and differ only by SoloBus regular 1 or 2.
                ProcessStreamLineContext<string, string, AssignerRegularity, int, AssignerFunctionLocation>[] addSolo =
                {
                    new ProcessStreamLineContext<string, string, AssignerRegularity, int, AssignerFunctionLocation>("SIP", "SoloInPlaceEnable", AssignerRegularity.Console, 0,
                                AssignerFunctionLocation.EventEditor),
                    new ProcessStreamLineContext<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive Solo A", "AdditiveSolo", AssignerRegularity.SoloBus, 1,
                                AssignerFunctionLocation.EventEditor),
                    new ProcessStreamLineContext<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive Solo B", "AdditiveSolo", AssignerRegularity.SoloBus, 2,
                                AssignerFunctionLocation.EventEditor)

                };

                foreach (var context in addSolo)
                {
                    // Each solo item gets index 0 and the parent path "Solo Setup". All its other
                    // values come from the table entry.
                    soloMenu.AddChild(new UIFramework.FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(context.DisplayName, context.FnName, context.Regularity, context.Regular,
                        0, context.FunctionLocation, false, "Solo Setup")));
                }



                consoleMenu.AddChild(soloMenu);

                if (Options.Options.HasSignalSwitchers)
                {
                    // The signal switcher branch comes from a helper that receives the menu type,
                    // so its content can vary with captionID.
                    consoleMenu.AddChild(DriveHelperLineContext.DisconnectActivity(captionID));
                }

                // Either option alone adds this branch, and it is added only once per console pass
                // even when both options are set.
                if (Options.Options.SupportsRedundantDsp || Options.Options.SupportsBackupAudioServer)
                {
                    consoleMenu.AddChild(ToolbarSetLineContext.DisconnectActivity());
                }

                if (Options.Options.HasQuickLoadShowfiles)
                {
                    UIFramework.MenuListNode quickLoadNode = RegisterTextFile("Showfile Load");
                    
                    // Quick-load slots are numbered from 1 to NumQuickLoadShowfiles inclusive. The
                    // slot number is passed as the index with regular 0, so showLp 2 gives
                    // "QuickLoad 2" with index 2.
                    for (int showLp = 1; showLp <= Constants.Sizes.NumQuickLoadShowfiles; ++showLp)
                    {
                        MiscAssignerArgs.SoftKeyFunctionMenuItem loadShow =
                          new MiscAssignerArgs.SoftKeyFunctionMenuItem("QuickLoad " + showLp,
                              "ShowfileQuickLoad", AssignerRegularity.Console, 0, showLp, AssignerFunctionLocation.EventEditor, false, "Showfile");
                          quickLoadNode.AddChild(new UIFramework.FunctionMenuListNode(loadShow));
                    }
                    consoleMenu.AddChild(quickLoadNode);
                }


                if (captionID == MenuListsManager.EventMenuType.EventDestination)
                {
                    // The save item uses regular 0, so each console pass adds an identical "Save
                    // Showfile" entry.
                    MiscAssignerArgs.SoftKeyFunctionMenuItem saveProj =
                        new MiscAssignerArgs.SoftKeyFunctionMenuItem("Save Showfile", "ProjectSave",
                            AssignerRegularity.Console, 0, 0,
                            AssignerFunctionLocation.EventEditor, false, parentName);

                    consoleMenu.AddChild(new UIFramework.FunctionMenuListNode(saveProj));
                }

                if (captionID == MenuListsManager.EventMenuType.EventDestination)
                {
                    // Adds the Automation branch, bound to the current console regular, to
                    // EventDestination menus only.
                    consoleMenu.AddChild(ChangePane(captionID, parentName, console));
                }
            }

        }
    }
}
