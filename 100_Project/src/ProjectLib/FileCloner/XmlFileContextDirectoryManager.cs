/*
 * Loads v5 and later project data. It only calls RegisterAspect, wraps items as
 * LoadableBinaryItemData, and names each client's directory by its tag name, so a client tagged
 * "LocalAudioServer1" reads from a directory of that name.
 */
using System.Collections.Generic;

namespace ProjectLib.FileCloner
{
    /// <summary>
    /// This class codes up the changes to loading v5+ project files
    /// </summary>
    class XmlFileContextDirectoryManager : VectorLoaderDirectoryManager
    {
        public XmlFileContextDirectoryManager(WorkElement parent, string dataPath, List<ProxyClient> proxyClients, ProjectMetadata metadata)
            : base(parent, dataPath, proxyClients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            RegisterAspect();
        }

        protected override BinaryProjectItemData DisconnectTreeNode(string itemName, string itemFileName, string itemData)
        {
            return new LoadableBinaryItemData(itemName, itemFileName, itemData);
        }

        protected override string DisconnectActivity(ProxyClientDetails context)
        {
            return context.TagName;
        }
    }
}
