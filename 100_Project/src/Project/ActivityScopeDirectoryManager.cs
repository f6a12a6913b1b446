/*
 * Selects the items a toolbox connection needs from a full set of project item data.
 * ConnectToolbox takes the items a subclass predicate accepts for the status item's name. For an
 * indexed item it then appends every child found by name prefix. QueueDictionaryDirectoryManager
 * supplies a predicate that also requires the item's client tag to equal the tag of the proxy
 * details passed to its constructor.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Project
{
    internal abstract class ActivityScopeDirectoryManager
    {
        ProxyClientDetails proxyDetails;
        /// <summary>
        /// Receives each candidate item and the status item's name, and returns whether that item
        /// belongs in the result.
        /// </summary>
        protected abstract bool MatchesItem(BinaryProjectItemData data, string itemName);

        protected ProxyClientDetails ProxyDetails
        {
            get
            {
                return this.proxyDetails;
            }
            set
            {
                this.proxyDetails = value;
            }
        }

        /// <summary>
        /// allData is enumerated twice, once for matches and once for children. The predicate is
        /// not applied to children, so children with any client tag are returned.
        /// </summary>
        public IEnumerable<BinaryProjectItemData> ConnectToolbox(IEnumerable<BinaryProjectItemData> allData, ProjectItemStatusData status)
        {
            var data = allData.Where((d) => MatchesItem(d, status.ItemName)).ToList();
            //If this is in indexed item add children of parent item batch.
            if (status.ItemType == ProjectItemType.Indexed)
            {
                // The item itself is excluded here, so it is not added a second time. For status
                // name "Pump#", items "Pump#10" and "Pump#2" are picked up.
                var children = allData.Where((d) => d.ItemName.StartsWith(status.ItemName) && d.ItemName != status.ItemName).ToList();
                // Natural ordering puts "Pump#2" before "Pump#10", where plain string ordering
                // would not.
                children = children.OrderBy((c) => c.ItemName, NaturalSortComparer.AscendingCaseSensitive).ToList();
                data.AddRange(children);
            }

            return data;
        }
    }

    internal class QueueDictionaryDirectoryManager : ActivityScopeDirectoryManager
    {
        internal QueueDictionaryDirectoryManager(ProxyClientDetails details)
        {
            ProxyDetails = details;
        }
        protected override bool MatchesItem(BinaryProjectItemData data, string itemName)
        {
            // Both the exact name and the client tag must match, so two clients' items with the
            // same name stay apart.
            return data.ItemName == itemName && data.ClientTagName == ProxyDetails.TagName;
        }
    }
}
