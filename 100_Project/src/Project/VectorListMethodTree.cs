/*
 * Selects item data for the requested name whose client tag contains the proxy's type as text, and
 * rejects entries that have no client tag.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    class VectorListMethodTree: VectorManagerMethodTree
    {
        internal VectorListMethodTree (ProxyClientDetails proxyDetails)
        {
            ProxyDetails = proxyDetails;
        }

        protected override bool PublishLine(BinaryProjectItemData itemData, string itemName)
        {
            // The null check guards the Contains call below.
            if (itemData.ClientTagName != null)
            {
                if (object.Equals(itemData.ItemName, itemName))
                {
                    return itemData.ClientTagName.Contains(this.ProxyDetails.Type.ToString());
                }
                return false;
            }
            return false;
        }
    }
}
