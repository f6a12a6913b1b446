/*
 * Builds and caches DAW soft-key function menus, one tree per EventMenuType. BuildAddin is the
 * entry point: under a lock it returns the cached tree for the requested type, or calls Asign to
 * build it and stores the result. Asign creates a "DAW" node with one child per DAW regular. Each
 * child holds "Strip Master Switches" and "Master Section" groups, and EventDestination adds more
 * groups and items. Every item is built with the Daw regularity, that DAW's number, 0,
 * ControllerDirectAccess, false and the DAW's folder name, so entries differ only by label,
 * function name and DAW.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists.MenuListsManager;

namespace ViewModel
{
    /// <summary>
    /// Holds no state other than the per-type cache and its lock.
    /// </summary>
    internal class BitmapProviderActivityService : DriveActivityService
    {
        /// <summary>
        /// Cache of finished trees keyed by menu type. Each entry is written once, inside the lock
        /// in BuildAddin.
        /// </summary>
        private readonly Dictionary<EventMenuType, MenuListNode> root = new Dictionary<EventMenuType, MenuListNode>();

        /// <summary>
        /// Guards the cache. Lookup and insert both happen under it because Dictionary does not
        /// support concurrent reads and writes.
        /// </summary>
        private readonly object syncRoot = new object();

        public BitmapProviderActivityService()
        {
        }

        /// <summary>
        /// The first call for a type builds the tree; later calls return the same node instance.
        /// Two EventDestination calls therefore run Asign once, and every caller shares one tree,
        /// so a change one caller makes is seen by all.
        /// </summary>
        public MenuListNode BuildAddin(EventMenuType categoryHeader)
        {
            lock (syncRoot)
            {
                MenuListNode ret;
                if (!root.TryGetValue(categoryHeader, out ret))
                {
                    ret = Asign(categoryHeader);
                    // The key was just found absent while holding the lock, so the indexer cannot
                    // overwrite another thread's entry.
                    root[categoryHeader] = ret;
                }
                return ret;
            }
        }

        /// <summary>
        /// Builds a new tree on every call; only BuildAddin caches it. The local named root hides
        /// the cache field, so inside this method root means the new node.
        /// </summary>
        private MenuListNode Asign(EventMenuType categoryHeader)
        {
            // If AllRegulars yields nothing for Daw, this node is returned with no children.
            var root = FormatToolbox("DAW");

            // One subtree per value yielded for the Daw regularity, cast to int.
            foreach (int daw in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Daw))
            {
                // DAW 2 gives "DAW 2". This string names the subtree and is also the last argument
                // of every item under it.
                string dawDir = "DAW " + daw;

                var dawRoot = FormatToolbox(dawDir);

                // Groups the Select - Assign, Global, Window and, for EventDestination only, Fader
                // Banks entries, in the order they are added.
                var dawsection = FormatToolbox("Strip Master Switches");

                var select = FormatToolbox("Select - Assign");
                // The first two arguments are the visible label and the function name; only these
                // and daw vary between items in this method.
                select.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                select.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                select.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                select.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                select.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                select.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                select.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                select.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                dawsection.AddChild(select);

                var global = FormatToolbox("Global");
                // The label "Suspend" appears again under Status/Group with the function name
                // "GroupSuspend", so the label alone does not identify the function.
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                dawsection.AddChild(global);

                // Fader Banks exists only for EventDestination and is inserted after Global and
                // before Window.
                if (categoryHeader == EventMenuType.EventDestination)
                {
                    var banks = FormatToolbox("Fader Banks");
                    banks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                    banks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                    banks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                    banks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                    dawsection.AddChild(banks);
                }

                // Window is added for every menu type.
                var win = FormatToolbox("Window");
                win.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                win.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                win.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                win.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                win.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                dawsection.AddChild(win);

                dawRoot.AddChild(dawsection);

                // Holds Keyboard Shortcuts, Function Keys (EventDestination only), Status/Group
                // and Transport Keys, in that order.
                var master = FormatToolbox("Master Section");

                var keysh = FormatToolbox("Keyboard Shortcuts");
                keysh.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                keysh.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                master.AddChild(keysh);

                // Function Keys with F1 and F8/ESC is added only for EventDestination.
                if (categoryHeader == EventMenuType.EventDestination)
                {
                    var fn = FormatToolbox("Function Keys");
                    fn.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                    fn.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                    master.AddChild(fn);
                }

                var status = FormatToolbox("Status/Group");
                status.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                master.AddChild(status);

                // The node is created for every type, but RTZ and END are added first and only for
                // EventDestination. Destination menus list 10 transport keys starting with RTZ;
                // others list 8 starting with On-Line.
                var trans = FormatToolbox("Transport Keys");
                if (categoryHeader == EventMenuType.EventDestination)
                {
                    trans.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                    trans.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                }
                trans.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                trans.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                trans.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                trans.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                trans.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                trans.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                trans.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                trans.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                master.AddChild(trans);

                dawRoot.AddChild(master);

                // Misc is appended after Master Section.
                if (categoryHeader == EventMenuType.EventDestination)
                {
                    var mis = FormatToolbox("Misc");
                    mis.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Stop/Play", "FootStopPlay", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                    mis.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                    dawRoot.AddChild(mis);
                }

                // A separate check with the same condition, so Nested Functions always follows
                // Misc. Per DAW, EventDestination yields 38 items (19 strip, 15 master, 2 misc, 2
                // nested) and other types yield 26 (15 strip, 11 master).
                if (categoryHeader == EventMenuType.EventDestination)
                {
                    var nest = FormatToolbox("PRIRORA Nested Functions");
                    nest.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                    nest.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Previous", "Prev", AssignerRegularity.Daw, daw, 0, AssignerFunctionLocation.ControllerDirectAccess, false, dawDir)));
                    dawRoot.AddChild(nest);
                }

                // Each DAW subtree is appended in the order AllRegulars yields the numbers.
                root.AddChild(dawRoot);
            }

            return root;
        }
    }
}
