/*
 * Builds and caches the "Console Functions" menu tree offered for each event menu type. EditAction
 * is the entry point: under a lock it asks ResolveEditor to build the tree the first time a type
 * is requested, then returns the cached root on every later call. ResolveEditor creates the root,
 * stores it in the cache, then fills it with soft-key items and submenus chosen by the console's
 * option flags and by whether the type is EventDestination. ReduceIcon supplies the Automation
 * submenu. Submenus come from the inherited ToggleDomain, and items are SoftKeyFunctionMenuItem
 * leaves wrapped in FunctionMenuListNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.Routing;
using PRIRORA.ViewModel;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.DisplayUtils;
using PRIRORA.Utils;

namespace ViewModel
{
    internal sealed class OutlineSerializerToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// Cache of built root menus keyed by event menu type. Entries are only added here, never
        /// removed or rebuilt, so an option that changes after the first request for a type does
        /// not show in that type's menu.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> previousOutput = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();

        /// <summary>
        /// Lock object guarding previousOutput. EditAction holds it across both the check and the
        /// build, so two threads asking for the same type cannot build it twice or read a
        /// half-filled tree.
        /// </summary>
        private readonly object namesSet = new object();

        public OutlineSerializerToolboxSite() { }

        /// <summary>
        /// Returns the cached root for queryHeader and builds it on first use. Callers get the same
        /// node instance each time, so any change a caller makes to it is seen by later callers.
        /// </summary>
        public MenuListNode EditAction(MenuListsManager.EventMenuType queryHeader)
        {
            lock (namesSet)
            {
                if (!previousOutput.ContainsKey(queryHeader))
                    ResolveEditor(queryHeader);

                return previousOutput[queryHeader];
            }
        }

        /// <summary>
        /// Builds the Automation submenu of seven momentary cue navigator items. Each item gets
        /// firstUserData as its regular, 0 as its second number and currentKeywords as its keyword
        /// text. Calling it once per momentary regular therefore yields Automation submenus that
        /// differ only in that regular.
        /// </summary>
        private MenuListNode ReduceIcon(MenuListsManager.EventMenuType queryHeader, String currentKeywords, int firstUserData)
        {
            var credsMenu = ToggleDomain("Automation");
            #region CreditMenu

            var credsMenuCue1 = new SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next", AssignerRegularity.Momentary, firstUserData, 0, AssignerFunctionLocation.ColorAssigner, false, currentKeywords, null);
            credsMenu.AddChild(new FunctionMenuListNode(credsMenuCue1));
            var credsMenuCue2 = new SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev", AssignerRegularity.Momentary, firstUserData, 0, AssignerFunctionLocation.ColorAssigner, false, currentKeywords, null);
            credsMenu.AddChild(new FunctionMenuListNode(credsMenuCue2));


            var credsMenuCue3 = new SoftKeyFunctionMenuItem("Save Scene", "Cue Navigator Store", AssignerRegularity.Momentary, firstUserData, 0, AssignerFunctionLocation.ColorAssigner, false, currentKeywords, null);
            credsMenu.AddChild(new FunctionMenuListNode(credsMenuCue3));

            var credsMenushareUp1 = new SoftKeyFunctionMenuItem("Arm All Input Actions", "Cue Navigator EnableAllInputs", AssignerRegularity.Momentary, firstUserData, 0, AssignerFunctionLocation.ColorAssigner, false, currentKeywords, null);
            credsMenu.AddChild(new FunctionMenuListNode(credsMenushareUp1));
            var credsMenuShareDown1 = new SoftKeyFunctionMenuItem("Disarm All Input Actions", "Cue Navigator DisableAllInputs", AssignerRegularity.Momentary, firstUserData, 0, AssignerFunctionLocation.ColorAssigner, false, currentKeywords, null);
            credsMenu.AddChild(new FunctionMenuListNode(credsMenuShareDown1));
            var credsMenushareUp2 = new SoftKeyFunctionMenuItem("Arm All Output Actions", "Cue Navigator EnableAllOutputs", AssignerRegularity.Momentary, firstUserData, 0, AssignerFunctionLocation.ColorAssigner, false, currentKeywords, null);
            credsMenu.AddChild(new FunctionMenuListNode(credsMenushareUp2));
            var credsMenuShareDown2 = new SoftKeyFunctionMenuItem("Disarm All Output Actions", "Cue Navigator DisableAllOutputs", AssignerRegularity.Momentary, firstUserData, 0, AssignerFunctionLocation.ColorAssigner, false, currentKeywords, null);
            credsMenu.AddChild(new FunctionMenuListNode(credsMenuShareDown2));
            #endregion
            return credsMenu;
        }

        /// <summary>
        /// Builds the tree for queryHeader only when the cache has no entry. The root is stored
        /// before its children are added, which is harmless only because the caller holds namesSet
        /// for the whole build.
        /// </summary>
        private void ResolveEditor(MenuListsManager.EventMenuType queryHeader)
        {
            if (!previousOutput.ContainsKey(queryHeader))
            {
                var consoleFunctionsMenu = ToggleDomain("Console Functions");
                previousOutput[queryHeader] = consoleFunctionsMenu;

                // One full set of groups is appended per momentary regular. With more than one
                // regular the same submenus repeat in one flat list, differing only where an item
                // carries "user"; Tempo Link and Loudness Meters are appended once.
                bool firstRegular = true;
                foreach (int user in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Momentary))
                {
                    // True only on the first pass, so submenus gated by it are added once, however
                    // many momentary regulars exist.
                    bool addSharedMenus = firstRegular;
                    firstRegular = false;
                    var keywordStr = "Console";

                    // With legacy rehearse names, a single button takes the place of the whole
                    // Rehearse Mode submenu. It passes "Console: Rehearse" as its final text
                    // argument instead of keywordStr.
                    if (Options.Options.HasLegacyRehearseModeNames)
                    {
                        var consoleRehearseBtn = new SoftKeyFunctionMenuItem("Rehearse Mode", "GlobalRehearseMode", AssignerRegularity.Momentary, user, 0, AssignerFunctionLocation.ColorAssigner, false, null, null, $"{keywordStr}: Rehearse");
                        consoleFunctionsMenu.AddChild(new FunctionMenuListNode(consoleRehearseBtn));
                    }
                    else
                    {
                        var rehMenu = ToggleDomain("Rehearse Mode");
                        rehMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Global Reh Enabled", "RehearseMode", AssignerRegularity.Momentary, user, 0, AssignerFunctionLocation.ColorAssigner, false, keywordStr)));
                        // Eight rehearse groups, numbered 1 to 8. For group 3 the label is "Reh
                        // Group 3: " plus the monitored group name, and the function name is
                        // "Group3RehearseMode".
                        foreach (int i in Enumerable.Range(1, 8))
                        {
                            var rehGroupName = RehearseModeGroupNamesMonitor.GetRehearseModeGroupName(i, 12);
                            rehMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(string.Format("Reh Group {0}: {1}", i, rehGroupName), string.Format("Group{0}RehearseMode", i), AssignerRegularity.Momentary, user, 0, AssignerFunctionLocation.ColorAssigner, false, keywordStr)));
                        }
                        consoleFunctionsMenu.AddChild(rehMenu);
                    }


                    if (Options.Options.HasProductionAutomation)
                    {
                        var prodEnableBtn = new SoftKeyFunctionMenuItem("Production Auto Enable", "ProductionAutomationEnable", AssignerRegularity.Momentary, user, 0, AssignerFunctionLocation.ColorAssigner, false, keywordStr, null);
                        consoleFunctionsMenu.AddChild(new FunctionMenuListNode(prodEnableBtn));
                    }

                    var muteGroupMastersMenu = ToggleDomain("Mute Group Masters");
                    // Mute group master items are built from the display numbers currently
                    // visible, and each display number is translated to its internal regular
                    // through displayToReg. A display number 5 gives the label "MG Master 5" and
                    // the text "Console: MG5", while the item carries the mapped regular rather
                    // than 5.
                    var displayToReg =
                        PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MultiAssignVirtualDestMuteGrouping);
                    var muteGroupNums = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MultiAssignVirtualDestMuteGrouping);
                    foreach (int userMute in muteGroupNums)
                    {
                        int regular = displayToReg[userMute];
                        var button = new SoftKeyFunctionMenuItem("MG Master " + userMute, "MuteGroupingMasterSwitch", AssignerRegularity.Momentary, user, regular,
                            AssignerFunctionLocation.ColorAssigner, false, null, null, $"{keywordStr}: MG{userMute}"
                            );
                        muteGroupMastersMenu.AddChild(new FunctionMenuListNode(button));
                    }
                    consoleFunctionsMenu.AddChild(muteGroupMastersMenu);

                    #region Talkback Groups

                    if (Options.Options.HasTalkbackGroups)
                    {
                        var talkbackGroupsMenu = ToggleDomain("Talkback Groups");
                        // Talkback items use the MonitorModeTalkback regularity and their own
                        // group number rather than the outer momentary regular. As a result, every
                        // pass of the outer loop appends an identical Talkback Groups submenu.
                        foreach (var user2 in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MonitorModeTalkback))
                        {
                            // When no path label exists for the group, the name falls back to
                            // "Group n". For group 2 the item label then becomes "Group 2 IN".
                            var groupName = PathLabelsMonitor.GetPathLabel(AssignerRegularity.MonitorModeTalkback, user2) ?? string.Format("Group {0}",user2);
                            talkbackGroupsMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(groupName + " IN", "Momentary.TalkbackGroupIn",
                                AssignerRegularity.MonitorModeTalkback, user2, 0,
                                AssignerFunctionLocation.ColorAssigner,
                                true,
                                groupName, null, "TB IN"
                                )));
                        }
                        consoleFunctionsMenu.AddChild(talkbackGroupsMenu);
                    }



                    #endregion

                    #region Tempo Link
                    
                    // Tempo Link is offered only for event destinations and only on the first
                    // pass. One Tap Tempo item is added for every delay rack from Min to Max
                    // inclusive, and each item is addressed by its rack number.
                    if(addSharedMenus && queryHeader == MenuListsManager.EventMenuType.EventDestination)
                    {
                        var tempoLinkMenu = ToggleDomain("Tempo Link");
                        for(var rack = AssignerRegularityHelper.Min(AssignerRegularity.DelayRackDevice);
                            rack <= AssignerRegularityHelper.Max(AssignerRegularity.DelayRackDevice);
                            rack++)
                        {
                            var tapBtn = new SoftKeyFunctionMenuItem("Rack " + rack + " Tap Tempo", 
                                "TempoDelay.TapTempo", 
                                AssignerRegularity.DelayRackDevice, 
                                rack, 
                                0, 
                                AssignerFunctionLocation.ColorAssigner, false,
                                keywordStr, null);
                            tempoLinkMenu.AddChild(new FunctionMenuListNode(tapBtn));
                        }
                        consoleFunctionsMenu.AddChild(tempoLinkMenu);
                    }

                    #endregion
                    #region Loudness
                    if (addSharedMenus && Options.Options.HasLoudnessMeters)
                    {
                        var loudnessMeterControls = ToggleDomain("Loudness Meters");
                        foreach (var c in new[]
                                {
                                  new{Name = "Global Start", Function = SoftKeyFunctionName.LoudnessMeterGlobalStart},
                                  new{Name = "Global Stop", Function = SoftKeyFunctionName.LoudnessMeterGlobalStop},
                                  new{Name = "Global Reset", Function = SoftKeyFunctionName.LoudnessMeterGlobalReset}
                                })
                        {
                            // Loudness items use regular 0 and the fixed keyword "Loudness
                            // Meters". The function name is the enum member's name, taken with
                            // ToString.
                            loudnessMeterControls.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(c.Name,c.Function.ToString(),AssignerRegularity.Momentary,0,0,AssignerFunctionLocation.ColorAssigner,false,"Loudness Meters",null)));
                        }
                        consoleFunctionsMenu.AddChild(loudnessMeterControls);
                    }
                    #endregion
                    var soloMenu = ToggleDomain("Solo Setup");
                    // SIP is a plain momentary switch, while the two additive solo items share one
                    // function name and differ only in their SoloGrouping regulars, 1 and 2. None
                    // of these depends on user, so each pass adds an identical Solo Setup submenu.
                    var fnItems = new[]
                    {
                      new{Name = "SIP",Function = SoftKeyFunctionName.SoloInPlaceEnable.ToString(),Regularity = AssignerRegularity.Momentary,Regular = 0,FunctionLocation = AssignerFunctionLocation.ColorAssigner},
                      new{Name = "Additive Solo A",Function = SoftKeyFunctionName.AdditiveSolo.ToString(),Regularity = AssignerRegularity.SoloGrouping,Regular = 1,FunctionLocation = AssignerFunctionLocation.ColorAssigner },
                      new{Name = "Additive Solo B",Function = SoftKeyFunctionName.AdditiveSolo.ToString(),Regularity = AssignerRegularity.SoloGrouping, Regular = 2,FunctionLocation = AssignerFunctionLocation.ColorAssigner }
                    };
                    foreach (var solo in fnItems)
                    {
                        soloMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(solo.Name,solo.Function,solo.Regularity,solo.Regular,0,solo.FunctionLocation,false,"Solo Setup")));
                    }
                    consoleFunctionsMenu.AddChild(soloMenu);
                    // The signal switcher submenu is built by another site and is given the menu
                    // type. The redundancy submenu below is added when either redundant DSP or a
                    // backup audio server is supported.
                    if (Options.Options.HasSignalSwitchers)
                        consoleFunctionsMenu.AddChild(NodeTableToolboxSite.AttachVector(queryHeader));
                    if (Options.Options.SupportsRedundantDsp || Options.Options.SupportsBackupAudioServer)
                        consoleFunctionsMenu.AddChild(FunctionConverterToolboxSite.AttachVector());

                    #region Showfile Qload
                    if (Options.Options.HasQuickLoadShowfiles)
                    {
                        var quickLoadMenu = ToggleDomain("Showfile Load");
                        // Quick-load slots run from 1 to NumQuickLoadShowfiles inclusive. The slot
                        // number goes in the second numeric argument, while the regular stays 0.
                        for (var i = 1; i <= PRIRORA.NetworkTypes.Constants.Sizes.NumQuickLoadShowfiles; i++ )
                        {
                            quickLoadMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("QuickLoad " + i, SoftKeyFunctionName.ShowfileQuickLoad.ToString(), AssignerRegularity.Momentary, 0, i, AssignerFunctionLocation.ColorAssigner, false, "Showfile")));
                        }
                        consoleFunctionsMenu.AddChild(quickLoadMenu);
                    }
                    #endregion
                    // These three destination-only additions are not gated by addSharedMenus. Save
                    // Showfile and I/O Functions therefore repeat on every pass, while the
                    // Automation submenu differs per pass because ReduceIcon receives user.
                    if(queryHeader == MenuListsManager.EventMenuType.EventDestination)
                        {
                        var showfileBtn = new SoftKeyFunctionMenuItem("Save Showfile",SoftKeyFunctionName.ProjectSave.ToString(),AssignerRegularity.Momentary,0,0,AssignerFunctionLocation.ColorAssigner,false,keywordStr,null);
                        consoleFunctionsMenu.AddChild(new FunctionMenuListNode(showfileBtn));
                    }
                    if(queryHeader == MenuListsManager.EventMenuType.EventDestination)
                    {
                        consoleFunctionsMenu.AddChild(ReduceIcon(queryHeader, keywordStr, user));
                    }
                        if(queryHeader == MenuListsManager.EventMenuType.EventDestination)
                        {
                        //new IO function menu
                        var IOMenu = ToggleDomain("I/O Functions");
                            // Recalibrate All uses regular 0 and passes its description as the
                            // final text argument, with no keyword.
                            IOMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Recalibrate All", SoftKeyFunctionName.RecalibrateAllOwned.ToString(), AssignerRegularity.Momentary, 0, 0, AssignerFunctionLocation.ColorAssigner, false, null, null, "Recalibrate all Owned Mic Inputs")));
                            consoleFunctionsMenu.AddChild(IOMenu);
                        }


                }
            }
        }
    }
}
