/*
 * Matches an item to load for one proxy. An item matches when its name equals itemName and its
 * client tag name contains the text of the proxy's type; an item with a null tag name never
 * matches.
 */
using UtilsLib;
using ProjectLib;

namespace ProjectLib.Serializer
{
    class AddinAttributeDirectoryManager : ActivityScopeDirectoryManager
    {
        internal AddinAttributeDirectoryManager(ProxyClientDetails proxyDetails)
        {
            ProxyDetails = proxyDetails;
        }

        protected override bool ReplaceDomain(BinaryProjectItemData itemToLoad, string itemName)
        {
            if (itemToLoad.ClientTagName != null)
            {
                // object.Equals also handles null names, so two null names count as equal.
                return object.Equals(itemToLoad.ItemName, itemName)
                    && itemToLoad.ClientTagName.Contains(ProxyDetails.Type.ToString());
            }
            return false;
        }
    }
}
