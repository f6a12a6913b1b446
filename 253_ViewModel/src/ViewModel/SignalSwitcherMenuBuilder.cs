using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Builds one folder per signal switcher, each holding a single Input B key.
    /// </summary>
    internal class SignalSwitcherMenuBuilder : MenuBuilder
    {
        public SignalSwitcherMenuBuilder()
        {
        }

        public static MenuListNode BuildMenu(MenuListsManager.EventMenuType menuType)
        {
            MenuListNode segMenu = CreateFolder("Signal Switchers");

            // menuType is not consulted, so every menu type receives the same tree.
            foreach (var i in AssignerRegularity.SignalSwitcher.AllRegulars())
            {
                string segOrderText = "Signal Switcher " + i;
                MenuListNode index = CreateFolder(segOrderText);
                 // The folder text doubles as the interaction description, e.g. "Signal Switcher
                 // 3".
                 index.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Input B"
                     , "SignalSwitcherInputB", AssignerRegularity.SignalSwitcher, i
                    , 0, AssignerFunctionLocation.MainPanel, false, segOrderText)));
                segMenu.AddChild(index);
            }

            return (segMenu);
        }

    }
}
