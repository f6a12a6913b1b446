/*
 * Selects media-directory entries for the base LoadActivity by exact item name plus a client tag
 * that contains the proxy client's type as text, so any tag that includes that type text matches.
 */
using System;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Implementation of <see cref="DirectoryTableActivityService"/>
    /// </summary>
    internal class DeviceProviderActivityService : DirectoryTableActivityService
    {
        internal DeviceProviderActivityService(ProxyClientDetails proxyDetails)
        {
            ProxyDetails = proxyDetails;
        }
        
        protected override bool ClonePane(BinaryProjectItemData item, string itemName)
        {
            // Entries with no client tag never match, and Contains is never called on a null tag.
            if(item.ClientTagName != null)
            {
	          	return Object.Equals(item.ItemName, itemName) && item.ClientTagName.Contains(ProxyDetails.Type.ToString());
            }
            else
            {
            	return false;
            }
        }
    }
}
