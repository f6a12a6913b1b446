using PRIRORA.UIFramework;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel {
	/// <summary>
	/// Signal switcher group menu
	/// </summary>
	internal class AspectScopeGroupAttribute: PageInvokerGroupAttribute {

		public AspectScopeGroupAttribute() { }

		/// <summary>
		/// Create the signal switcher menu with an Input B function for each switcher
		/// </summary>
		/// <param name="handlerCount">The event type</param>
		/// <returns>The menu</returns>
		public static MenuListNode SortImage(MenuListsManager.EventMenuType handlerCount) {
			// Add a consumer menu for the Signal Selector
			MenuListNode listNode = ExtractAction("Signal Switchers");

			foreach (int eventIndex in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SignalSelectorsMOOSC)) {
				// The switcher name, e.g. "Signal Switcher 3", is both the submenu text and the
				// label passed to its item.
				string simpleChildName = "Signal Switcher " + eventIndex;
				MenuListNode simpleChild = ExtractAction(simpleChildName);
				simpleChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB", AssignerRegularity.SignalSelectorsMOOSC, eventIndex, 0, AssignerFunctionLocation.EventMixer, false, simpleChildName, null, null)));
				listNode.AddChild(simpleChild);
			}

			return listNode;
		}
	}
}
