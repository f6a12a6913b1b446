/*
 * Builds and caches one Console Functions menu tree per EventMenuType. ExitResource checks the
 * namesList cache under a lock and calls BuildConsoleFunctions on a miss. That method stores the
 * new root node first, then fills it by looping over every Global regular and adding sections
 * chosen by console options, by the menu type and by whether this is the first regular.
 * CreateAutomationMenu supplies the Automation submenu, used only for the EventDestination type.
 * Once cached, a tree is not rebuilt, so option changes after the first request do not appear in
 * it.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using System;
using System.Collections.Generic;
using static PRIRORA.ViewModel.MenuLists.MenuListsManager;

namespace ViewModel
{
    internal sealed class SolutionResolverPartitionOptions : FileAttributePartitionOptions
    {
        /// <summary>
        /// Holds the built trees keyed by menu type. Entries are added but never removed, so each
        /// menu type is built at most once per instance.
        /// </summary>
        private readonly Dictionary<EventMenuType, MenuListNode> namesList = new Dictionary<EventMenuType, MenuListNode>();
        private readonly object syncLock = new object();

        public MenuListNode ExitResource(EventMenuType activeSession)
        {
            // Holding the lock across the check and the whole build stops two threads from
            // building the same menu type twice.
            lock (syncLock)
            {
                if (!namesList.ContainsKey(activeSession))
                {
                    BuildConsoleFunctions(activeSession);
                }
                // The entry exists here because BuildConsoleFunctions stores the root node before
                // filling it.
                return namesList[activeSession];
            }
        }

        /// <summary>
        /// Defines the Automation submenu.
        /// </summary>
        /// <param name="menuType">Menu type: event, aux, etc..</param>
        /// <param name="storeLocation">Name of parent menu</param>
        /// <param name="regular">Regular to use</param>
        /// <returns>A submenu for automation functions.</returns>
        private MenuListNode CreateAutomationMenu(EventMenuType menuType, string storeLocation, int regular)
        {
            MenuListNode automationMenu = null;
            automationMenu = DisposeAssembly("Automation");
            //Cue Navigator
            SoftKeyFunctionMenuItem fireNext = new SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next", AssignerRegularity.Global, regular, StoreLocation: storeLocation);
            automationMenu.AddChild(new FunctionMenuListNode(fireNext));
            SoftKeyFunctionMenuItem firePrev = new SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev", AssignerRegularity.Global, regular, StoreLocation: storeLocation);
            automationMenu.AddChild(new FunctionMenuListNode(firePrev));
            SoftKeyFunctionMenuItem saveScene = new SoftKeyFunctionMenuItem("Save Scene", "Cue Navigator Store", AssignerRegularity.Global, regular, StoreLocation: storeLocation);
            automationMenu.AddChild(new FunctionMenuListNode(saveScene));
            SoftKeyFunctionMenuItem armInputs = new SoftKeyFunctionMenuItem("Arm All Input Actions", "Cue Navigator EnableAllInputs", AssignerRegularity.Global, regular, StoreLocation: storeLocation);
            automationMenu.AddChild(new FunctionMenuListNode(armInputs));
            SoftKeyFunctionMenuItem disarmInputs = new SoftKeyFunctionMenuItem("Disarm All Input Actions", "Cue Navigator DisableAllInputs", AssignerRegularity.Global, regular, StoreLocation: storeLocation);
            automationMenu.AddChild(new FunctionMenuListNode(disarmInputs));
            SoftKeyFunctionMenuItem armOutputs = new SoftKeyFunctionMenuItem("Arm All Output Actions", "Cue Navigator EnableAllOutputs", AssignerRegularity.Global, regular, StoreLocation: storeLocation);
            automationMenu.AddChild(new FunctionMenuListNode(armOutputs));
            SoftKeyFunctionMenuItem disarmOutputs = new SoftKeyFunctionMenuItem("Disarm All Output Actions", "Cue Navigator DisableAllOutputs", AssignerRegularity.Global, regular, StoreLocation: storeLocation);
            automationMenu.AddChild(new FunctionMenuListNode(disarmOutputs));

            return automationMenu;
        }

        private void BuildConsoleFunctions(EventMenuType menuType)
        {
            // This check repeats the one in ExitResource, so the method adds nothing when the type
            // is already cached.
            if (!namesList.ContainsKey(menuType))
            {
                MenuListNode consoleFunctions = DisposeAssembly("Console Functions");
                // The root is stored before it is filled. If a step below throws, the partly
                // filled node stays cached and ExitResource returns it from then on.
                namesList[menuType] = consoleFunctions;

                // Every section below but Tempo Link and Loudness Meters is added once for each
                // Global regular. With several regulars, the same headings repeat within one
                // Console Functions node.
                bool firstRegular = true;
                // If the Global regularity has no regulars, the loop body never runs and the
                // cached node gets none of these sections.
                foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Global))
                {
                    // This is true only on the first pass, so the sections it guards are added
                    // once however many regulars there are.
                    bool addSharedMenus = firstRegular;
                    firstRegular = false;
                    string storeLocation = "Console";
                    
                    if (Options.Options.HasPerRecorderRehearseMode)
                    {
                        // This item takes a dialogue text, Console: Rehearse, instead of a store
                        // location.
                        SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Rehearse Mode", "GlobalRehearseMode", AssignerRegularity.Global, regular, TriggerDialogueDictionary: storeLocation + ": Rehearse");
                        consoleFunctions.AddChild(new FunctionMenuListNode(item));
                    }

                    if (Options.Options.HasGlobalRecordReturnInSwitching)
                    {
                        MenuListNode rehearseModes = DisposeAssembly("Rehearse Mode");
                        // Each pair gives a display name and a function name, and all five items
                        // use the Global regularity with the current regular.
                        foreach (PluginScopePartitionOptions<string, string> fnName in new[]
                        {
    new PluginScopePartitionOptions<string, string>("Global Reh Enabled", "RehearseMode"),
    new PluginScopePartitionOptions<string, string>("Reh Group 1 Enabled", "Group1RehearseMode"),
    new PluginScopePartitionOptions<string, string>("Reh Group 2 Enabled", "Group2RehearseMode"),
    new PluginScopePartitionOptions<string, string>("Reh Group 3 Enabled", "Group3RehearseMode"),
    new PluginScopePartitionOptions<string, string>("Reh Group 4 Enabled", "Group4RehearseMode"),
}
                        )
                        {
                            rehearseModes.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(fnName.DisplayName, fnName.FnName, AssignerRegularity.Global, regular, StoreLocation: storeLocation)));
                        }
                        consoleFunctions.AddChild(rehearseModes);
                    }

                    if (Options.Options.HasProductionAutomation)
                    {
                        SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Production Auto Enable", "ProductionAutomationEnable", AssignerRegularity.Global, regular, StoreLocation: storeLocation);
                        consoleFunctions.AddChild(new FunctionMenuListNode(item));
                    }

                    //  Mute group master channels
                    {
                        MenuListNode muteGroupMasters = DisposeAssembly("Mute Group Masters");

                        // Each visible display number is used both in the label and as the index
                        // into displays, which gives the mute group regular. Display 3 mapped to 7
                        // yields MG Master 3, dialogue Console: MG3, and 7 after the Global
                        // regular.
                        var displays = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MuteGroups);
                        foreach (int i in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MuteGroups))
                        {
                            int muteGroupRegular = displays[i];
                            SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("MG Master " + i, "MuteGroupingMasterSwitch", AssignerRegularity.Global, regular, muteGroupRegular, TriggerDialogueDictionary: storeLocation + ": MG" + i);
                            muteGroupMasters.AddChild(new FunctionMenuListNode(item));
                        }
                        consoleFunctions.AddChild(muteGroupMasters);

                        if (Options.Options.HasTalkbackGroups)
                        {
                            // Talkback groups
                            MenuListNode talkbackGroups = DisposeAssembly("Talkback Groups");
                            // Talkback items use the TalkbackDestination regularity with their own
                            // regular rather than the loop's Global regular, so an identical group
                            // list is added on every pass.
                            foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.TalkbackDestination))
                            {
                                // When GetPathLabel returns null, the label falls back to Group
                                // and the number, so regular 4 without a label yields Group 4 IN
                                // stored under Group 4.
                                var label = PathLabelsMonitor.GetPathLabel(AssignerRegularity.TalkbackDestination, i) ?? $"Group {i}";
                                talkbackGroups.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(label + " IN", "Momentary.TalkbackGroupIn", AssignerRegularity.TalkbackDestination, i, 0, AssignerFunctionLocation.Console, true, StoreLocation: label, TriggerDialogueDictionary: "TB IN")));
                            }
                            consoleFunctions.AddChild(talkbackGroups);
                        }

                        // This section is added once, on the first regular, and only for the
                        // EventDestination menu type.
                        if (addSharedMenus && menuType == EventMenuType.EventDestination)
                        {
                            // Perform Tempo connection to routers
                            MenuListNode tempoLink = DisposeAssembly("Tempo Link");
                            // The loop runs from Min to Max inclusive, one item per router
                            // instance; instances 1 to 4 give Rack 1 Tap Tempo through Rack 4 Tap
                            // Tempo.
                            for (int i = AssignerRegularityHelper.Min(AssignerRegularity.RouterInstance); i <= AssignerRegularityHelper.Max(AssignerRegularity.RouterInstance); ++i)
                            {
                                SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Rack " + i + " Tap Tempo", "TempoDelay.TapTempo", AssignerRegularity.RouterInstance, i, StoreLocation: storeLocation);
                                tempoLink.AddChild(new FunctionMenuListNode(item));
                            }
                            consoleFunctions.AddChild(tempoLink);
                        }

                        if (addSharedMenus && Options.Options.HasLoudnessMeters)
                        {
                            //  Loudness Meters
                            MenuListNode loudnessMeters = DisposeAssembly("Loudness Meters");
                            foreach (PluginScopePartitionOptions<string, string> fnName in new[]
                            {
    new PluginScopePartitionOptions<string, string>("Global Start", "LoudnessMeterGlobalStart"),
    new PluginScopePartitionOptions<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
    new PluginScopePartitionOptions<string, string>("Global Reset", "LoudnessMeterGlobalReset"),

}
                            )
                            {
                                // These items are created without a regular argument, unlike the
                                // Global items above, and the section is added only on the first
                                // regular.
                                loudnessMeters.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(fnName.DisplayName, fnName.FnName, AssignerRegularity.Global, StoreLocation: "Loudness Meters")));
                            }
                            consoleFunctions.AddChild(loudnessMeters);
                        }

                        //Solo Configuration
                        MenuListNode soloSetup = DisposeAssembly("Solo Setup");
                        // Each tuple carries its own regularity, regular and location, so these
                        // items ignore the loop's regular. SIP uses regular 0 and the two additive
                        // solo items use regulars 1 and 2.
                        foreach (var fnName in new[]
                        {
    new StoreStackPartitionOptions<string, string, AssignerRegularity, int, AssignerFunctionLocation>("SIP", "SoloInPlaceEnable", AssignerRegularity.Global, 0, AssignerFunctionLocation.Console),
    new StoreStackPartitionOptions<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive Solo A", "AdditiveSolo", AssignerRegularity.AssignableSoloA, 1, AssignerFunctionLocation.Console),
    new StoreStackPartitionOptions<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive Solo B", "AdditiveSolo", AssignerRegularity.AssignableSoloA, 2, AssignerFunctionLocation.Console),
}
                        )
                        {
                            soloSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(fnName.DisplayName, fnName.FnName, fnName.Regularity, fnName.Regular, 0, fnName.FunctionLocation, false, StoreLocation: "Solo Setup")));
                        }

                        consoleFunctions.AddChild(soloSetup);

                        // Signal Switchers
                        if (Options.Options.HasSignalSwitchers)
                        {
                            // The node returned for this menu type is added again on each pass of
                            // the loop.
                            consoleFunctions.AddChild(SolutionStreamPartitionOptions.NavigateTextFile(menuType));
                        }

                        // Redundancy switching
                        if (Options.Options.SupportsRedundantDsp || Options.Options.SupportsBackupAudioServer)
                        {
                            // Either redundancy option on its own is enough to add this submenu.
                            consoleFunctions.AddChild(DialogDictionaryPartitionOptions.NavigateTextFile());
                        }

                        // Showfile load
                        if (Options.Options.HasQuickLoadShowfiles)
                        {
                            MenuListNode showFileLoad = DisposeAssembly("Showfile Load");
                            // The loop runs from 1 to NumQuickLoadShowfiles inclusive, passing
                            // regular 0 and the showfile number after it; a size of 4 gives
                            // QuickLoad 1 to QuickLoad 4.
                            for (int i = 1; i <= Constants.Sizes.NumQuickLoadShowfiles; i++)
                            {
                                showFileLoad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("QuickLoad " + i, "ShowfileQuickLoad", AssignerRegularity.Global, 0, i, StoreLocation: "Showfile")));
                            }
                            consoleFunctions.AddChild(showFileLoad);
                        }

                        // This block and the two after it depend only on the menu type, not on the
                        // first-regular flag, so for EventDestination they repeat once per Global
                        // regular.
                        if (menuType == EventMenuType.EventDestination)
                        {
                            // Showfile save
                            SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Save Showfile", "ProjectSave", AssignerRegularity.Global, StoreLocation: storeLocation);
                            consoleFunctions.AddChild(new FunctionMenuListNode(item));
                        }

                        if (menuType == EventMenuType.EventDestination)
                        {
                            // Automation
                            consoleFunctions.AddChild(CreateAutomationMenu(menuType, storeLocation, regular));
                        }

                        if (menuType == EventMenuType.EventDestination)
                        {
                            // Recalibrate all mics
                            MenuListNode ioFunctions = DisposeAssembly("IO Functions");
                            // Recalibrate All passes no regular and sets only a dialogue text, so
                            // this item is identical on every pass.
                            ioFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Recalibrate All", "RecalibrateAllOwned", AssignerRegularity.Global, TriggerDialogueDictionary: "Recalibrate all owned Mic inputs")));
                            consoleFunctions.AddChild(ioFunctions);
                        }
                    }
                }
            }
        }
    }
}
