/*
 * Builds one data-version check for a proxy. For each non-metadata item status from FindFile,
 * itemMatcher finds the matching binary item in InputData, and a copy carrying only its data
 * header is added to the check's input. The check then runs once for all items.
 */
using System.Linq;
using NetworkTypes;

namespace ProjectLib.FileCloner
{
    class ResourceDesignerDirectoryManager : XmlFileAttributeDirectoryManager
    {
        private readonly ClientWorkElement versionCheckWork;
        private readonly ActivityScopeDirectoryManager itemMatcher;

        public ResourceDesignerDirectoryManager(WorkElement parent, string description, ProxyClient proxy, ActivityScopeDirectoryManager itemMatcher)
            : base(parent, description, proxy)
        {
            this.versionCheckWork = new ClientWorkElement(this, proxy, new CheckDataVersionWorkRequest(proxy.Details.TagName));
            this.itemMatcher = itemMatcher;
        }

        protected override void DoTheWork()
        {
            foreach (var status in FindFile().Where(item => item.ItemType != ProjectItemType.Metadata))
            {
                // Only the first match is used; a status with no matching input item is skipped.
                var itemToLoad = itemMatcher.ConnectToolbox(InputData.OfType<BinaryProjectItemData>(), status).FirstOrDefault();
                if (itemToLoad != null)
                {
                    // Data holds only the header extracted from the item's data, and the tag name
                    // is the proxy's, not the item's.
                    versionCheckWork.InputData.Add(new BinaryProjectItemData
                    {
                        ClientTagName = versionCheckWork.Proxy.Details.TagName,
                        Data = ClientDataHeader.ExtractDataheader(itemToLoad.Data),
                        ItemName = itemToLoad.ItemName,
                        ItemFileName = itemToLoad.ItemFileName
                    });
                }
            }
            // Runs even when no items were added.
            versionCheckWork.Run();
        }
    }
}
