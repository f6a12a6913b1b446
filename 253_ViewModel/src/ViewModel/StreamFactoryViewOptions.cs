/*
 * Lazily builds one "Console Functions" menu tree per event menu type and caches it, so later
 * requests for the same type get the same node. DisableIcon is the entry point: under a lock it
 * calls BuildMenu only when the type has no cached entry. BuildMenu fills the root by looping over
 * each regular from AssignerRegularityHelper.AllRegulars(AssignerRegularity.Read) and appending a
 * set of submenus on each pass. Which submenus appear depends on feature flags in Options.Options,
 * on whether the type is EventDestination, and on whether the pass is the first one.
 * BuildAutomationMenu supplies the cue navigator submenu for the event destination case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Options;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.Routing;

namespace ViewModel
{
    /// <summary>
    /// Builds and caches the console function menus for each event menu type.
    /// </summary>
    internal sealed class StreamFactoryViewOptions : XmlFileViewOptions
    {
        /// <summary>
        /// Cache of finished root nodes, one per menu type. Entries are only added, inside
        /// BuildMenu, and are never replaced or removed, so a menu reflects the options and labels
        /// that held when it was first requested.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> menus
            = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        /// <summary>
        /// Guards the cache, and the whole build that fills it. DisableIcon holds it while
        /// BuildMenu runs, so concurrent first requests for a type wait and then share one tree
        /// instead of building two.
        /// </summary>
        private readonly object menuLock                               = new object();

        public StreamFactoryViewOptions()
        {

        }

        /// <summary>
        /// Returns the cached root for the type, building it on first use. Because the lock spans
        /// both the check and the build, the dictionary lookup on return cannot miss for that type.
        /// If the build throws part way, the partly filled node stays cached, because BuildMenu
        /// stores it before adding children, and later calls return it as is.
        /// </summary>
        public MenuListNode DisableIcon(MenuListsManager.EventMenuType menuType)
        {
            lock(this.menuLock)
            {
                // First check to see if this menu has been built yet.
                if (!this.menus.ContainsKey(menuType))
                {
                    // Menu not found.
                    BuildMenu(menuType);
                }

                // Return the MenuList based on the type of MenuList requested.
                return this.menus[menuType];
            }
        }

        /// <summary>
        /// Builds the "Automation" submenu of seven soft-key items. All of them use Read
        /// regularity, the caller's regular and category, and 0 in the third numeric slot, so only
        /// the label and function name differ.
        /// </summary>
        private MenuListNode BuildAutomationMenu(MenuListsManager.EventMenuType menuType, string category, int regular)
        {
            MenuListNode menu = SaveClient("Automation");

            // The display label comes first and the function name second. For example, "Fire Next"
            // invokes "Cue Navigator Fire Next"; the remaining items follow the same pairing
            // pattern.
            var fireNext = new SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next", AssignerRegularity.Read, regular, 0, AssignerFunctionLocation.SoftKeyMenu, false, category);
            menu.AddChild(new FunctionMenuListNode(fireNext));

            var firePrev = new SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev", AssignerRegularity.Read, regular, 0, AssignerFunctionLocation.SoftKeyMenu, false, category);
            menu.AddChild(new FunctionMenuListNode(firePrev));

            var saveScene = new SoftKeyFunctionMenuItem("Save Scene", "Cue Navigator Store", AssignerRegularity.Read, regular, 0, AssignerFunctionLocation.SoftKeyMenu, false, category);
            menu.AddChild(new FunctionMenuListNode(saveScene));

            var armInputs = new SoftKeyFunctionMenuItem("Arm All Input Actions", "Cue Navigator EnableAllInputs", AssignerRegularity.Read, regular, 0, AssignerFunctionLocation.SoftKeyMenu, false, category);
            menu.AddChild(new FunctionMenuListNode(armInputs));

            var disarmInputs = new SoftKeyFunctionMenuItem("Disarm All Input Actions", "Cue Navigator DisableAllInputs", AssignerRegularity.Read, regular, 0, AssignerFunctionLocation.SoftKeyMenu, false, category);
            menu.AddChild(new FunctionMenuListNode(disarmInputs));

            var armOutputs = new SoftKeyFunctionMenuItem("Arm All Output Actions", "Cue Navigator EnableAllOutputs", AssignerRegularity.Read, regular, 0, AssignerFunctionLocation.SoftKeyMenu, false, category);
            menu.AddChild(new FunctionMenuListNode(armOutputs));

            var disarmOutputs = new SoftKeyFunctionMenuItem("Disarm All Output Actions", "Cue Navigator DisableAllOutputs", AssignerRegularity.Read, regular, 0, AssignerFunctionLocation.SoftKeyMenu, false, category);
            menu.AddChild(new FunctionMenuListNode(disarmOutputs));


            return menu;
        }

        /// <summary>
        /// Fills the cache entry for one menu type. It keeps its own existence check, so calling it
        /// for a type that is already cached does nothing. It does no locking itself and relies on
        /// DisableIcon holding menuLock.
        /// </summary>
        private void BuildMenu(MenuListsManager.EventMenuType menuType)
        {
            if (!menus.ContainsKey(menuType))
            {
                var menu = SaveClient("Console Functions");
                // The root is stored before it is populated. Children are added to this same
                // instance afterwards, so the cached entry ends up holding everything added below.
                menus[menuType] = menu;

                // Start Assigner Functions

                bool firstRegular = true;
                // Each regular appends its own group of submenus to the one root. With three
                // regulars, for example, the root receives three sets of the per-pass menus, such
                // as rehearse, mute group and solo, in order, but only one Tempo Link and one
                // Loudness Meters menu.
                foreach (var regular in
                    AssignerRegularityHelper.AllRegulars(AssignerRegularity.Read))
                {
                    // True only on the first iteration. It gates the menus that must appear once
                    // per root rather than once per regular.
                    bool addSharedMenus = firstRegular;
                    firstRegular = false;
                    var category = "Console";

                    // The legacy flag selects between a single global rehearse item and a submenu
                    // with a global item plus per-group items.
                    if (Options.Options.HasLegacyRehearseModeNames)
                    {
                        // This constructor overload passes the category text in the last position,
                        // after two nulls, and appends ": Rehearse" to it.
                        SoftKeyFunctionMenuItem rehearseItem = new SoftKeyFunctionMenuItem("Rehearse Mode",
                            "GlobalRehearseMode",
                            AssignerRegularity.Read, regular, 0, AssignerFunctionLocation.SoftKeyMenu, false, null, null,
                            category + ": Rehearse");
                        menu.AddChild(new FunctionMenuListNode(rehearseItem));
                    }
                    else
                    {
                        var rehearseMenu = SaveClient("Rehearse Mode");
                        rehearseMenu.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Global Reh Enabled", "RehearseMode",
                                AssignerRegularity.Read, regular, 0, AssignerFunctionLocation.SoftKeyMenu, false, category,
                                null)));
                        // Fixed range of eight groups, 1 to 8 inclusive. For group 3 the function
                        // name is "Group3RehearseMode" and the label is "Reh Group 3: " followed
                        // by the name the monitor returns.
                        for (int group = 1; group <= 8; ++group)
                        {
                            var groupName = RehearseModeGroupNamesMonitor.GetRehearseModeGroupName(group, 12);
                            rehearseMenu.AddChild(
                                new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                                    String.Format("Reh Group {0}: {1}", group, groupName),
                                    String.Format("Group{0}RehearseMode", group),
                                    AssignerRegularity.Read, regular, 0, AssignerFunctionLocation.SoftKeyMenu, false,
                                    category, null)));
                        }

                        menu.AddChild(rehearseMenu);
                    }

                    // Optional single item, added once per regular when the production automation
                    // option is on.
                    if (Options.Options.HasProductionAutomation)
                    {
                        var productionAutoItem =
                            new SoftKeyFunctionMenuItem("Production Auto Enable", "ProductionAutomationEnable",
                                AssignerRegularity.Read, regular, 0, AssignerFunctionLocation.SoftKeyMenu, false,
                                category, null);
                        menu.AddChild(new FunctionMenuListNode(productionAutoItem));
                    }

                    // Items are listed in the viewer's visible display order. The regular each
                    // item targets comes from the display-to-regular map, not from the display
                    // number itself.
                    var muteGroupMenu = SaveClient("Mute Group Masters");
                    var displayToRegular =
                        PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MuteGroup);
                    foreach (var displayNumber in
                        PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MuteGroup))
                    {
                        // The mute group regular is passed in the third numeric slot, while the
                        // outer loop's regular stays in the second. For display number 5 the label
                        // is "MG Master 5" and the category suffix is ": MG5".
                        var muteGroup = displayToRegular[displayNumber];
                        var masterItem =
                            new SoftKeyFunctionMenuItem("MG Master " + displayNumber, "MuteGroupingMasterSwitch",
                                AssignerRegularity.Read, regular, muteGroup, AssignerFunctionLocation.SoftKeyMenu, false, null,
                                null, category + ": MG" + displayNumber);
                        muteGroupMenu.AddChild(new FunctionMenuListNode(masterItem));
                    }

                    // Appended even when no display numbers are visible, in which case the submenu
                    // has no children.
                    menu.AddChild(muteGroupMenu);

                    if (Options.Options.HasTalkbackGroups)
                    {
                        var talkbackMenu = SaveClient("Talkback Groups");
                        // Talkback items use TalkbackGroup regularity and the group number rather
                        // than the outer regular. Each pass therefore adds an identical talkback
                        // submenu.
                        foreach (var talkbackGroup in
                            AssignerRegularityHelper.AllRegulars(AssignerRegularity.TalkbackGroup))
                        {
                            // Falls back to "Group N" only when the monitor returns null for that
                            // group. An empty label is used as it is.
                            string label = PathLabelsMonitor.GetPathLabel(
                                                    AssignerRegularity.TalkbackGroup,
                                                    talkbackGroup)
                                                ?? string.Format("Group {0}",
                                                    talkbackGroup);

                            // Momentary function with the boolean argument set to true, unlike the
                            // other items here. The resolved label is passed as the category, and
                            // "TB IN" goes in the last position.
                            talkbackMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                                label + " IN",
                                "Momentary.TalkbackGroupIn",
                                AssignerRegularity.TalkbackGroup,
                                talkbackGroup,
                                0,
                                AssignerFunctionLocation.SoftKeyMenu,
                                true,
                                label,
                                null,
                                "TB IN")));
                        }

                        menu.AddChild(talkbackMenu);
                    }

                    // Tempo link only needs to be in the event destination menu
                    if (addSharedMenus && menuType == MenuListsManager.EventMenuType.EventDestination)
                    {
                        // Added only on the first pass and only for the EventDestination menu
                        // type.
                        var tempoMenu = SaveClient("Tempo Link");

                        // Both bounds are inclusive, one item per rack. For example, rack 2 is
                        // labelled "Rack 2 Tap Tempo" and targets TempoDelay regular 2.
                        for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.TempoDelay);
                            rack <= AssignerRegularityHelper.Max(AssignerRegularity.TempoDelay);
                            ++rack)
                        {
                            var tapTempoItem =
                                new SoftKeyFunctionMenuItem("Rack " + rack + " Tap Tempo",
                                    "TempoDelay.TapTempo",
                                    AssignerRegularity.TempoDelay, rack, 0,
                                    AssignerFunctionLocation.SoftKeyMenu, false, category);
                            tempoMenu.AddChild(new FunctionMenuListNode(tapTempoItem));
                        }

                        menu.AddChild(tempoMenu);
                    }

                    if (addSharedMenus && Options.Options.HasLoudnessMeters)
                    {
                        var loudnessMenu = SaveClient("Loudness Meters");
                        // Each entry pairs a display name with a function name, read back through
                        // DisplayName and FnName below.
                        var loudnessFunctions =
                            new[]
                            {
                                new ConnectionInvokerViewOptions<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                                new ConnectionInvokerViewOptions<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                                new ConnectionInvokerViewOptions<string, string>("Global Reset", "LoudnessMeterGlobalReset"),
                            };
                        foreach (var function in loudnessFunctions)
                        {
                            // Loudness and solo items take their regular from the item table
                            // rather than the outer loop, so loudness is added on the first pass
                            // only.
                            loudnessMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                                function.DisplayName,
                                function.FnName,
                                AssignerRegularity.Read,
                                0,
                                0,
                                AssignerFunctionLocation.SoftKeyMenu,
                                false,
                                "Loudness Meters")));
                        }

                        menu.AddChild(loudnessMenu);
                    }
                    // Built on every pass with the same three items, so each regular contributes
                    // its own solo submenu.
                    var soloMenu = SaveClient("Solo Setup");
                    // Each entry carries label, function name, regularity, regular and location.
                    // Both additive solo entries invoke "AdditiveSolo" and differ only by input
                    // channel regular, 1 or 2.
                    var soloFunctions =
                        new[]
                        {
                            new SymbolTokenViewOptions<
                                string,
                                string,
                                AssignerRegularity,
                                int,
                                AssignerFunctionLocation>("SIP", "SoloInPlaceEnable", AssignerRegularity.Read, 0, AssignerFunctionLocation.SoftKeyMenu),
                            new SymbolTokenViewOptions<
                                string,
                                string,
                                AssignerRegularity,
                                int,
                                AssignerFunctionLocation>( "Additive Solo A", "AdditiveSolo", AssignerRegularity.InputChannel, 1, AssignerFunctionLocation.SoftKeyMenu),
                            new SymbolTokenViewOptions<
                                string,
                                string,
                                AssignerRegularity,
                                int,
                                AssignerFunctionLocation>( "Additive Solo B", "AdditiveSolo", AssignerRegularity.InputChannel, 2, AssignerFunctionLocation.SoftKeyMenu),
                        };
                    foreach (var function in soloFunctions)
                    {
                        soloMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                            function.DisplayName,
                            function.FnName,
                            function.Regularity,
                            function.Regular,
                            0,
                            function.FunctionLocation,
                            false,
                            "Solo Setup")));
                    }

                    menu.AddChild(soloMenu);

                    // The node returned by DockingPaneTypeViewOptions.BatchBuildTeltanex for this
                    // menu type is appended as it is.
                    if (Options.Options.HasSignalSwitchers)
                    {
                        menu.AddChild(DockingPaneTypeViewOptions.BatchBuildTeltanex(menuType));
                    }

                    // Either of the two options is enough to append the node from
                    // OptionsViewOptions.BatchBuildTeltanex.
                    if (Options.Options.SupportsRedundantDsp || Options.Options.SupportsBackupAudioServer)
                    {
                        menu.AddChild(OptionsViewOptions.BatchBuildTeltanex());
                    }

                    if (Options.Options.HasQuickLoadShowfiles)
                    {
                        var showfileMenu = SaveClient("Showfile Load");
                        // Indices run from 1 to Sizes.NumQuickLoadShowfiles inclusive. The index
                        // goes in the third numeric slot with regular 0; if the size is zero the
                        // submenu is still added, but empty.
                        for (int index = 1;
                            index <= Sizes.NumQuickLoadShowfiles;
                            ++index)
                        {
                            showfileMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                                "QuickLoad " + index,
                                "ShowfileQuickLoad",
                                AssignerRegularity.Read,
                                0,
                                index,
                                AssignerFunctionLocation.SoftKeyMenu,
                                false,
                                "Showfile")));
                        }

                        menu.AddChild(showfileMenu);
                    }

                    // This and the next two blocks share the same EventDestination test and run in
                    // this order, so Save Showfile, then Automation, then I/O Functions are
                    // appended on every pass for that type.
                    if (menuType == MenuListsManager.EventMenuType.EventDestination)
                    {
                        var saveShowfile = new SoftKeyFunctionMenuItem("Save Showfile", "ProjectSave", AssignerRegularity.Read, 0, 0,
                            AssignerFunctionLocation.SoftKeyMenu, false,
                            category);
                        menu.AddChild(new FunctionMenuListNode(saveShowfile));
                    }

                    if (menuType == MenuListsManager.EventMenuType.EventDestination)
                    {
                        // The automation submenu is rebuilt for each pass with that pass's
                        // regular.
                        menu.AddChild(BuildAutomationMenu(menuType, category, regular));
                    }

                    if (menuType == MenuListsManager.EventMenuType.EventDestination)
                    {
                        // A single recalibrate item whose descriptive text is passed in the last
                        // position.
                        MenuListNode ioMenu = SaveClient("I/O Functions");
                        ioMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Recalibrate All", "RecalibrateAllOwned", AssignerRegularity.Read, 0, 0, AssignerFunctionLocation.SoftKeyMenu, false, null, null, "Recalibrate all Owned Mic Inputs")));
                        menu.AddChild(ioMenu);
                    }
                    // End Assigner Functions

                }
            }
        }

    }
}
