/*
 * Builds and caches, per EventMenuType, a menu tree of DAW soft-key assignments for the Daw8
 * regularity. BuildCondition is the entry point: under a private lock it looks up the cached tree
 * for the requested menu type, and on a miss it calls UpdateView to build the tree once and store
 * it. UpdateView creates one "DAW" root. For each value returned by
 * AssignerRegularityHelper.AllRegulars(AssignerRegularity.Daw8) it adds a "DAW n" subtree split
 * into "Strip Master Switches" and "Master Section" groups of FunctionMenuListNode leaves. Several
 * groups and items are added only when the menu type is EventMenuType.EventDestination, so the two
 * kinds of request produce trees of different size.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Options.ViewModel;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.Miscellaneous;
using static PRIRORA.ViewModel.MenuLists.MenuListsManager;

namespace ViewModel
{
    /// <summary>
    ///     Custom dialog allocator for Routing Master Panel functionality
    ///     that allows DAW control assignments
    /// </summary>
    internal class DialogDesignerMemoryResolver : MenuItemAttributeMemoryResolver
    {
        /// <summary>
        ///     Memory cache of generated view model menus
        /// </summary>
        private readonly Dictionary<EventMenuType, MenuListNode> variableToken =
            new Dictionary<EventMenuType, MenuListNode>();

        /// <summary>
        /// Lock object guarding the cache dictionary, so that concurrent callers of BuildCondition
        /// neither read the dictionary while another writes it nor build the same tree twice.
        /// </summary>
        private readonly object activeCancel = new object();

        /// <summary>
        ///     Constructor
        /// </summary>
        public DialogDesignerMemoryResolver()
        {
        }

        /// <summary>
        ///     Creates the unique view model for the menu for this instance
        ///     of assigner under command of this machine
        /// </summary>
        /// <param name="previousKeywords">Contextual meta data to expose some menu features</param>
        /// <returns>Legacy menu list style</returns>
        public MenuListNode BuildCondition(EventMenuType previousKeywords)
        {
            // The whole check-build-store sequence runs under the lock; without it two threads
            // could both miss, each build and store a separate tree, and callers would receive
            // different instances for the same menu type.
            lock (activeCancel)
            {
                // Each menu type is built once per resolver instance; later calls return the same
                // node object, so any change a caller makes to the returned tree is seen by every
                // other caller that asks for that type.
                if (!variableToken.TryGetValue(previousKeywords, out MenuListNode rootMenu))
                {
                    // UpdateView runs while the lock is held, so other callers wait until the full
                    // tree is built.
                    rootMenu = UpdateView(previousKeywords);
                    variableToken[previousKeywords] = rootMenu;
                }
                return rootMenu;
            }
        }

        /// <summary>
        ///     Internal method that performs the script
        /// </summary>
        /// <param name="previousKeywords">Contextual meta data to expose some menu features</param>
        /// <returns>Top level menu item for this view model</returns>
        private MenuListNode UpdateView(EventMenuType previousKeywords)
        {
            // Root node "DAW", which receives one child per Daw8 regular value and is the node
            // that gets cached; DisposeBitmap, as defined in the base class, just returns a new
            // MenuListNode with the given name.
            var parameterTest = DisposeBitmap("DAW");
            // Loops over whatever AllRegulars yields for Daw8; if it yields nothing, the returned
            // "DAW" root has no children but is still cached.
            foreach (var primaryState in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Daw8))
            {
                // The label, e.g. "DAW 3" for a value 3, is the subtree name and is also passed as
                // the last argument of every SoftKeyFunctionMenuItem built in this iteration.
                var declaredProperty = $"DAW {primaryState}";
                var trailingSecondStage = DisposeBitmap(declaredProperty);
                // "Strip Master Switches" collects the Select - Assign, Global, optional Fader
                // Banks and Window groups; it is attached to the DAW node only after all of them
                // are filled.
                var unsetByComponent = DisposeBitmap("Strip Master Switches");
                var timestepRange = DisposeBitmap("Select - Assign");
                // Every leaf in this method uses the same argument pattern: display label,
                // function key string, Daw8, the current regular value, 0, Sink, false and the DAW
                // label, where only the first two vary; a new item should copy this pattern.
                timestepRange.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                timestepRange.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                timestepRange.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                timestepRange.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                timestepRange.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                timestepRange.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                timestepRange.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                timestepRange.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                unsetByComponent.AddChild(timestepRange);
                // The Global group holds two items; "Suspend" here maps to "AutoSuspend", which is
                // distinct from the "Suspend" under Status/Group that maps to "GroupSuspend", so
                // labels alone do not identify the function.
                var buffer2 = DisposeBitmap("Global");
                buffer2.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer2.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                unsetByComponent.AddChild(buffer2);
                // Destination menus only: for any other EventMenuType the Fader Banks group is
                // left out entirely rather than added empty.
                if (previousKeywords == EventMenuType.EventDestination)
                {
                    var buffer3 = DisposeBitmap("Fader Banks");
                    buffer3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown",
                        AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                    buffer3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp",
                        AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                    buffer3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown",
                        AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                    buffer3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp",
                        AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                    unsetByComponent.AddChild(buffer3);
                }
                // The Window group is added after the optional Fader Banks group, so it follows
                // Fader Banks when that group exists.
                var buffer4 = DisposeBitmap("Window");
                buffer4.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer4.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer4.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer4.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer4.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                unsetByComponent.AddChild(buffer4);
                // The switches subtree is attached once its groups are complete; the Master
                // Section is built next and attached after it.
                trailingSecondStage.AddChild(unsetByComponent);
                // The Master Section holds Keyboard Shortcuts, the optional Function Keys,
                // Status/Group and Transport Keys.
                var symbolicBlocks = DisposeBitmap("Master Section");
                var buffer5 = DisposeBitmap("Keyboard Shortcuts");
                buffer5.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer5.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                symbolicBlocks.AddChild(buffer5);
                if (previousKeywords == EventMenuType.EventDestination)
                {
                    // "F8/ESC" is the displayed label, while the function key string is just "F8".
                    var buffer6 = DisposeBitmap("Function Keys");
                    buffer6.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1",
                        AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                    buffer6.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8",
                        AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                    symbolicBlocks.AddChild(buffer6);
                }
                var buffer7 = DisposeBitmap("Status/Group");
                buffer7.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                symbolicBlocks.AddChild(buffer7);
                // Transport Keys is created for every menu type, but its RTZ and END items are
                // added first and only for destination menus, so they precede On-Line when
                // present; non-destination menus get seven transport items and destination menus
                // get nine.
                var buffer8 = DisposeBitmap("Transport Keys");
                if (previousKeywords == EventMenuType.EventDestination)
                {
                    buffer8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz",
                        AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                    buffer8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End",
                        AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                }
                buffer8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", AssignerRegularity.Daw8,
                    primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw",
                    AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", AssignerRegularity.Daw8,
                    primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", AssignerRegularity.Daw8,
                    primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                buffer8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", AssignerRegularity.Daw8,
                    primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                symbolicBlocks.AddChild(buffer8);
                trailingSecondStage.AddChild(symbolicBlocks);
                // Misc and "PRIRORA Nested Functions" are direct children of the DAW node rather
                // than of either section, and they appear only in destination menus.
                if (previousKeywords == EventMenuType.EventDestination)
                {
                    var buffer9 = DisposeBitmap("Misc");
                    buffer9.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Stop/Play",
                        "FootStopPlay", AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false,
                        declaredProperty)));
                    buffer9.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record",
                        "FootRec", AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false,
                        declaredProperty)));
                    trailingSecondStage.AddChild(buffer9);
                }
                if (previousKeywords == EventMenuType.EventDestination)
                {
                    var buffer10 = DisposeBitmap("PRIRORA Nested Functions");
                    buffer10.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next",
                        AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                    buffer10.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Previous", "Prev",
                        AssignerRegularity.Daw8, primaryState, 0, AssignerFunctionLocation.Sink, false, declaredProperty)));
                    trailingSecondStage.AddChild(buffer10);
                }
                // Per DAW value, a destination menu gets 37 leaf items (8 Select - Assign, 2
                // Global, 4 Fader Banks, 5 Window, 2 Keyboard Shortcuts, 2 Function Keys, 1
                // Status/Group, 9 Transport Keys, 2 Misc, 2 Nested), while any other menu type
                // gets 25.
                parameterTest.AddChild(trailingSecondStage);
            }
            // The root is handed back to BuildCondition, which stores it in the cache.
            return parameterTest;
        }
    }
}
