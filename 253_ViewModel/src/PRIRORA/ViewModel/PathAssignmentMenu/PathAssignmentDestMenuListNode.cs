/*
 * Wraps a PathAssignmentMenuItem in a menu node whose label is the item's DisplayName, with an
 * empty second string, and hands the same item back through Item.
 */
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.PathAssignmentMenu
{
    public class PathAssignmentMenuListNode : MenuListNode
    {
        readonly PathAssignmentMenuItem menuItem;

        public PathAssignmentMenuListNode(PathAssignmentMenuItem item)
            : base(item.DisplayName, "")
        {
            menuItem = item;
        }

        public PathAssignmentMenuItem Item
        {
            get { return menuItem; }
        }
    }
}
