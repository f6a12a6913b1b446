using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.PathAssignmentMenu
{
    /// <summary>
    /// Menu node that carries the destination item it shows, using the item's display name as its
    /// label.
    /// </summary>
    public class PathAssignmentDestMenuListNode : MenuListNode
    {
        readonly PathAssignmentDestMenuItem menuItem;

        public PathAssignmentDestMenuListNode(PathAssignmentDestMenuItem item)
            : base(item.DisplayName, "")
        {
            menuItem = item;
        }

        public PathAssignmentDestMenuItem Item
        {
            get { return menuItem; }
        }
    }
}
