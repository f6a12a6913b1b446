/*
 * Matches a binary item only when both its item name equals the given name and its client tag
 * equals the stored proxy's tag name.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ActionLayoutMemoryResolver : DockingPaneFactoryMemoryResolver
    {
        internal ActionLayoutMemoryResolver(ProxyClientDetails details)
        {
            ProxyDetails = details;
        }

        protected override bool JoinDirectory(BinaryProjectItemData information, string name)
        {
            return information.ItemName == name && information.ClientTagName == ProxyDetails.TagName;
        }
    }
}
