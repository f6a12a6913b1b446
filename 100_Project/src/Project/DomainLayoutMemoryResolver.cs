/*
 * Matches a binary item by name and by a client tag that contains the proxy's type name, so a tag
 * with any index of that type matches. An item with no tag never matches.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    internal class DomainLayoutMemoryResolver : DockingPaneFactoryMemoryResolver
    {
        internal DomainLayoutMemoryResolver(ProxyClientDetails details)
        {
            ProxyDetails = details;
        }

        protected override bool JoinDirectory(BinaryProjectItemData information, string name)
        {
            if (information.ClientTagName != null && information.ItemName == name)
            {
                return information.ClientTagName.Contains(ProxyDetails.Type.ToString());
            }
            return false;
        }
    }
}
