using System.Collections.Generic;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace PRIRORA.ViewModel.SoftKeys
{
    using System;
    using System.Collections;

    /// <summary>
    /// Contains extension methods to support <see cref="SoftKeyFunctionMenuNode"/> instances
    /// </summary>
    public static class SoftKeyExtensions
    {
        /// <summary>
        /// Creates a <see cref="IEnumerable{SoftKeyFunctionMenuItem}"/> from a <see cref="IEnumerable{SoftKeyFunctionMenuNode}"/>
        /// </summary>
        /// <param name="nodes">Collection of nodes</param>
        /// <returns>Collection of function menu items</returns>
        public static IEnumerable<SoftKeyFunctionMenuItem> ExtractItems(this IEnumerable<SoftKeyFunctionMenuNode> nodes)
        {
            foreach (var node in nodes)
            {
                // Items with an empty name are skipped, yet their children are still walked, so
                // unnamed folder nodes never appear in the flat list.
                if (node.Item != null && node.Item.Name != string.Empty)
                {
                    yield return node.Item;
                }

                // Leaves stop here; the order is depth first, a parent before its own children.
                if (node.ReadOnlyChildren.Count == 0)
                {
                    continue;
                }

                foreach (var childItem in node.ReadOnlyChildren.ExtractItems())
                {
                    yield return childItem;
                }
            }
        }

        /// <summary>
        /// Creates new nodes when the number of children exceeds the allowed maximum
        /// </summary>
        /// <param name="node">Node to be fragmented</param>
        /// <param name="maxItems">Maximum number of items each node can hold</param>
        /// <returns>Note fragmented to the maximum level of items at each node</returns>
        public static SoftKeyFunctionMenuNode FragmentNodeItems(this SoftKeyFunctionMenuNode node, int maxItems = 12)
        {
            // Depth limits how far counting descends: on the first pass each original child counts
            // its leaves, later passes count through the folders built before.
            var depth = 0;
            // Each pass groups the children into folders of maxItems, then repeats on the new root
            // until it holds no more than maxItems; a maxItems of zero or less never ends.
            while (node.ReadOnlyChildren.Count > maxItems)
            {
                // The new root takes the old node's title so the top level keeps its name.
                var newRoot = global::ViewModel.TeltanexSerializerServerLayout.FormatDialog(node.DisplayString);

                SoftKeyFunctionMenuNode newNode = null;
                int cnt = 0, folderCount = 0;
                foreach (var loopNode in node.ReadOnlyChildren)
                {
                    if (newNode == null)
                    {
                        newNode = global::ViewModel.TeltanexSerializerServerLayout.FormatDialog("Folder");
                        folderCount = 0;
                        newRoot.AddChild(newNode);
                    }

                    // Moving a node into a folder does not remove it from the old root, which is
                    // discarded after this pass.
                    newNode.AddChild(loopNode);
                    // cnt is a running total of leaf entries, so folder labels are numbered ranges
                    // across the whole menu.
                    var cntNode = loopNode.RecursiveCount(depth);
                    folderCount += cntNode;
                    cnt += cntNode;

                    if (newNode.ReadOnlyChildren.Count < maxItems)
                    {
                        continue;
                    }

                    // Worked example with twelve single-entry children per folder: the second
                    // folder covers entries 13 to 24, since cnt is 24 and folderCount is 12.
                    newNode.DisplayString = ((cnt - folderCount) + 1) + " to " + cnt;
                    newNode.Item.DisplayName = newNode.DisplayString;
                    newNode = null;
                }

                // The last folder is labelled only if it stayed partly filled; a full one was
                // labelled in the loop.
                if (newNode != null)
                {
                    newNode.DisplayString = ((cnt - folderCount)+1) + " to " + cnt;
                    newNode.Item.DisplayName = newNode.DisplayString;
                }

                node = newRoot;
                depth++;
            }

            return node;
        }

        /// <summary>
        /// Counts tree recursively
        /// </summary>
        /// <param name="node">Tree</param>
        /// <param name="depth">Count depth - negative for no limit</param>
        /// <returns>Count</returns>
        public static int RecursiveCount(this SoftKeyFunctionMenuNode node, int depth = -1)
        {
            if (node == null)
            {
                return 0;
            }

            // A depth of zero counts the node as one entry even if it has children; a negative
            // depth never reaches zero, so it counts every leaf.
            if (!node.HasSubMenu || depth == 0)
            {
                return 1;
            }

            var cnt = 0;
            foreach (SoftKeyFunctionMenuNode loop in node.ReadOnlyChildren)
            {
                cnt += loop.RecursiveCount(depth > 0 ? depth - 1 : depth);
            }

            return cnt;
        }

        /// <summary>
        /// Finds a menu item with a given regular
        /// </summary>
        /// <param name="node">Node to be searched</param>
        /// <param name="regular">Regular to search for</param>
        /// <returns>Found item or null if not found</returns>
        public static SoftKeyFunctionMenuItem FindMenuItemWithRegular(this SoftKeyFunctionMenuNode node, int regular)
        {
            if (node == null)
            {
                return null;
            }

            // The search goes depth first and returns the first match, so a parent wins over its
            // children with the same regular.
            if (node.Item != null && node.Item.Regular == regular)
            {
                return node.Item;
            }

            foreach (var childNode in node.ReadOnlyChildren)
            {
                var result = FindMenuItemWithRegular(childNode, regular);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
