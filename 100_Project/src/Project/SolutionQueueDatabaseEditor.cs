/*
 * Filters a set of binary project item data down to the entries for one item status, with each
 * subclass deciding through ExtractControl what counts as a direct match. EnableQueue keeps the
 * direct matches in input order. For an indexed parent it then appends every entry whose name
 * starts with the parent's name but is not equal to it, sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

// Abstract class for querying proxy project lists info
namespace Project
{
    internal abstract class SolutionQueueDatabaseEditor
    {
        protected abstract bool ExtractControl(PRIRORA.ProjectLib.BinaryProjectItemData itemData, string itemName);
        private PRIRORA.ProjectLib.ProxyClientDetails proxyDetails;

        protected SolutionQueueDatabaseEditor()
        {
        }

        protected PRIRORA.ProjectLib.ProxyClientDetails ProxyDetails
        {
            get { return proxyDetails; }
            set { proxyDetails = value; }
        }

        // This is the method to call when getting info about a list of items
        public IEnumerable<PRIRORA.ProjectLib.BinaryProjectItemData> EnableQueue(IEnumerable<PRIRORA.ProjectLib.BinaryProjectItemData> itemsData, PRIRORA.ProjectLib.ProjectItemStatusData status)
        {
            List<PRIRORA.ProjectLib.BinaryProjectItemData> matches = itemsData.Where(itemData => ExtractControl(itemData, status.ItemName)).ToList();


            // Children go after the direct matches, so direct matches always come first in the
            // result.
            if (status.ItemType == ProjectItemType.IndexedParent)
            {
                // Children are picked by name prefix alone and never pass through ExtractControl;
                // for a parent named "Log#", both "Log#1" and "Log#10" are taken.
                List<PRIRORA.ProjectLib.BinaryProjectItemData> children = itemsData.Where(itemData => itemData.ItemName.StartsWith(status.ItemName) && itemData.ItemName != status.ItemName).ToList();

                children = children.OrderBy(itemData => itemData.ItemName, NaturalSortComparer.Ascending).ToList();

                matches.AddRange(children);
            }
            return matches;
        }
    }
}
