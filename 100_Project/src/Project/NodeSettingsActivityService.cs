/*
 * Selects media-directory entries for the base LoadActivity only when both the item name and the
 * client tag equal the proxy client's values.
 */
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// One implementation of <see cref="DirectoryTableActivityService"/>
    /// </summary>
    internal class NodeSettingsActivityService : DirectoryTableActivityService
    {
        internal NodeSettingsActivityService(ProxyClientDetails proxyDetails)
        {
            // The base class reads ProxyDetails on every match, so it is set here.
            ProxyDetails = proxyDetails;
        }

        protected override bool ClonePane(BinaryProjectItemData item, string itemName)
        {
            return item.ItemName == itemName && item.ClientTagName == ProxyDetails.TagName;
        }        
    }  
}  
