/*
 * Builds and caches, per event type, a "Path Live" menu tree of soft key functions. AttachGroup
 * looks the event type up in a dictionary under a lock and calls CopyStore only on the first
 * request for it, so each event type's tree is built once and that same instance is returned
 * afterwards. CopyStore walks three regularities, adds one submenu per index with a Tx Mode group
 * of three items, and for the event type whose value is zero it also adds a Mic Live group of four
 * items.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel {
	/// <summary>
	/// Build the path live group menu
	/// </summary>
	internal sealed class GroupCollectionGroupAttribute: PageInvokerGroupAttribute {
		/// <summary>
		/// Built trees keyed by event type. They are read and written only inside the lock on
		/// lineToken and never removed.
		/// </summary>
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> optionsCount = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
		/// <summary>
		/// Private lock object guarding optionsCount, so two threads asking for the same event type
		/// never both build a tree.
		/// </summary>
		private readonly object lineToken = new object();

		public GroupCollectionGroupAttribute() { }

		/// <summary>
		/// Request the group menu for this event type
		/// </summary>
		/// <param name="handlerCount">The event type</param>
		/// <returns>The menu</returns>
		public MenuListNode AttachGroup(MenuListsManager.EventMenuType handlerCount) {
			// Declared outside the lock so that the cached node can be returned after the lock is
			// released.
			MenuListNode retVal;

			lock (lineToken) {
				// On a miss the tree is built while the lock is still held, so other callers wait
				// until it is done, even those asking for other event types.
				if (!optionsCount.TryGetValue(handlerCount, out retVal)) {
					retVal = CopyStore(handlerCount);
					optionsCount[handlerCount] = retVal;
				}
			}

			return retVal;
		}

		private MenuListNode CopyStore(MenuListsManager.EventMenuType handlerCount) {
			MenuListNode listNode = ExtractAction("Path Live");

			var categoryMap = new Dictionary<AssignerRegularity, string> {
				{ AssignerRegularity.EventMOOSP, "Path Live Global" },
				{ AssignerRegularity.HPFSC, "Studio" },
				{ AssignerRegularity.EventCMonitor, "Control Monitor" },
			};

			foreach (var pair in categoryMap) {
				var roomRegularity = pair.Key;
				string roomName = pair.Value;
				foreach (int eventIndex in AssignerRegularityHelper.AllRegulars(roomRegularity)) {
					// The index suffix is added only when the regularity has more than one
					// instance. With one, the submenu is just "Studio"; with several, an index of
					// 2 gives "Studio 2".
					string path = roomName + (AssignerRegularityHelper.NumRegulars(roomRegularity) > 1 ? " " + eventIndex : string.Empty);
					var pathMenu = ExtractAction(path);

					var txModeMenu = ExtractAction("Tx Mode");
					// Used to build the last argument of each item, giving strings such as "Studio
					// 2: Tx Mode Rehearsal"; the eighth argument stays null in this menu.
					string extPrefix = path + ": Tx Mode ";
					var offItem = new SoftKeyFunctionMenuItem("Off", "TransmissionModeOff", roomRegularity, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, null, null, extPrefix + "Off");
					txModeMenu.AddChild(new FunctionMenuListNode(offItem));

					var rehearsalItem = new SoftKeyFunctionMenuItem("Rehearsal", "TransmissionModeRehearsal", roomRegularity, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, null, null, extPrefix + "Rehearsal");
					txModeMenu.AddChild(new FunctionMenuListNode(rehearsalItem));

					var onAirItem = new SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir", roomRegularity, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, null, null, extPrefix + "On Air");
					txModeMenu.AddChild(new FunctionMenuListNode(onAirItem));
					pathMenu.AddChild(txModeMenu);

					// Compares the enum with zero, so the Mic Live group appears only for the
					// event type whose value is 0, and every other event type gets Tx Mode alone.
					if (handlerCount == 0) {
						var micLiveMenu = ExtractAction("Mic Live");
						var micLiveItem = new SoftKeyFunctionMenuItem("Mic Live", "PathLive", roomRegularity, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, null, null, path + ": Mic Live");
						micLiveMenu.AddChild(new FunctionMenuListNode(micLiveItem));

						string liveTxPrefix = path + ": Live&Tx Mode ";
						var liveOffItem = new SoftKeyFunctionMenuItem("Live & Off", "PathLiveAndTransmissionModeOff", roomRegularity, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, null, null, liveTxPrefix + "Off");
						micLiveMenu.AddChild(new FunctionMenuListNode(liveOffItem));

						var liveRehearsalItem = new SoftKeyFunctionMenuItem("Live & Rehearsal", "PathLiveAndTransmissionModeRehearsal", roomRegularity, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, null, null, liveTxPrefix + "Rehearsal");
						micLiveMenu.AddChild(new FunctionMenuListNode(liveRehearsalItem));

						var liveOnAirItem = new SoftKeyFunctionMenuItem("Live & On Air", "PathLiveAndTransmissionModeOnAir", roomRegularity, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, null, null, liveTxPrefix + "On Air");
						micLiveMenu.AddChild(new FunctionMenuListNode(liveOnAirItem));

						pathMenu.AddChild(micLiveMenu);
					}

					listNode.AddChild(pathMenu);
				}
			}

			return listNode;
		}
	}
}
