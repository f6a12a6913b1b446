/*
 * Decides whether a loaded binary item should replace a given page, each class keyed on the proxy
 * client details passed to its constructor. The config variant needs an exact item name and client
 * tag match. The connection-table variant needs the item name and a tag containing the client
 * type's text.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ConfigAttributeOutlineAttribute : TemplateStackOutlineAttribute
    {
        internal ConfigAttributeOutlineAttribute( ProxyClientDetails details )
        {
            ProxyDetails = details;
        }

        protected override bool ReplacePage( BinaryProjectItemData data, string itemName )
        {
            return data.ItemName == itemName && data.ClientTagName == ProxyDetails.TagName;
        }
    }

    internal class ConnectionTableOutlineAttribute : TemplateStackOutlineAttribute
    {
        internal ConnectionTableOutlineAttribute( ProxyClientDetails details )
        {
            ProxyDetails = details;
        }

        protected override bool ReplacePage( BinaryProjectItemData data, string itemName )
        {
            // A null tag means the item cannot be tied to a client, so it is never replaced; this
            // check also keeps Contains below from running on null.
            if (data.ClientTagName == null)
            {
                return false;
            }

            if (Equals( data.ItemName, itemName ))
            {
                return data.ClientTagName.Contains( ProxyDetails.Type.ToString() );
            }

            return false;
        }
    }
}
