/*
 * Builds and caches, for each event menu type, a "Console Functions" menu tree of soft-key
 * function items for Assigner controls. SaveView is the entry point: under a lock it calls
 * BuildFunctionsBranch the first time a menu type is asked for, and after that it returns the
 * stored node from functionBranches. The tree's content is fixed by the Options flags and the
 * visible port-feed display numbers as they are at that first request, so later changes to them do
 * not reach a type that is already built. BuildAutomationBranch builds a separate four-item
 * Automation node from a category and value passed in by its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    // This is a view factory for user-assignable functions used by all Assigner controls.
    internal sealed class ActivatorEventArgsActivityService : DriveActivityService
    {
        /// <summary>
        /// Keyed by menu type. Each type's node is stored once and is never replaced or removed
        /// here, so every caller asking for that type shares one instance.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> functionBranches = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        /// <summary>
        /// Guards functionBranches. BuildFunctionsBranch takes no lock of its own and depends on
        /// SaveView holding this one while it runs.
        /// </summary>
        private readonly object syncRoot = new object();

        // ------------------------------ Ctor -------------------------------
        
        public ActivatorEventArgsActivityService()
        {
            
        }

        // ------------------------------ Methods ------------------------------
        
        public MenuListNode SaveView(
            MenuListsManager.EventMenuType categoryHeader)
        {
            // The lock makes the check and the build one step, so two threads asking for the same
            // new type cannot both build it.
            lock (syncRoot)
            {
                // Process only if it is not calculated previously
                if (!functionBranches.ContainsKey(categoryHeader))
                {
                    // BuildFunctionsBranch stores the key before it adds any children, so once it
                    // returns, the indexer below finds the entry.
                    BuildFunctionsBranch(categoryHeader);
                }

                // Always return the pre-processed User Functions view
                return functionBranches[categoryHeader];
            }
        }

        // Initialize the Automation branch, which is the same for all Softkeys menus
        private MenuListNode BuildAutomationBranch(
            string category,
            int regular
            )
        {
            // The four items (Fire Cue, Fire Next, Fire Prev, Undo Fire) all use Console
            // regularity, the caller's regular as value, videoId 0, the Event location and the
            // caller's category as header.
            MenuListNode rootNode = FormatToolbox("Automation");
            SoftKeyFunctionMenuItem fireCue = new SoftKeyFunctionMenuItem("Fire Cue", "Cue Navigator Fire",
                AssignerRegularity.Console, regular, 0, AssignerFunctionLocation.Event, false, category);
            rootNode.AddChild(new FunctionMenuListNode(fireCue));
 
            SoftKeyFunctionMenuItem fireNext = new SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next",
                AssignerRegularity.Console, regular, 0, AssignerFunctionLocation.Event, false, category);
            rootNode.AddChild(new FunctionMenuListNode(fireNext));

            SoftKeyFunctionMenuItem firePrev = new SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev",
                AssignerRegularity.Console, regular, 0, AssignerFunctionLocation.Event, false, category);
            rootNode.AddChild(new FunctionMenuListNode(firePrev));

            SoftKeyFunctionMenuItem undoFire = new SoftKeyFunctionMenuItem("Undo Fire", "Cue Navigator Undo Fire",
                AssignerRegularity.Console, regular, 0, AssignerFunctionLocation.Event, false, category);
            rootNode.AddChild(new FunctionMenuListNode(undoFire));

            return rootNode;
        }

        // Copy and pre-process the incoming definition for use by an Assigner control. Done only once for each control type.
        private void BuildFunctionsBranch(MenuListsManager.EventMenuType menuType)
        {
            // This repeats SaveView's check, so calling the method again for a type that is
            // already built does nothing.
            if (!functionBranches.ContainsKey(menuType))
            {
                MenuListNode workNode = FormatToolbox("Console Functions");
                // The node is stored first and filled afterward, still under SaveView's lock, so
                // no other reader sees it while it is half built.
                functionBranches[menuType] = workNode;
                // Each console number appends its own full set of items to the same workNode. With
                // two consoles every section below appears twice, and the loudness items use value
                // 0 instead of the console number.
                foreach (int consoleNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Console))
                {
                    // This fixed prefix serves as the category header and as the start of each
                    // tooltip name.
                    string prefix = "Console";

                    // Built-in Softkeys
                    if (Options.Options.HasPerRecorderRehearseMode)
                    {
                        // New style, for systems that have per-recorderer Rehearse Mode; still need global
                        SoftKeyFunctionMenuItem rehearseItem = new SoftKeyFunctionMenuItem("Rehearse Mode", "GlobalRehearseMode",
                            AssignerRegularity.Console, value: consoleNumber, videoId: 0,
                            where: AssignerFunctionLocation.Event, tootltip: false,
                            categoryHeader: null, dispName: null, tipName: prefix + ": Rehearse");
                        // Per-recorder systems get the GlobalRehearseMode function with no
                        // category header and the tip name "Console: Rehearse".
                        workNode.AddChild(new FunctionMenuListNode(rehearseItem));
                    }
                    // The two Rehearse flags are tested independently, so when both are set, both
                    // Rehearse Mode items are added.
                    if (Options.Options.HasGlobalRecordReturnInSwitching)
                    {
                        // Old style, where Rehearse Mode is global and embedded in Recorder RING switching function
                        SoftKeyFunctionMenuItem globalRehearseItem = new SoftKeyFunctionMenuItem("Rehearse Mode", "RehearseMode",
                            AssignerRegularity.Console, value: consoleNumber, videoId: 0,
                            where: AssignerFunctionLocation.Event, tootltip: false,
                            categoryHeader: prefix);
                        workNode.AddChild(new FunctionMenuListNode(globalRehearseItem));
                    }
                    if (Options.Options.HasProductionAutomation)
                    {
                        SoftKeyFunctionMenuItem productionItem = new SoftKeyFunctionMenuItem("Production Auto Enable", "ProductionAutomationEnable",
                            AssignerRegularity.Console, value: consoleNumber, videoId: 0,
                            where: AssignerFunctionLocation.Event, tootltip: false,
                            categoryHeader: prefix);
                        workNode.AddChild(new FunctionMenuListNode(productionItem));
                    }
                    // The lookup expects every visible display number to have an entry in this
                    // map. A number without one makes the indexer below throw
                    // KeyNotFoundException.
                    Dictionary<int, int> displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.PortFeed);
                    foreach (int displayNumber in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.PortFeed))
                    {
                        int muteGroup = displayToRegular[displayNumber];
                        // The label and tip use the display number, while videoId carries the
                        // mapped regular. For example, if display 3 maps to regular 7, the item is
                        // "Mute Group 3" with videoId 7 and tip "Console: MG3".
                        SoftKeyFunctionMenuItem muteGroupItem = new SoftKeyFunctionMenuItem($"Mute Group {displayNumber}", "MuteGroupingMasterSwitch",
                            AssignerRegularity.Console, value: consoleNumber, videoId: muteGroup,
                            where: AssignerFunctionLocation.Event, tootltip: false,
                            categoryHeader: null, dispName: null, tipName: $"{prefix}: MG{displayNumber}");
                        workNode.AddChild(new FunctionMenuListNode(muteGroupItem));
                    }

                    // Append tempo link to delay functions, only to Destinations branch
                    if (menuType == MenuListsManager.EventMenuType.EventDestination)
                    {
                        // Only the EventDestination type gets this node. It holds one Tap Tempo
                        // item for each rack from the SignalProcessing Min to Max inclusive, with
                        // the rack as value, for example "Rack 3 Tap Tempo" with value 3.
                        MenuListNode tempoNode = FormatToolbox("Tempo Link");
                        for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.SignalProcessing);
                             rack <= AssignerRegularityHelper.Max(AssignerRegularity.SignalProcessing); rack++)
                        {
                            SoftKeyFunctionMenuItem tapTempoItem = new SoftKeyFunctionMenuItem($"Rack {rack} Tap Tempo", "TempoDelay.TapTempo",
                                AssignerRegularity.SignalProcessing, rack, 0,
                                AssignerFunctionLocation.Event, false, prefix);
                            tempoNode.AddChild(new FunctionMenuListNode(tapTempoItem));
                        }
                        workNode.AddChild(tempoNode);
                    }

                    // Loudness Meters
                    if (Options.Options.HasLoudnessMeters)
                    {
                        MenuListNode loudnessNode = FormatToolbox("Loudness Meters");

                        // There are three global actions: start, stop and reset. Each becomes an
                        // item with Console regularity, value 0 and the header "Loudness Meters".
                        var loudnessFunctions = new[]
                        {
                            new { DisplayName = "Global Start", FnName = "LoudnessMeterGlobalStart" },
                            new { DisplayName = "Global Stop", FnName = "LoudnessMeterGlobalStop" },
                            new { DisplayName = "Global Reset", FnName = "LoudnessMeterGlobalReset" }
                        };
                        foreach (var loudnessFunction in loudnessFunctions)
                        {
                            loudnessNode.AddChild(
                                new FunctionMenuListNode(
                                    new SoftKeyFunctionMenuItem(loudnessFunction.DisplayName, loudnessFunction.FnName, AssignerRegularity.Console, 0, 0,
                                        AssignerFunctionLocation.Event, false, "Loudness Meters")));
                        }
                        workNode.AddChild(loudnessNode);
                    }
                }
            }
        }
    }
}
