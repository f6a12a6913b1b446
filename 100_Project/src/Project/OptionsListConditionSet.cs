using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace Project
{
    /// <summary>
    /// Picks the stored items that belong to one status entry; subclasses decide what counts as a
    /// match for the item's own name.
    /// </summary>
    internal abstract class OptionsListConditionSet
    {
        private ProxyClientDetails proxyDetails;

        protected abstract bool PublishAssistant(BinaryProjectItemData item,
                                                 string itemName);

        protected OptionsListConditionSet()
        {
        }

        protected ProxyClientDetails ProxyDetails { get { return proxyDetails; } set { proxyDetails = value; } }

        public IEnumerable<BinaryProjectItemData> DeleteStore(
            IEnumerable<BinaryProjectItemData> items,
            ProjectItemStatusData statusItem)
        {
            // Exact matches come first, so callers taking FirstOrDefault get the item itself
            // rather than a child.
            var matches =
                items.Where(
                                   d =>
                                   this.PublishAssistant(d,
                                                         statusItem.ItemName)).ToList();
            if (statusItem.ItemType == ProjectItemType.Directory)
            {
                // A plain prefix test, so "Show" also pulls in "Show2" as well as "Show/x"; the
                // item itself is excluded here because it was already matched above.
                var children =
                    items.Where(
                        d => d.ItemName.StartsWith(statusItem.ItemName) && d.ItemName != statusItem.ItemName)
                                 .ToList();
                // Natural order keeps "Item2" before "Item10", giving children a stable sequence.
                children =
                    children.OrderBy(f => f.ItemName, PRIRORA.UtilsLib.NaturalSortComparer.Ascending)
                     .ToList();
                matches.AddRange(children);
            }
            return matches;
        }
    }

    internal class AssemblyHelperConditionSet : OptionsListConditionSet
    {
        internal AssemblyHelperConditionSet(ProxyClientDetails proxyDetails)
        {
            ProxyDetails = proxyDetails;
        }

        /// <summary>
        /// Matches only when both the name and this client's tag agree exactly.
        /// </summary>
        protected override bool PublishAssistant(BinaryProjectItemData item,
                                                 string itemName)
        {
            return item.ItemName == itemName &&
                   item.ClientTagName == this.ProxyDetails.TagName;
        }
    }

    internal class PackageServiceConditionSet : OptionsListConditionSet
    {
        internal PackageServiceConditionSet(ProxyClientDetails proxyDetails)
        {
            ProxyDetails = proxyDetails;
        }

        protected override bool PublishAssistant(BinaryProjectItemData item,
                                                 string itemName)
        {
            // Items with no tag never match; the check also keeps Contains from running on null.
            if (item.ClientTagName != null)
            {
                // A substring test on the component type name, so any tag holding that name
                // matches, whatever its index.
                return Equals(item.ItemName, itemName) &&
                       item.ClientTagName.Contains(this.ProxyDetails.Type.ToString());
            }
            return false;
        }
    }
}
