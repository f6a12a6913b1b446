/*
 * Builds and caches, for each event menu type, a tree of soft-key function items that set
 * transmission mode, and optionally mic live, on path-live, studio and control monitor instances.
 * FindBookmark is the entry point: under a lock it returns the tree already stored for that type,
 * or builds one with BuildMenu and stores it. Each menu type is therefore built once per site
 * instance, and later callers get the same node objects. BuildMenu walks three regularity kinds
 * and creates an instance node for every index of each.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel {
	
/// <summary>
/// Caches File Event Argument Menu so we don't create new instances everytime it's accessed.
/// </summary>
	    internal sealed class FileEventArgsToolboxSite : DeviceTableToolboxSite {
	        /// <summary>
	        /// One tree per menu type. Entries are only added, never removed, so a built tree lives
	        /// as long as this site.
	        /// </summary>
	        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> menuCache
	            = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
	        /// <summary>
	        /// Guards menuCache because Dictionary does not support concurrent writers. Building
	        /// inside the lock means two threads asking for the same type cannot both build it.
	        /// </summary>
	        private readonly object cacheLock = new object();
	
	        public FileEventArgsToolboxSite()    {
	        }
	
	        public MenuListNode FindBookmark(MenuListsManager.EventMenuType queryHeader) {
	            MenuListNode wantedContext;
	            lock (cacheLock) {
	                if (!menuCache.TryGetValue(queryHeader, out wantedContext)) {
	                    wantedContext = BuildMenu(queryHeader);
	                    menuCache[queryHeader] = wantedContext;
	                }
	            }
	
	            return wantedContext;
	        }

        /// <summary>
        /// Returns a new root titled Path Live. The menu type only decides whether Mic Live
        /// submenus are added.
        /// </summary>
        private MenuListNode BuildMenu(MenuListsManager.EventMenuType queryHeader) {
            MenuListNode result = ToggleDomain("Path Live");

            // Maps each regularity kind to the text prefix used for its instance nodes and item
            // labels.
            Dictionary<AssignerRegularity, string> deviceCorrelations = new Dictionary<AssignerRegularity, string>();
            deviceCorrelations.Add(AssignerRegularity.PathLiveGlobal, "Path Live Global");
            deviceCorrelations.Add(AssignerRegularity.StudioListInstance, "Studio");
            deviceCorrelations.Add(AssignerRegularity.ControlMonitorInstance, "Control Monitor");

            foreach (var kvp in deviceCorrelations) {
                AssignerRegularity instance = kvp.Key;
                string prefix = kvp.Value;
                foreach (int index in AssignerRegularityHelper.AllRegulars(instance)) {
                    // The index is shown only when the kind has more than one instance. With three
                    // studios, index 2 gives "Studio 2", while a kind with a single instance gives
                    // the bare prefix.
                    string prepend = prefix + (AssignerRegularityHelper.NumRegulars(instance) > 1 ? " " + index : string.Empty);
                    MenuListNode instanceNode = ToggleDomain(prepend);

                    MenuListNode tx = ToggleDomain("Tx Mode");
                    // The trailing space lets each item append its mode, so the last constructor
                    // argument becomes, for example, "Studio 2: Tx Mode Rehearsal".
                    string parent_tx = prepend + ": Tx Mode ";
                    // Off = TransmissionModeOff
                    var tx_off = new SoftKeyFunctionMenuItem("Off", "TransmissionModeOff", instance, index, 0,
                        AssignerFunctionLocation.Array, false, null, null, parent_tx + "Off");
                    tx.AddChild(new FunctionMenuListNode(tx_off));
                    // Rehearsal = TransmissionModeRehearsal
                    var tx_reh = new SoftKeyFunctionMenuItem("Rehearsal", "TransmissionModeRehearsal", instance, index, 0,
                        AssignerFunctionLocation.Array, false, null, null, parent_tx + "Rehearsal");
                    tx.AddChild(new FunctionMenuListNode(tx_reh));
                    // On Air = TransmissionModeOnAir
                    var tx_on = new SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir", instance, index, 0,
                        AssignerFunctionLocation.Array, false, null, null, parent_tx + "On Air");
                    tx.AddChild(new FunctionMenuListNode(tx_on));
                    instanceNode.AddChild(tx);

	                // Only the EventManager menu type gets the Mic Live submenu; any other type
	                // yields instance nodes with Tx Mode alone.
	                if (queryHeader == MenuListsManager.EventMenuType.EventManager) {
	                    MenuListNode mic = ToggleDomain("Mic Live");
	                    var micLive = new SoftKeyFunctionMenuItem("Mic Live", "PathLive", instance, index, 0,
	                        AssignerFunctionLocation.Array, false, null, null, prepend + ": Mic Live");
	                    mic.AddChild(new FunctionMenuListNode(micLive));

	                    // Same trailing-space pattern, giving for example "Studio 2: Live&Tx Mode
	                    // On Air" for the combined live and transmission items.
	                    string parentLiveAnd = prepend + ": Live&Tx Mode ";
	                    var priveAndTxOff = new SoftKeyFunctionMenuItem("Live & Off", "PathLiveAndTransmissionModeOff", instance, index, 0,
	                        AssignerFunctionLocation.Array, false, null, null, parentLiveAnd + "Off");
                        mic.AddChild(new FunctionMenuListNode(priveAndTxOff));
                        var priveAndTxRehearsal = new SoftKeyFunctionMenuItem("Live & Rehearsal", "PathLiveAndTransmissionModeRehearsal", instance, index, 0,
	                        AssignerFunctionLocation.Array, false, null, null, parentLiveAnd + "Rehearsal");
                        mic.AddChild(new FunctionMenuListNode(priveAndTxRehearsal));
                        var priveAndTxOnAir = new SoftKeyFunctionMenuItem("Live & On Air", "PathLiveAndTransmissionModeOnAir", instance, index, 0,
	                        AssignerFunctionLocation.Array, false, null, null, parentLiveAnd + "On Air");
                        mic.AddChild(new FunctionMenuListNode(priveAndTxOnAir));
	                    instanceNode.AddChild(mic);
	                }

                    // Instance nodes go under the root in the order AllRegulars yields indexes,
                    // one kind after another.
                    result.AddChild(instanceNode);
                }

            }
            return result;
        }
    }
}
