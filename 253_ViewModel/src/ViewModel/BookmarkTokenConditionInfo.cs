/*
 * Builds the "Console Functions" menu tree of soft-key function items and keeps one tree per event
 * menu type. ListGroup takes the nextHandler lock, has OpenAction build the tree for a type the
 * first time it is asked for, and then returns the same cached node on every later call.
 * OpenAction walks the Global regulars and adds items whose presence depends on Options flags, one
 * mute-group item per visible mute-group display number, and, on the first regular only, a Tempo
 * Link submenu for EventDestination menus and a Loudness Meters submenu. BatchBuildOutline builds
 * a separate "Automation" node of four cue-navigator items.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal sealed class BookmarkTokenConditionInfo : SelectionEventArgsConditionInfo
    {
        /// <summary>
        /// Cache of built trees, one per menu type, because the Tempo Link submenu appears only for
        /// EventDestination. It is read and written only while nextHandler is held.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> currentLock =
                new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();

        /// <summary>
        /// Lock that stops two threads from building the tree for the same menu type at the same
        /// time.
        /// </summary>
        private readonly object nextHandler = new object();

        public BookmarkTokenConditionInfo()
        {
        }

        /// <summary>
        /// Returns the cached node, so Options flags are read only on the first call for each type.
        /// Later changes to them do not alter a tree that is already built.
        /// </summary>
        public MenuListNode ListGroup(MenuListsManager.EventMenuType activeManager)
        {
            lock (nextHandler)
            {
                if (!currentLock.ContainsKey(activeManager))
                {
                    OpenAction(activeManager);
                }
                // OpenAction has stored the key by now, so this indexer cannot miss.
                return currentLock[activeManager];
            }
        }

        /// <summary>
        /// All four items use Global regularity with regular wrapperSet and index 0, and
        /// activeManager is passed as followsPath. Each call returns a new node.
        /// </summary>
        private MenuListNode BatchBuildOutline(string activeManager, int wrapperSet)
        {
            MenuListNode o = UnregisterRegistry("Automation");

            var d = new SoftKeyFunctionMenuItem("Fire Cue", "Cue Navigator Fire", AssignerRegularity.Global,
                                                wrapperSet, 0, AssignerFunctionLocation.RecentCalls, false,
                                                followsPath: activeManager);
            o.AddChild(new FunctionMenuListNode(d));

            var e = new SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next",
                                                AssignerRegularity.Global, wrapperSet, 0,
                                                AssignerFunctionLocation.RecentCalls, false,
                                                followsPath: activeManager);
            o.AddChild(new FunctionMenuListNode(e));

            var i = new SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev",
                                                AssignerRegularity.Global, wrapperSet, 0,
                                                AssignerFunctionLocation.RecentCalls, false,
                                                followsPath: activeManager);
            o.AddChild(new FunctionMenuListNode(i));

            var n = new SoftKeyFunctionMenuItem("Undo Fire", "Cue Navigator Undo Fire",
                                                AssignerRegularity.Global, wrapperSet, 0,
                                                AssignerFunctionLocation.RecentCalls, false,
                                                followsPath: activeManager);
            o.AddChild(new FunctionMenuListNode(n));

            return o;
        }

        private void OpenAction(MenuListsManager.EventMenuType activeManager)
        {
            // Repeats ListGroup's check, so a second call for a type that is already built leaves
            // the existing tree untouched.
            if (!currentLock.ContainsKey(activeManager))
            {
                MenuListNode d = UnregisterRegistry("Console Functions");

                // The node is cached before it is filled. Children are added to this same
                // instance, so the cached reference ends up holding the full tree.
                currentLock[activeManager] = d;

                // Every item below but Tempo Link and Loudness Meters is added again on each pass
                // of this loop. If Global had more than one regular, the same menu would hold
                // duplicate entries.
                bool firstRegular = true;
                foreach (int i in AssignerRegularity.Global.AllRegulars())
                {
                    bool addSharedMenus = firstRegular;
                    firstRegular = false;
                    // Prefix for labels, passed either as displayPrefix or as the last positional
                    // argument.
                    string n = "Console";

                    SoftKeyFunctionMenuItem o;
                    // This item and the next one both show "Rehearse Mode" but call different
                    // functions. If both Options flags are set, the menu holds two items with the
                    // same name.
                    if (Options.Options.HasPerRecorderRehearseMode)
                    {
                        o = new SoftKeyFunctionMenuItem(
                                "Rehearse Mode",
                                "GlobalRehearseMode",
                                AssignerRegularity.Global,
                                i,
                                0,
                                AssignerFunctionLocation.RecentCalls,
                                false,
                                displayPrefix: n + ": Rehearse");

                        d.AddChild(new FunctionMenuListNode(o));
                    }

                    SoftKeyFunctionMenuItem s;
                    if (Options.Options.HasGlobalRecordReturnInSwitching)
                    {
                        s = new SoftKeyFunctionMenuItem(
                                "Rehearse Mode",
                                "RehearseMode",
                                AssignerRegularity.Global,
                                i,
                                0,
                                AssignerFunctionLocation.RecentCalls,
                                false,
                                n);
                        d.AddChild(new FunctionMenuListNode(s));
                    }

                    SoftKeyFunctionMenuItem @as;
                    if (Options.Options.HasProductionAutomation)
                    {
                        @as = new SoftKeyFunctionMenuItem(
                                "Production Auto Enable",
                                "ProductionAutomationEnable",
                                AssignerRegularity.Global,
                                i,
                                0,
                                AssignerFunctionLocation.RecentCalls,
                                false,
                                n);
                        d.AddChild(new FunctionMenuListNode(@as));
                    }

                    // Maps each mute-group display number to its regular. The lookup in the loop
                    // below throws KeyNotFoundException if a visible display number is missing
                    // from this map.
                    Dictionary<int, int> bl =
                            PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayToRegular(
                                    AssignerRegularity.MuteGroup);

                    // Items follow the order of the visible display numbers. For example, display
                    // number 3 mapped to regular 7 gives the label "Mute Group 3", the prefix
                    // "Console: MG3" and the index argument 7.
                    foreach (
                            int bn in
                                    PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(
                                            AssignerRegularity.MuteGroup))
                    {
                        int bo = bl[bn];

                        // The mute-group regular is passed as the index argument, the display
                        // number is in the label. The item itself stays on the Global regularity.
                        var bp = new SoftKeyFunctionMenuItem(
                                 "Mute Group " + bn,
                                 "MuteGroupingMasterSwitch",
                                 AssignerRegularity.Global,
                                 i,
                                 bo,
                                 AssignerFunctionLocation.RecentCalls,
                                 false,
                                 displayPrefix: n + ": MG" + bn);

                        d.AddChild(new FunctionMenuListNode(bp));
                    }

                    // Adds one Tap Tempo item per effect rack, from Min to Max inclusive. For
                    // example, if Min were 1 and Max 3, it would add "Rack 1 Tap Tempo" through
                    // "Rack 3 Tap Tempo", each on EffectRack regularity with its rack number as
                    // the regular.
                    if (addSharedMenus && activeManager == MenuListsManager.EventMenuType.EventDestination)
                    {
                        MenuListNode bq = UnregisterRegistry("Tempo Link");
                        for (int br = AssignerRegularity.EffectRack.Min(); br <= AssignerRegularity.EffectRack.Max(); br++)
                        {
                            var bs = new SoftKeyFunctionMenuItem(
                                     "Rack " + br + " Tap Tempo",
                                     "TempoDelay.TapTempo",
                                     AssignerRegularity.EffectRack,
                                     br,
                                     0,
                                     AssignerFunctionLocation.RecentCalls,
                                     false,
                                     n);

                            bq.AddChild(new FunctionMenuListNode(bs));
                        }

                        d.AddChild(bq);
                    }

                    // These three items use regular 0 rather than the loop's regular i, and they
                    // take the fixed prefix "Loudness Meters" instead of n.
                    if (addSharedMenus && Options.Options.HasLoudnessMeters)
                    {
                        MenuListNode bt = UnregisterRegistry("Loudness Meters");

                        // Each PathSetConditionInfo here carries a display name and a function
                        // name for one item.
                        foreach (var bw in new[]
                        {
                            new PathSetConditionInfo<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                            new PathSetConditionInfo<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                            new PathSetConditionInfo<string, string>("Global Reset", "LoudnessMeterGlobalReset")
                        })
                        {
                            bt.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(bw.DisplayName,bw.FnName, AssignerRegularity.Global,0,0,AssignerFunctionLocation.RecentCalls,false,"Loudness Meters")));
                        }

                        d.AddChild(bt);
                    }
                }
            }
        }
    }
}
