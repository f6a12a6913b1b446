using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Reader whose client folder is named by the client's tag name and holds no cleanup step.
    /// </summary>
    class ProcessSerializerRegistryTree : EmulatorSiteRegistryTree
    {
        /// <summary>
        ///  ctor
        /// </summary>
        /// <param name="urlList">this WEs parent</param>
        /// <param name="cancelInitialized">Data path for the show</param>
        /// <param name="proxies">List of proxies to read data for.</param>
        /// <param name="parentVersion">The metadata for this show</param>
        public ProcessSerializerRegistryTree(MenuItemQueueRegistryTree urlList, string cancelInitialized, List<DeviceEventArgsRegistryTree> proxies, ProjectMetadata parentVersion)
            : base(urlList, cancelInitialized, proxies, parentVersion)
        {
        }

        protected override void UncheckReference()
        {
            AttachNode();
        }

        protected override BinaryProjectItemData SortNetwork(string tagName, string clientPathName, string parentVersion)
        {
            return new LoadableBinaryItemData(tagName, clientPathName, parentVersion);
        }

        protected override string FindAddin(ProxyClientDetails clientDetails)
        {
            // The tag name is used directly as the folder name under the show's data path.
            return clientDetails.TagName;
        }
    }
}
