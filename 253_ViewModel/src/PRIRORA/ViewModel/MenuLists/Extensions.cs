/*
 * Walks a menu tree depth first and sets the context display text on every function item whose
 * regular number matches the one given.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.MenuLists
{
    public static class Extensions
    {
        public static void UpdatePathSelectContextDisplay(this MenuListNode branch, int regular, string contextDisplay)
        {
            if(branch is FunctionMenuListNode)
            {
                SoftKeyFunctionMenuItem item = (branch as FunctionMenuListNode).Item;
                // Only the regular number is compared, so items of any regularity that share it
                // are all updated.
                if (item.Regular == regular)
                    item.ContextDisplay = contextDisplay;
            }

            foreach(MenuListNode node in branch.ReadOnlyChildren)
            {
                UpdatePathSelectContextDisplay(node, regular, contextDisplay);
            }
        }
    }
}
