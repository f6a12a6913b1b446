using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.PathAssignmentMenu;

namespace PRIRORA.ViewModel.MenuLists
{
    /// <summary>
    /// Adds extension methods to the MenuListNode and associated classes.
    /// </summary>
    public static class MenuListExtensions
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource(nameof(MenuListExtensions));

        /// <summary>
        /// Moves items from lists with more than maxItems items.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="displayNodesList">Array of display node numbers. These are node numbers visible to users, which may or
        /// may not be the same as node numbers in the database. May be null, in which case node numbers are assumed to be the
        /// same as array indexes.</param>
        /// <param name="maxItems">The maximum items. Defaults to 12.</param>
        /// <returns>MenuListNode.</returns>
        public static MenuListNode FragmentNodeItems(this MenuListNode node, IReadOnlyList<int> displayNodesList, int maxItems = 12)
        {
            // This is the depth passed to RecursiveCount; it rises by one for every level of
            // folders added, so leaf counts stay in original-item units.
            int sNodeNo = 0;
            var displayNumbers = displayNodesList != null ? CreateNodeNumberToDisplayNumberDictionary(displayNodesList) : null;
            // Each pass wraps the children into folders of up to maxItems and repeats on the new
            // top until it fits. For example, 30 items with max 12 give folders "1 to 12", "13 to
            // 24" and "25 to 30". maxItems must be at least 1, or the loop never ends.
            while (node.ReadOnlyChildren.Count > maxItems)
            {
                // The new top keeps the original display string so that the visible menu title
                // does not change.
                var betterMenu = global::ViewModel.PathSettingsDatabaseEditor.IncreaseAssembly(node.DisplayString);
                MenuListNode child = null;
                int count = 0;
                int subCount = 0;
                foreach (MenuListNode menuNode in node.ReadOnlyChildren)
                {
                    if (child == null)
                    {
                        child = global::ViewModel.PathSettingsDatabaseEditor.IncreaseAssembly("Folder");
                        subCount = 0;
                        betterMenu.AddChild(child);
                    }
                    child.AddChild(menuNode);
                    // Counts how many original items this node stands for, so ranges on outer
                    // levels span the underlying numbers rather than folder positions.
                    var count2 = RecursiveCount(menuNode, sNodeNo);
                    subCount += count2;
                    count += count2;
                    // A folder is closed once it reaches maxItems; the next child starts a fresh
                    // folder.
                    if (child.ReadOnlyChildren.Count >= maxItems)
                    {
                        // close
                        child.DisplayString = FormatRange(count - subCount + 1, count, displayNumbers);
                        if (child is FunctionMenuListNode)
                        {
                            (child as FunctionMenuListNode).Item.DisplayName = child.DisplayString;
                        }
                        if (child is PathAssignmentMenuListNode)
                        {
                            (child as PathAssignmentMenuListNode).Item.DisplayName = child.DisplayString;
                        }
                        child = null;
                    }
                }
                // This closes a final, partly filled folder left over after the loop.
                if (child != null)
                {
                    // close
                    child.DisplayString = FormatRange(count - subCount + 1, count, displayNumbers);
                    if (child is FunctionMenuListNode)
                    {
                        (child as FunctionMenuListNode).Item.DisplayName = child.DisplayString;
                    }
                    if (child is PathAssignmentMenuListNode)
                    {
                        (child as PathAssignmentMenuListNode).Item.DisplayName = child.DisplayString;
                    }
                }
                node = betterMenu;
                sNodeNo++;
            }
            return node;
        }

        /// <summary>
        /// Maps 1-based positions to user-visible numbers, falling back to the position itself when
        /// no map is given or an entry is missing.
        /// </summary>
        private static string FormatRange(int first, int last, Dictionary<int, int> displayNumbers)
        {
            if (displayNumbers == null || !displayNumbers.TryGetValue(first, out int cCode))
            {
                cCode = first;
            }

            if (displayNumbers == null || !displayNumbers.TryGetValue(last, out int num))
            {
                num = last;
            }

            return cCode + " to " + num;
        }

        /// <summary>
        /// Creates a dictionary containing node numbers and display node numbers. Format is Node No = 1-based index, Display No =
        /// value supplied in displayNodesList.
        /// </summary>
        /// <param name="displayNodesList">The node number visible to users.</param>
        /// <returns>Dictionary&lt;System.Int32, System.Int32&gt;.</returns>
        private static Dictionary<int, int> CreateNodeNumberToDisplayNumberDictionary(IReadOnlyList<int> displayNodesList)
        {
            try
            {
                var i = 1;
                // Keys run 1, 2, 3, … in list order, so the value at list index 0 becomes display
                // number for node 1.
                return displayNodesList.ToDictionary(v => i++);
            }
            catch (Exception syncObject)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "CreateNodeNumberToDisplayNumberDictionary threw {0}", syncObject);
                return new Dictionary<int, int>();
            }
        }

        /// <summary>
        /// Recursively count the number of leaf items under this node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="depth">The depth. -1 means recurse all the way to the bottom.</param>
        /// <returns>System.Int32.</returns>
        public static int RecursiveCount(this MenuListNode node, int depth = -1)
        {
            if (node == null) return 0;
            // A folder with no submenu counts as a single item.
            if (!node.HasSubMenu || depth == 0) return 1;
            int count = 0;
            foreach (MenuListNode elem in node.ReadOnlyChildren)
            {
                count += RecursiveCount(elem, depth > 0 ? depth - 1 : depth);
            }
            return count;
        }

        /// <summary>
        /// Find the first menu item in this menu tree with this function, and return it.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="regular"></param>
        /// <returns></returns>
        public static SoftKeyFunctionMenuItem FindMenuItemWithRegular(this MenuListNode node, int regular)
        {
            if (node == null) return null;
            var fm = node as FunctionMenuListNode;
            if (fm != null && fm.Item != null && fm.Item.Regular == regular)
            {
                return fm.Item;
            }
            foreach (MenuListNode elem in node.ReadOnlyChildren)
            {
                var result = FindMenuItemWithRegular(elem, regular);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Recursively walks all menu items under this node, clearing the selected flag on each child.
        /// </summary>
        /// <param name="node">The node whose children are being unselected.</param>
        public static void RemoveSelections(this MenuListNode node)
        {
            if (node == null) return;
            node.IsSelected = false;
            if (node.HasSubMenu)
            {
                foreach (MenuListNode child in node.ReadOnlyChildren)
                {
                    RemoveSelections(child);
                }
            }
        }

        /// <summary>
        /// Find and select the first menu list item in this menu tree that satisfies the given predicate.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="findPredicate"></param>
        public static bool FindAndSelectMenuItem(this MenuListNode node, Func<MenuListNode, bool> findPredicate)
        {
            if (node == null) return false;
            if (findPredicate(node))
            {
                node.IsSelected = true;
                return true;
            }
            if (node.HasSubMenu)
            {
                foreach (MenuListNode child in node.ReadOnlyChildren)
                {
                    if (FindAndSelectMenuItem(child, findPredicate))
                    {
                        node.IsSelected = true;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Based on whatever's in the given map, find and select the menu list item with this
        /// function name in this function id.
        /// </summary>
        public static bool FindAndSelectFunction(this MenuListNode node, NetworkFunctionId targetFunction)
        {
            return FindAndSelectMenuItem(node, ListItem =>
            {
                var functionNode = ListItem as FunctionMenuListNode;
                if (functionNode != null)
                {
                    // A null target selects the first item whose regularity is None, such as the
                    // NoneItem placeholder.
                    if (targetFunction == null &&
                        functionNode.Item.Regularity == AssignerRegularity.NotSet)
                    {
                        return true;
                    }
                    else if (functionNode.Item.GetFunctionId().Equals(targetFunction))
                    {
                        return true;
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// Recursively enable or disable the leaf node item(s) under this node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="enable"></param>
        public static void EnableMenuItemAtLowestLevel(this MenuListNode node, bool enable)
        {
            if (node == null) return;
            if (node.HasSubMenu)
            {
                foreach (MenuListNode child in node.ReadOnlyChildren)
                {
                    EnableMenuItemAtLowestLevel(child, enable);
                }
            }
            else
            {
                node.IsEnabled = enable;
            }
        }

        /// <summary>
        /// Converts a sequence of MenuListNodes into a sequence of SoftKeyFunctionMenuItems.
        /// <para>
        /// Any FunctionMenuListNodes within this sequence are enumerated, returning their item.
        /// Any children are also enumerated to form the remainder of the data.
        /// Any other nodes, or FunctionMenuListNodes with a blank Name are omitted.
        /// </para>
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <returns>IEnumerable&lt;SoftKeyFunctionMenuItem&gt;.</returns>
        public static IEnumerable<SoftKeyFunctionMenuItem> ExtractItems(this IEnumerable<MenuListNode> nodes)
        {
            foreach (var node in nodes)
            {
                if (node is FunctionMenuListNode itemNode && itemNode.Item != null && itemNode.Item.Name != string.Empty)
                {
                    yield return itemNode.Item;
                }
                if (node.ReadOnlyChildren.Count > 0)
                {
                    foreach (var item in node.ReadOnlyChildren.ExtractItems())
                    {
                        yield return item;
                    }
                }
            }
        }
    }
}
