/*
 * Base for filters that pick binary item data for one project item status. Subclasses decide
 * matching through PublishLine and set ProxyDetails in their constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    abstract class VectorManagerMethodTree
    {
        private ProxyClientDetails proxyDetails;

        protected abstract bool PublishLine(BinaryProjectItemData itemData, string itemName);

        protected VectorManagerMethodTree()
        {
        }

        protected ProxyClientDetails ProxyDetails { get => proxyDetails; set => proxyDetails = value; }

        public IEnumerable<BinaryProjectItemData> RebuildServer(IEnumerable<BinaryProjectItemData> itemDataList, ProjectItemStatusData itemStatus)
        {
            // Direct matches come first, in input order.
            List<BinaryProjectItemData> list = itemDataList.Where(q => PublishLine(q, itemStatus.ItemName)).ToList();
            // For a simple list, entries whose names extend the status name are appended in
            // natural order, so "List2" comes before "List10"; these bypass PublishLine.
            if (itemStatus.ItemType == ProjectItemType.SimpleList)
            {
                List<BinaryProjectItemData> projectItemDataList = itemDataList
                    .Where(q => q.ItemName.StartsWith(itemStatus.ItemName) && q.ItemName != itemStatus.ItemName)
                    .OrderBy(q => q.ItemName, (IComparer<string>)NaturalSortComparer.Ascending)
                    .ToList();
                list.AddRange((IEnumerable<BinaryProjectItemData>)projectItemDataList);
            }
            return (IEnumerable<BinaryProjectItemData>)list;
        }
    }
}
