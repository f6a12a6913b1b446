/*
 * Builds one "Console Functions" menu per event menu type and caches it. LoadDeployment is the
 * entry point: under a lock it builds the menu through BuildConsoleFunctions on the first request
 * for a type, then returns the cached node. The menu is assembled from soft-key groups, most of
 * them switched on by product options: rehearse mode, production automation, mute groups, tempo
 * link, loudness meters, solo setup and signal switchers. A few of these groups are added only on
 * the first pass over the regulars.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal sealed class DialogAttributeGroupAttribute : PageInvokerGroupAttribute
    {
        /// <summary>
        /// Cache of built menus keyed by menu type. It is read and written only while syncRoot is
        /// held, since BuildConsoleFunctions is reached only from LoadDeployment.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> menusByType;
        private readonly object syncRoot = new object();

        public DialogAttributeGroupAttribute()
            : base()
        {
            menusByType = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        }

        /// <summary>
        /// Returns the same node instance on every later call with the same menu type, so any
        /// change made to the returned tree is seen by all callers of that type.
        /// </summary>
        public MenuListNode LoadDeployment(MenuListsManager.EventMenuType menuType)
        {
            lock (syncRoot)
            {
                if (!menusByType.ContainsKey(menuType))
                {
                    BuildConsoleFunctions(menuType);
                }

                return menusByType[menuType];
            }
        }

        /// <summary>
        /// Builds an "Automation" node with four Cue Navigator items (fire, fire next, fire
        /// previous and undo fire). All four are on GlobalPortion1 and use the given regular and
        /// settings caption.
        /// </summary>
        private MenuListNode BuildAutomationNode(string settingsName, int regular)
        {
            MenuListNode node = ExtractAction("Automation");

            SoftKeyFunctionMenuItem i1 = new SoftKeyFunctionMenuItem("Fire Cue", "Cue Navigator Fire",
                AssignerRegularity.GlobalPortion1, regular, 0, AssignerFunctionLocation.Nav1Ch4Slots5To8, false,
                settingsName);
            node.AddChild(new FunctionMenuListNode(i1));

            SoftKeyFunctionMenuItem i2 = new SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next",
                AssignerRegularity.GlobalPortion1, regular, 0, AssignerFunctionLocation.Nav1Ch4Slots5To8, false,
                settingsName);
            node.AddChild(new FunctionMenuListNode(i2));

            SoftKeyFunctionMenuItem i3 = new SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev",
                AssignerRegularity.GlobalPortion1, regular, 0, AssignerFunctionLocation.Nav1Ch4Slots5To8, false,
                settingsName);
            node.AddChild(new FunctionMenuListNode(i3));

            SoftKeyFunctionMenuItem i4 = new SoftKeyFunctionMenuItem("Undo Fire", "Cue Navigator Undo Fire",
                AssignerRegularity.GlobalPortion1, regular, 0, AssignerFunctionLocation.Nav1Ch4Slots5To8, false,
                settingsName);
            node.AddChild(new FunctionMenuListNode(i4));

            return node;
        }


        /// <summary>
        /// Must be called with syncRoot held, as LoadDeployment does. The repeated key check keeps
        /// a second call for the same type from replacing a cached menu.
        /// </summary>
        private void BuildConsoleFunctions(MenuListsManager.EventMenuType menuType)
        {
            if (!menusByType.ContainsKey(menuType))
            {
                MenuListNode nodeAction = ExtractAction("Console Functions");

                // The node is cached before any children are added. If a later step throws, such
                // as a mute group lookup, the partly filled node stays cached and LoadDeployment
                // returns it from then on.
                menusByType[menuType] = nodeAction;

                // Everything below but Tempo Link and Loudness Meters is repeated for each
                // GlobalPortion1 regular and added to the same "Console Functions" node, so with
                // more than one regular the same captions appear several times, told apart only
                // by regular.
                bool firstRegular = true;
                // Each GlobalPortion1 regular adds another full set of the per-regular groups to
                // nodeAction. With no regulars the menu stays empty but is still cached.
                foreach (int numRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.GlobalPortion1))
                {
                    // True only on the first pass, so the Tempo Link and Loudness Meters groups
                    // are added once however many regulars there are.
                    bool addSharedMenus = firstRegular;
                    firstRegular = false;
                    // Settings caption prefix used by the rehearse, production automation, mute
                    // group and tempo link items of this pass.
                    string settingsString = "Console";

                    // Adds a single flat Rehearse Mode item for this regular, with the settings
                    // caption "Console: Rehearse".
                    if (Options.Options.HasPerRecorderRehearseMode)
                    {
                        SoftKeyFunctionMenuItem item_ = new SoftKeyFunctionMenuItem("Rehearse Mode",
                            "GlobalRehearseMode", AssignerRegularity.GlobalPortion1, numRegular, 0,
                            AssignerFunctionLocation.Nav1Ch4Slots5To8, false, null, null, settingsString + ": Rehearse");
                        nodeAction.AddChild(new FunctionMenuListNode(item_));
                    }

                    // Adds a separate "Rehearse Mode" submenu with five toggles (global and groups
                    // 1 to 4), built from pairs of caption and function name. It can sit beside
                    // the flat item above when both options are set.
                    if (Options.Options.HasGlobalRecordReturnInSwitching)
                    {
                        MenuListNode access = ExtractAction("Rehearse Mode");
                        foreach (RegistryLayoutGroupAttribute<string, string> elem in new RegistryLayoutGroupAttribute<string, string>[]{
                            new RegistryLayoutGroupAttribute<string, string>("Global Reh Enabled", "RehearseMode"),
                            new RegistryLayoutGroupAttribute<string, string>("Reh Group 1 Enabled", "Group1RehearseMode"),
                            new RegistryLayoutGroupAttribute<string, string>("Reh Group 2 Enabled", "Group2RehearseMode"),
                            new RegistryLayoutGroupAttribute<string, string>("Reh Group 3 Enabled", "Group3RehearseMode"),
                            new RegistryLayoutGroupAttribute<string, string>("Reh Group 4 Enabled", "Group4RehearseMode")
                        })
                        {
                            // Every toggle uses this pass's regular and the plain "Console"
                            // settings caption.
                            access.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(elem.DisplayName,
                                elem.FnName, AssignerRegularity.GlobalPortion1, numRegular, 0,
                                AssignerFunctionLocation.Nav1Ch4Slots5To8, false, settingsString)));
                        }

                        nodeAction.AddChild(access);
                    }


                    // A single enable item, added on every pass while the option is on.
                    if (Options.Options.HasProductionAutomation)
                    {
                        SoftKeyFunctionMenuItem i_i2 = new SoftKeyFunctionMenuItem("Production Auto Enable",
                            "ProductionAutomationEnable", AssignerRegularity.GlobalPortion1, numRegular, 0,
                            AssignerFunctionLocation.Nav1Ch4Slots5To8, false, settingsString);
                        nodeAction.AddChild(new FunctionMenuListNode(i_i2));
                    }


                    {
                        // Display numbers map to regulars; the display number goes into the
                        // caption and the regular into the item's second index. A display number
                        // missing from the mapper throws KeyNotFoundException.
                        Dictionary<int, int> mapper =
                            PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.PathMuteGroup);
                        // Only visible display numbers become items, in the order the viewer
                        // returns them.
                        foreach (int i in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(
                            AssignerRegularity.PathMuteGroup))
                        {
                            int trial = mapper[i];

                            // For example, display 3 mapped to regular 5 gives the caption "Mute
                            // Group 3", a second index of 5 and the settings caption "Console:
                            // MG3".
                            SoftKeyFunctionMenuItem i_ = new SoftKeyFunctionMenuItem("Mute Group " + i,
                                "MuteGroupingMasterSwitch",
                                AssignerRegularity.GlobalPortion1, numRegular, trial,
                                AssignerFunctionLocation.Nav1Ch4Slots5To8,
                                false, null, null, settingsString + ": MG" + i);
                            nodeAction.AddChild(new FunctionMenuListNode(i_));
                        }

                        // Tempo Link appears only in EventDestination menus. It holds one Tap
                        // Tempo item per PathEffectsPortion rack, with the rack as the item's
                        // regular.
                        if (addSharedMenus && menuType == MenuListsManager.EventMenuType.EventDestination)
                        {
                            MenuListNode arrow =
                                ExtractAction("Tempo Link");
                            // The rack range includes both Min and Max.
                            for (int rk = AssignerRegularityHelper.Min(AssignerRegularity.PathEffectsPortion);
                                rk <= AssignerRegularityHelper.Max(AssignerRegularity.PathEffectsPortion);
                                ++rk)
                            {
                                SoftKeyFunctionMenuItem tempoLink = new SoftKeyFunctionMenuItem("Rack " + rk + " Tap Tempo",
                                    "TempoDelay.TapTempo",
                                    AssignerRegularity.PathEffectsPortion, rk, 0,
                                    AssignerFunctionLocation.Nav1Ch4Slots5To8, false, settingsString);
                                arrow.AddChild(new FunctionMenuListNode(tempoLink));
                            }

                            nodeAction.AddChild(arrow);
                        }

                        // Loudness meter items are global: they use regular 0 instead of
                        // numRegular, and "Loudness Meters" as their settings caption.
                        if (addSharedMenus && Options.Options.HasLoudnessMeters)
                        {
                            MenuListNode loudness_meters = ExtractAction("Loudness Meters");
                            foreach (RegistryLayoutGroupAttribute<string,string> lms in new RegistryLayoutGroupAttribute<string, string>[]
                                {
                                new RegistryLayoutGroupAttribute<string, string>("Global Start",	"LoudnessMeterGlobalStart"),
                                new RegistryLayoutGroupAttribute<string, string>("Global Stop",		"LoudnessMeterGlobalStop"),
                                new RegistryLayoutGroupAttribute<string, string>("Global Reset",	"LoudnessMeterGlobalReset")
                                })
                            {
                                loudness_meters.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(lms.DisplayName,
                            lms.FnName, AssignerRegularity.GlobalPortion1, 0, 0,
                            AssignerFunctionLocation.Nav1Ch4Slots5To8, false, "Loudness Meters")));
                            }
                            nodeAction.AddChild(loudness_meters);
                        }

                        {
                            MenuListNode solo_setup =
                                ExtractAction("Solo Setup");
                            // Each entry carries its own regularity, regular and function location
                            // instead of using numRegular, so the items built on every pass are
                            // identical. The AFL entries use GlobalPortion7 and the PFL entries
                            // use GlobalPortion9, each with regulars 1 and 2.
                            foreach (ToolboxDictionaryGroupAttribute<string, string, AssignerRegularity, int, AssignerFunctionLocation> lms in new ToolboxDictionaryGroupAttribute<string, string, AssignerRegularity, int, AssignerFunctionLocation>[]
                            {
                                new ToolboxDictionaryGroupAttribute<string, string, AssignerRegularity, int, AssignerFunctionLocation>("SIP",	"SoloInPlaceEnable",          AssignerRegularity.GlobalPortion1,     0, AssignerFunctionLocation.Nav1Ch4Slots5To8),
                                new ToolboxDictionaryGroupAttribute<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive AFL 1",	 "AdditiveSolo", AssignerRegularity.GlobalPortion7,  1, AssignerFunctionLocation.Nav1Ch4Slots5To8),
                                new ToolboxDictionaryGroupAttribute<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive PFL 1",	 "AdditiveSolo", AssignerRegularity.GlobalPortion9,  1, AssignerFunctionLocation.Nav1Ch4Slots5To8),
                                new ToolboxDictionaryGroupAttribute<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive AFL 2",	 "AdditiveSolo", AssignerRegularity.GlobalPortion7,  2, AssignerFunctionLocation.Nav1Ch4Slots5To8),
                                new ToolboxDictionaryGroupAttribute<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive PFL 2",	 "AdditiveSolo", AssignerRegularity.GlobalPortion9,  2, AssignerFunctionLocation.Nav1Ch4Slots5To8),
                                new ToolboxDictionaryGroupAttribute<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Backstop PFL Enable",	            		"BackstopPflEnable",	AssignerRegularity.GlobalPortion1,	0, AssignerFunctionLocation.Nav1Ch4Slots5To8),
                                new ToolboxDictionaryGroupAttribute<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Tile PFL Switch Disable",						"DisableTilePflSwitch", AssignerRegularity.Tile,			0, AssignerFunctionLocation.Nav2Ch1Slots9To12)
                                    })
                            {
                                solo_setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(lms.DisplayName,
                            lms.FnName, lms.Regularity, lms.Regular, 0,
                            lms.FunctionLocation, false, "Solo Setup")));
                            }
                            // Solo Setup is added whatever the options are, after the
                            // option-switched groups above, so within each pass it follows them.
                            nodeAction.AddChild(solo_setup);

                            // The signal switcher branch comes from AspectScopeGroupAttribute for
                            // this menu type and is added on every pass.
                            if (Options.Options.HasSignalSwitchers)
                            {
                                nodeAction.AddChild(AspectScopeGroupAttribute.SortImage(menuType));
                            }
                        }
                    }

                } // per number regular
            }
        }
    }
}
