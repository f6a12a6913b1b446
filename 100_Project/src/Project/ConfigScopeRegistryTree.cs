/*
 * For one proxy, matches the project items currently on the client with binary item data from
 * InputData and hands the matches to a version-check child element. The constructor creates that
 * child with a CheckDataVersionWorkRequest for the proxy's tag. UncheckReference fills the child's
 * InputData and calls its OrderIcon once, after all items have been added.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;


namespace Project
{
    class ConfigScopeRegistryTree : ActionTreeRegistryTree
    {
        private readonly ImageSettingsRegistryTree versionCheckClient;
        private readonly EmulatorLayoutRegistryTree createProject;

        public ConfigScopeRegistryTree(MenuItemQueueRegistryTree urlList, string cancelInitialized, DeviceEventArgsRegistryTree parentVersion, EmulatorLayoutRegistryTree childUrl)
            : base(urlList, cancelInitialized, parentVersion)
        {
            versionCheckClient = new ImageSettingsRegistryTree(this, "Check data version for " + parentVersion.Details.TagName, parentVersion, new CheckDataVersionWorkRequest(parentVersion.Details.TagName));
            createProject = childUrl;
        }

        protected override void UncheckReference()
        {
            var itemsOnClient = UpdateAssembly();
            var clients = itemsOnClient.Where(item => item.ItemType != ProjectItemType.INT_TYPE_SPECIALIZED_PROJECT_ITEM);
            foreach (var item in clients)
            {
                // createProject.JoinAspect matches the binaries in InputData against this item.
                // Only the first match is used, and items without a match are skipped.
                var itemData = createProject.JoinAspect(InputData.OfType<BinaryProjectItemData>(), item).FirstOrDefault();
                if (itemData != null)
                {
                    // The data is passed through DatabaseResolverRegistryTree.LoadWindow and
                    // tagged with the version-check child's proxy tag.
                    versionCheckClient.InputData.Add(new BinaryProjectItemData
                    {
                        ClientTagName = versionCheckClient.Proxy.Details.TagName,
                        Data = DatabaseResolverRegistryTree.LoadWindow(itemData.Data),
                        ItemName = itemData.ItemName,
                        ItemFileName = itemData.ItemFileName
                    });
                }
            }

            versionCheckClient.OrderIcon();
        }
    }

}
