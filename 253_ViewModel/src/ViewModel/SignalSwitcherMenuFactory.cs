/*
 * Builds the Signal Switchers menu afresh on each call, with one child node per PerSignalSwitcher
 * regular and one Input B item in each child.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Represents the factory for generating dynamic menus for signal switchers
    /// </summary>
    internal class SignalSwitcherMenuFactory : FileAttributePartitionOptions
    {
        public static MenuListNode GetSignalSwitchersBranch()
        {
            var signalSwitchers = DisposeAssembly("Signal Switchers");

            foreach (var index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerSignalSwitcher))
            {
                // The same text labels the child node and is passed last to the item; for index 2
                // both read Signal Switcher 2, and the item also uses 2 as its regular.
                var signalSwitcherNumber = "Signal Switcher " + index;
                var signalSwitcher = DisposeAssembly(signalSwitcherNumber);

                signalSwitcher.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB", AssignerRegularity.PerSignalSwitcher, index, 0, AssignerFunctionLocation.AudioServer, false, signalSwitcherNumber)));

                signalSwitchers.AddChild(signalSwitcher);
            }

            return signalSwitchers;
        }
    }
}
