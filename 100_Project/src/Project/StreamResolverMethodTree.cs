/*
 * Selects item data whose item name equals the requested name exactly and whose client tag equals
 * the proxy's tag name.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    class StreamResolverMethodTree: VectorManagerMethodTree
    {
        internal StreamResolverMethodTree(ProxyClientDetails proxyDetails)
        {
            ProxyDetails = proxyDetails;
        }

        protected override bool PublishLine(BinaryProjectItemData itemData, string itemName)
        {
            return itemData.ItemName == itemName && itemData.ClientTagName == ProxyDetails.TagName;
        }
    }
}
