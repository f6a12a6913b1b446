using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using System.Collections.Concurrent;

namespace Project
{
    /// <summary>
    /// Defines methods which determine items to keep and delete in order to set up a complete media directory subset
    /// for one Tag type, under all conditions that this program is concerned with.
    /// </summary>
    internal abstract class DirectoryTableActivityService
    {
        private ProxyClientDetails details;

        protected DirectoryTableActivityService()
        {
        }
    
        /// <summary>
        /// The Proxy client  details relative to which this Media Directory is to be reset. Must be reset on each
        /// object creation.
        /// </summary>
        protected ProxyClientDetails ProxyDetails { get { return details; } set { details = value; } }

        /// <summary>
        /// Determines whether one media-dir name/client pair should be kept or whether to discard it, relative to the 
        /// <paramref name="itemName"/> name parameter.
        /// </summary>                        
        protected abstract bool ClonePane(BinaryProjectItemData item, string itemName);

        /// <summary>
        /// Produces a list of media-directory item/client name pairs given a list of media-directory item/client name pairs and a 
        /// <see cref="ProjectItemStatusData"/> object. See derived classes' implementation of
        /// <see cref="DirectoryTableActivityService.ClonePane"/> for the matching rules.
        /// </summary>
        /// <param name="items">The media-directory item/client name pairs object to be tested against.</param>
        /// <param name="target"> An instance having the <see cref="ProjectItemStatusData.ItemName"/> 
        /// property set and with <see cref="ProjectItemStatusData.ItemType"/> value expressing
        /// whether the name to match should be considered a concrete item name or as a root item name of an indexed item.
        /// </param>
        public IEnumerable<BinaryProjectItemData> LoadActivity(IEnumerable<BinaryProjectItemData> items, 
            ProjectItemStatusData target )
        {                        
            // item matches the target identifiers:
            List<BinaryProjectItemData> straightIdItems = items.Where(c => this.ClonePane(c, target.ItemName)).ToList();

            // if this object represents an indexed instance item, add all its descendants (indexed and non-indexed)
            // into a list held for possible deletion.
            if (target.ItemType == ProjectItemType.IndexedInstance)
            {
                // Prefix matching also takes names that only start the same way, such as "Test#10"
                // when the target is "Test#1", and does not check the client tag.
                List<BinaryProjectItemData> indexItems = items.Where(
                    c => c.ItemName.StartsWith(target.ItemName) && c.ItemName != target.ItemName).ToList();

                // for sanity, sort the items by name:
                // maintain sort order on return value:				
                indexItems = indexItems.OrderBy(c => c.ItemName, NaturalSortComparer.Ascending).ToList();

                straightIdItems.AddRange(indexItems);
            }

            return straightIdItems;

        }  // LoadActivity(IEnumerable<BinaryProjectItemData> items, ProjectItemStatusData target)
    }  // abstract DirectoryTableActivityService   
}  // Project namespace
