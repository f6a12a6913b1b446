/*
 * Base for work elements bound to a single proxy client, which is kept in Proxy. UpdateAssembly
 * creates a child ImageSettingsRegistryTree carrying a GetItemsStatusWorkRequest for the proxy's
 * tag and calls OrderIcon on it. It then reads that child's OutputData as ProjectItemStatusData,
 * leaving out specialized project items. ExtractPlugin turns such an item list into one
 * wait-for-load child element per item.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    abstract class ActionTreeRegistryTree : MenuItemQueueRegistryTree
    {
        protected DeviceEventArgsRegistryTree Proxy { get; set; }

        protected ActionTreeRegistryTree(MenuItemQueueRegistryTree urlList, string cancelInitialized, DeviceEventArgsRegistryTree parentVersion)
            : base(urlList, cancelInitialized)
        {
            Proxy = parentVersion;
        }

        protected IEnumerable<ImageSettingsRegistryTree> ExtractPlugin(IEnumerable<ProjectItemStatusData> itemsOnClient)
        {
            var returnList = new List<ImageSettingsRegistryTree>();

            foreach (var item in itemsOnClient)
            {
                // Each wait request is keyed by the item name plus the tag of this element's
                // proxy.
                var stubString = new WaitForLoadCompletionWorkRequest(item.ItemName, Proxy.Details.TagName);
                var clrToken = new ImageSettingsRegistryTree(this, "Wait for Load/Clear finish on item " + item.ItemName, Proxy, stubString);
                returnList.Add(clrToken);
            }

            return returnList;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns>A collection of command WEs</returns>
        protected List<ProjectItemStatusData> UpdateAssembly()
        {
            var clientReadWE = new ImageSettingsRegistryTree(this, "Get project items status", Proxy, new GetItemsStatusWorkRequest(Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));
            clientReadWE.OrderIcon();
            // OutputData is read only after OrderIcon returns, and OfType drops any entries that
            // are not item status records.
            var itemsOnClient = clientReadWE.OutputData.OfType<ProjectItemStatusData>();
            return itemsOnClient.Where(item => item.ItemType != ProjectItemType.INT_TYPE_SPECIALIZED_PROJECT_ITEM).ToList();
        }
    }
}
