/*
 * Picks which binary project item records belong to a given item status. A subclass-supplied
 * JoinDirectory test, given each record and the status's item name, chooses the base set. For a
 * project index status, every other record whose name begins with the index's name is then
 * appended after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Project
{
    internal abstract class DockingPaneFactoryMemoryResolver
    {
        private ProxyClientDetails proxyDetails;

        protected abstract Boolean JoinDirectory(BinaryProjectItemData itemData, String itemName);

        protected DockingPaneFactoryMemoryResolver()
        {
        }

        protected ProxyClientDetails ProxyDetails
        {
            get { return proxyDetails; }
            set { proxyDetails = value; }
        }

        public IEnumerable<BinaryProjectItemData> LoadEditor(IEnumerable<BinaryProjectItemData> itemData, ProjectItemStatusData status)
        {
            List<BinaryProjectItemData> Result = itemData.Where(e => JoinDirectory(e, status.ItemName)).ToList();

            if (status.ItemType == ProjectItemType.ProjectIndex)
            {
                // The inequality check keeps the index's own record out of the appended children,
                // which follow the JoinDirectory matches in the result.
                List<BinaryProjectItemData> IndexedItems = itemData.Where(e => e.ItemName.StartsWith(status.ItemName) && e.ItemName != status.ItemName).ToList();
                IndexedItems = IndexedItems.OrderBy(e => e.ItemName, NaturalSortComparer.Ascending).ToList();
                Result.AddRange(IndexedItems);
            }

            return Result;
        }
    }
}
