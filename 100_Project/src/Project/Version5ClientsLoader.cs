namespace Project
{
    using System.Collections.Generic;

    using PRIRORA.ProjectLib;

    /// <summary>
    /// Loads shows of major version 5 and above, where each client's folder is named by its tag.
    /// </summary>
    internal class Version5ClientsLoader : QueueQueueSymbolSite
    {
        public Version5ClientsLoader(WorkElement parent, string dataPath, List<ProxyClient> proxyClients,
                                     ProjectMetadata metadata)
            : base(parent, dataPath, proxyClients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            InsertBookmark();
        }

        protected override BinaryProjectItemData TogglePartition(string clientTagName, string itemName,
                                                                 string itemFileName)
        {
            return new LoadableBinaryItemData(clientTagName, itemName, itemFileName);
        }

        protected override string AllocateEditor(ProxyClientDetails details)
        {
            return details.TagName;
        }
    }
}
