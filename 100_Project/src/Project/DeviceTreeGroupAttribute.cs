/*
 * Matches project items to a proxy client type. ClearServer is true only when the item has a
 * non-null tag, its ItemName equals the given name, and the tag contains the text of
 * ProxyDetails.Type.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    internal class DeviceTreeGroupAttribute : IconFactoryGroupAttribute
    {
        internal DeviceTreeGroupAttribute(ProxyClientDetails proxyDetails)
        {
            ProxyDetails = proxyDetails;
        }

        protected override bool ClearServer(BinaryProjectItemData item, string itemName)
        {
            if (item.ClientTagName != null)
            {
                if (Equals(item.ItemName, itemName))
                {
                    return item.ClientTagName.Contains(ProxyDetails.Type.ToString());
                }
                return false;
            }
            return false;
        }
    }
}
