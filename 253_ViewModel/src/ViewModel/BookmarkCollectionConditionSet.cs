/*
 * Builds a new "Signal Switchers" menu tree on each call, with no caching. For every video regular
 * it adds one submenu named after that regular, and that submenu holds a single "Input B" soft-key
 * function item.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.MenuLists.MenuListsManager;

namespace ViewModel
{
    internal class BookmarkCollectionConditionSet : FunctionCollectionConditionSet
    {
        public BookmarkCollectionConditionSet ()
        { }

        public static MenuListNode ExtractDockingPane (EventMenuType wrapperLength)
        {
            MenuListNode extractNode  = FunctionCollectionConditionSet.AttachStub("Signal Switchers");
            
            foreach (var cvd in AssignerRegularityHelper.AllRegulars (AssignerRegularity.Video))
            {
                var cvdString = "Signal Switcher " + cvd;
                
                var keyName = FunctionCollectionConditionSet.AttachStub(cvdString);
                
                // The item is scoped to the video regular cvd and carries its submenu's name as
                // the last argument, for example "Signal Switcher 2".
                var sBlirth = new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB", AssignerRegularity.Video, cvd, 0, AssignerFunctionLocation.OverrideOnly, false, cvdString);
                
                keyName.AddChild(new FunctionMenuListNode(sBlirth));
                
                extractNode.AddChild(keyName);
            }

            return extractNode;
        }
    }
}
