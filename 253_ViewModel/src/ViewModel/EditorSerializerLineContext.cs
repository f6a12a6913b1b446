/*
 * Builds a "Signal Switchers" menu with one child node per MiscAssigner regular. Each child is
 * named "Signal Switcher n" and holds a single "Input B" item bound to that regular. The method is
 * static and keeps no state, so each call returns a new tree.
 */
using PRIRORA;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.NetworkTypes.Configuration.Routing;
using PRIRORA.UIConfig;

using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes.Configuration;
using PRIRORA.NetworkTypes.Events;
using UIFramework = PRIRORA.UIFramework;

namespace ViewModel
{
    class EditorSerializerLineContext : ConditionServiceLineContext
    {
        public EditorSerializerLineContext()
        {
        }

        public static UIFramework.MenuListNode DisconnectActivity()
        {
            UIFramework.MenuListNode node = RegisterTextFile("Signal Switchers");
            foreach (int n in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MiscAssigner))
            {
                // The description is both the child's label and its items' parent path. For
                // example, regular 4 gives "Signal Switcher 4".
                string description = "Signal Switcher " +  n;

                UIFramework.MenuListNode nRackChildNode = RegisterTextFile(description);
                nRackChildNode.AddChild(new UIFramework.FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB",
                    AssignerRegularity.MiscAssigner, n, 0, AssignerFunctionLocation.EventEditor, false, description)));
                node.AddChild(nRackChildNode);
            }
            return node;
        }
    }
}
