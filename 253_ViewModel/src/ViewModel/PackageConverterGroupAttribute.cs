/*
 * Builds and caches, per event type, a "DAW" soft key menu tree with one submenu for each index of
 * the EventMOOSC regularity. JoinNode checks a dictionary under a lock and calls CloneGroup only
 * when no tree exists yet for that event type, then returns the stored instance to every later
 * caller. CloneGroup gives each DAW submenu a Strip Master Switches group and a Master Section
 * group, and adds further groups and items only when the event type is EventDestination. Every
 * item it creates carries the EventMOOSC regularity, the DAW index, the EventMixer location and
 * the DAW submenu's name.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel {
	/// <summary>
	/// DAW group menu for the soft key functions
	/// </summary>
	class PackageConverterGroupAttribute : PageInvokerGroupAttribute {
		/// <summary>
		/// Built trees keyed by event type, touched only inside the lock on variablePosition.
		/// Entries are never removed, so each tree lives as long as this instance does.
		/// </summary>
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> timerMap = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
		/// <summary>
		/// Lock object that serialises the lookup and the build in JoinNode.
		/// </summary>
		private readonly object variablePosition = new object();

		public PackageConverterGroupAttribute() { }

		/// <summary>
		/// Get the menu for this event type
		/// </summary>
		/// <param name="handlerCount">The event type</param>
		/// <returns>The menu</returns>
		public MenuListNode JoinNode(MenuListsManager.EventMenuType handlerCount) {
			// The whole check, build and store sequence runs under the lock, so concurrent first
			// requests for one event type build the tree only once. While one type is being built,
			// callers asking for another type also wait.
			lock (variablePosition) {
				// On a miss the tree is created and stored; on a hit nothing is built.
				if (!timerMap.TryGetValue(handlerCount, out MenuListNode ret_val)) {
					ret_val = CloneGroup(handlerCount);
					timerMap[handlerCount] = ret_val;
				}

				// The lock is released as the method returns. Callers share the cached node, so
				// any change one of them makes to it is seen by every later caller for that event
				// type.
				return ret_val;
			}
		}

		/// <summary>
		/// Create a DAW top level menu with a child menu for each DAW
		/// </summary>
		/// <param name="handlerCount">The event type</param>
		/// <returns>The menu</returns>
		private MenuListNode CloneGroup(MenuListsManager.EventMenuType handlerCount) {
			// Add a consumer menu for the DAW +

			MenuListNode listNode = ExtractAction("DAW");

			// Adds one DAW submenu per index yielded for EventMOOSC; if none are yielded, the DAW
			// node comes back with no children. Each DAW gets 34 function items for other event
			// types and 46 for EventDestination: 15 plus 19 always, plus 12 from the conditional
			// blocks.
			foreach (int eventIndex in AssignerRegularityHelper.AllRegulars(AssignerRegularity.EventMOOSC)) {
				// This name labels the submenu and is also passed to every item below as the
				// eighth argument, for example "DAW 3" for index 3.
				string simpleChildName = "DAW " + eventIndex;
				MenuListNode simpleChild = ExtractAction(simpleChildName);

				// Add a consumer menu for the Strip Master +
				MenuListNode stripMaster = ExtractAction("Strip Master Switches");

				// Add a menu to select the channel and set some functions +
				MenuListNode selectAssignMenu = ExtractAction("Select - Assign");
				// All eight Select - Assign items share the same arguments apart from the display
				// text and the function name.
				selectAssignMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				selectAssignMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				selectAssignMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				selectAssignMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				selectAssignMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				selectAssignMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				selectAssignMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				selectAssignMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				stripMaster.AddChild(selectAssignMenu);

				// Global is added for every event type, unlike Fader Banks, which follows it only
				// for EventDestination.
				MenuListNode globalMenu = ExtractAction("Global");
				globalMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				globalMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				stripMaster.AddChild(globalMenu);

				// Fader Banks sits between Global and Window, so for EventDestination the strip
				// master has four groups and otherwise three.
				if (handlerCount == MenuListsManager.EventMenuType.EventDestination) {
					MenuListNode sectionChild = ExtractAction("Fader Banks");
					sectionChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
					sectionChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
					sectionChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
					sectionChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
					stripMaster.AddChild(sectionChild);
				}

				// Window is always the last strip master group, with five items.
				MenuListNode mainSection = ExtractAction("Window");
				mainSection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				mainSection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				mainSection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				mainSection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				mainSection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));

				stripMaster.AddChild(mainSection);

				// The strip master is attached to the DAW submenu before the master section, which
				// fixes their order as children.
				simpleChild.AddChild(stripMaster);

				// Add a consumer menu for the Master Section +
				MenuListNode masterSection = ExtractAction("Master Section");

				// Keyboard Shortcuts is the first master section group for every event type.
				MenuListNode shortcutsMenu = ExtractAction("Keyboard Shortcuts");
				shortcutsMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				shortcutsMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				masterSection.AddChild(shortcutsMenu);

				// Function Keys is inserted between Keyboard Shortcuts and Status/Group only for
				// EventDestination.
				if (handlerCount == MenuListsManager.EventMenuType.EventDestination) {
					MenuListNode subChild1 = ExtractAction("Function Keys");

					subChild1.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
					subChild1.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));

					masterSection.AddChild(subChild1);
				}

				// Status/Group holds a single item whose function name is GroupSuspend, distinct
				// from AutoSuspend under Global, although both show "Suspend".
				MenuListNode subChild2 = ExtractAction("Status/Group");
				subChild2.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				masterSection.AddChild(subChild2);

				// Transport Keys is always created. Only its first two items depend on the event
				// type: for EventDestination, RTZ and END lead the list, and otherwise it starts
				// at On-Line with eight items.
				MenuListNode subChild3 = ExtractAction("Transport Keys");
				if (handlerCount == MenuListsManager.EventMenuType.EventDestination) {
					subChild3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
					subChild3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				}
				subChild3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				masterSection.AddChild(subChild3);

				// Automation Write Enable and Keypad are added for every event type, so the master
				// section ends up with six groups for EventDestination and five otherwise.
				MenuListNode subChild4 = ExtractAction("Automation Write Enable");
				subChild4.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild4.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild4.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild4.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild4.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild4.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				masterSection.AddChild(subChild4);

				MenuListNode subChild5 = ExtractAction("Keypad");
				subChild5.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				subChild5.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				masterSection.AddChild(subChild5);

				// The master section is attached only after its last group is filled, and it
				// follows the strip master inside the DAW submenu.
				simpleChild.AddChild(masterSection);

				// Misc and the nested functions group exist only for EventDestination and come
				// after the master section. This gives each DAW submenu four children there and
				// two otherwise.
				if (handlerCount == MenuListsManager.EventMenuType.EventDestination) {
					MenuListNode sectionChild = ExtractAction("Misc");
					sectionChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Stop/Play", "FootStopPlay", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
					sectionChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
					simpleChild.AddChild(sectionChild);
				}

				if (handlerCount == MenuListsManager.EventMenuType.EventDestination) {
					MenuListNode subChild6 = ExtractAction("PRIRORA Nested Functions");
					subChild6.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
					subChild6.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Previous", "Prev", AssignerRegularity.EventMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
					simpleChild.AddChild(subChild6);
				}

				// Each finished DAW submenu is attached in the order in which AllRegulars yields
				// the indices.
				listNode.AddChild(simpleChild);
			}

			// JoinNode stores this root, and CloneGroup is private with JoinNode as its only
			// caller. CloneGroup therefore runs at most once per event type for this instance.
			return listNode;
		}
	}
}
