/*
 * Builds a "Signal Switchers" branch with one submenu for each value of
 * PerSignalSwitcher.AllRegulars. Each submenu holds a single "Input B" item. The method is static
 * and keeps no cache, so every call builds and returns a new tree.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    class SignalSwitchersMenuList : PathSettingsDatabaseEditor
    {
        public SignalSwitchersMenuList()
        {
        }

        public static MenuListNode GetSignalSwitchersBranch(MenuListsManager.EventMenuType outputID)
        {
            MenuListNode remoteFunctionsMenu = IncreaseAssembly("Signal Switchers");

            foreach (int signalSwitcher in AssignerRegularity.PerSignalSwitcher.AllRegulars())
            {
                // For example, switcher 3 gives the submenu title "Signal Switcher 3".
                string lineName = "Signal Switcher " + signalSwitcher;
                MenuListNode remoteFunctionsMenu2 = IncreaseAssembly(lineName);

                // The item is tied to this switcher through the PerSignalSwitcher regularity and
                // the switcher number, and it receives the submenu title as its last argument.
                var remoteFunctionMenuItem = new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB", AssignerRegularity.PerSignalSwitcher, signalSwitcher, 0, AssignerFunctionLocation.AudioServer, false, lineName);
                remoteFunctionsMenu2.AddChild(new FunctionMenuListNode(remoteFunctionMenuItem));

                remoteFunctionsMenu.AddChild(remoteFunctionsMenu2);
            }
            return remoteFunctionsMenu;
        }
    }
}
