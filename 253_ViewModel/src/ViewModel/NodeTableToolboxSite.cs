/*
 * Builds a Signal Switchers menu with one child node per signal switcher index, each holding a
 * single Input B item bound to that index.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel {
    internal class NodeTableToolboxSite : DeviceTableToolboxSite {
        public static MenuListNode AttachVector(MenuListsManager.EventMenuType queryHeader) {
            MenuListNode signalSwitcherFunctions = ToggleDomain("Signal Switchers");

            foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SignalSwitcherInstance)) {
                // The index is always appended here, even when there is only one switcher. The
                // same text also goes to the item as its source argument.
                string signalSwitcherSource = "Signal Switcher " + index;
                MenuListNode signalSwitchNode = ToggleDomain(signalSwitcherSource);
                signalSwitchNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB", AssignerRegularity.SignalSwitcherInstance, index, 0,
                    AssignerFunctionLocation.Array, false, signalSwitcherSource)));
                signalSwitcherFunctions.AddChild(signalSwitchNode);
            }

            return signalSwitcherFunctions;
        }
    }
}
