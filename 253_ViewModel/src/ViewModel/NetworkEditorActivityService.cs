/*
 * Builds and caches "Path Live" soft-key menus, one tree per EventMenuType. PrintToolbar returns
 * the cached tree under a lock and calls AttachOutline only when the type has no entry yet.
 * AttachOutline walks three regularities, each paired with a display prefix, and adds a node for
 * every regular of each. Each node holds a Tx Mode group, and for EventSource a Mic Live group.
 * Each item carries a descriptive string built from the node name.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.MenuLists.MenuListsManager;

namespace ViewModel
{
    internal sealed class NetworkEditorActivityService : DriveActivityService
    {
        /// <summary>
        /// Cache of finished trees keyed by menu type; it is written only under the lock.
        /// </summary>
        private readonly Dictionary<EventMenuType, MenuListNode> root = new Dictionary<EventMenuType, MenuListNode>();

        /// <summary>
        /// Makes the lookup and insert in PrintToolbar happen together, so one type's tree is built
        /// once even under concurrent calls.
        /// </summary>
        private readonly object syncRoot = new object();

        public NetworkEditorActivityService()
        {
        }

        /// <summary>
        /// Returns the same instance on every call for a given type, so callers share it.
        /// </summary>
        public MenuListNode PrintToolbar(EventMenuType categoryHeader)
        {
            lock (syncRoot)
            {
                MenuListNode ret;
                if(!root.TryGetValue(categoryHeader, out ret))
                {
                    ret = AttachOutline(categoryHeader);
                    root[categoryHeader] = ret;
                }
                return ret;
            }
        }

        private MenuListNode AttachOutline(EventMenuType categoryHeader)
        {
            // The local root hides the cache field for the rest of this method.
            MenuListNode root = FormatToolbox("Path Live");

            Dictionary<AssignerRegularity, string> regularities = new Dictionary<AssignerRegularity, string>();
            // The value is the folder prefix for that regularity; the tree lists the regularities
            // in the order this dictionary enumerates them.
            regularities.Add(AssignerRegularity.UserAssignables, "Path Live Global");
            regularities.Add(AssignerRegularity.StudioConsoles, "Studio");
            regularities.Add(AssignerRegularity.ControlRooms, "Control Monitor");

            foreach (var pair in regularities)
            {
                AssignerRegularity regularity = pair.Key;
                string dirPrefix = pair.Value;

                foreach (var regular in regularity.AllRegulars())
                {
                    // The number is appended only when the regularity has more than one regular.
                    // With several studio regulars, regular 2 gives "Studio 2"; with exactly one,
                    // the name is just "Studio".
                    string dir = dirPrefix + (regularity.NumRegulars() > 1 ? " " + regular : string.Empty);
                    var r = FormatToolbox(dir);

                    var txMode = FormatToolbox("Tx Mode");
                    // Gives descriptive strings such as "Studio 2: Tx Mode Off" once a mode name
                    // is appended.
                    string dir2 = dir + ": Tx Mode ";

                    // Uses the longer constructor with two null arguments and the descriptive
                    // string last; no folder-name argument is passed here.
                    var txOff = new SoftKeyFunctionMenuItem("Off", "TransmissionModeOff", regularity, regular, 0, AssignerFunctionLocation.ControllerDirectAccess, false, null, null, dir2 + "Off");
                    txMode.AddChild(new FunctionMenuListNode(txOff));
                    var txReh = new SoftKeyFunctionMenuItem("Rehearsal", "TransmissionModeRehearsal", regularity, regular, 0, AssignerFunctionLocation.ControllerDirectAccess, false, null, null, dir2 + "Rehearsal");
                    txMode.AddChild(new FunctionMenuListNode(txReh));
                    var txOn = new SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir", regularity, regular, 0, AssignerFunctionLocation.ControllerDirectAccess, false, null, null, dir2 + "On Air");
                    txMode.AddChild(new FunctionMenuListNode(txOn));

                    r.AddChild(txMode);

                    // The Mic Live group is added only for EventSource, which gives 7 items per
                    // regular; other types get only the 3 Tx Mode items.
                    if (categoryHeader == EventMenuType.EventSource)
                    {
                        var live = FormatToolbox("Mic Live");

                        var l = new SoftKeyFunctionMenuItem("Mic Live", "PathLive", regularity, regular, 0, AssignerFunctionLocation.ControllerDirectAccess, false, null, null, dir + ": Mic Live");
                        live.AddChild(new FunctionMenuListNode(l));
                        
                        // This prefix has no spaces around the ampersand, giving "Studio 2:
                        // Live&Tx Mode On Air", unlike the item labels such as "Live & On Air".
                        var dir1 = dir + ": Live&Tx Mode ";

                        var liveoff = new SoftKeyFunctionMenuItem("Live & Off", "PathLiveAndTransmissionModeOff", regularity, regular, 0, AssignerFunctionLocation.ControllerDirectAccess, false, null, null, dir1 + "Off");
                        live.AddChild(new FunctionMenuListNode(liveoff));
                        var livereh = new SoftKeyFunctionMenuItem("Live & Rehearsal", "PathLiveAndTransmissionModeRehearsal", regularity, regular, 0, AssignerFunctionLocation.ControllerDirectAccess, false, null, null, dir1 + "Rehearsal");
                        live.AddChild(new FunctionMenuListNode(livereh));
                        var liveon = new SoftKeyFunctionMenuItem("Live & On Air", "PathLiveAndTransmissionModeOnAir", regularity, regular, 0, AssignerFunctionLocation.ControllerDirectAccess, false, null, null, dir1 + "On Air");
                        live.AddChild(new FunctionMenuListNode(liveon));
                        r.AddChild(live);
                    }

                    // Regular nodes are appended in the order AllRegulars yields them, grouped by
                    // regularity.
                    root.AddChild(r);
                }
            }

            return root;
        }
    }
}
