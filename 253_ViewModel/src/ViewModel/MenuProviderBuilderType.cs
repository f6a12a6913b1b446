/*
 * Abstract base for the menu builders: it shares one "None" function node, which has no regularity
 * and empty function and label strings, and SortCondition, which only creates a named MenuListNode
 * used as a submenu parent.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal abstract class MenuProviderBuilderType
    {
        protected MenuProviderBuilderType() { }

        public static readonly MenuListNode NoneFunctionNode = new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", String.Empty, AssignerRegularity.None, 0, 0, AssignerFunctionLocation.Unknown, false, String.Empty, String.Empty));

        public static MenuListNode SortCondition(string parentName)
        {
            return new MenuListNode(parentName);
        }
    }
}
