/*
 * Loads archives with major version 5 and above. DoTheWork only rebuilds through the base class,
 * without the legacy cleanup the older loaders do. Items are LoadableBinaryItemData, and each
 * client's directory is named by its tag name as is.
 */
using PRIRORA.ProjectLib;
using ProjectMetadata = PRIRORA.ProjectLib.ProjectMetadata;

namespace Project
{
    using System.Collections.Generic;

    internal class StreamHelperDatabaseEditor : StoreInfoDatabaseEditor
    {
        public StreamHelperDatabaseEditor(WorkElement parent, string dataPath, List<ProxyClient> clients, ProjectMetadata metadata)
            : base(parent, dataPath, clients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            RebuildPane();
        }

        protected override BinaryProjectItemData ExitDomain(string clientTagName, string itemName, string itemFileName)
        {
            return new LoadableBinaryItemData(clientTagName, itemName, itemFileName);
        }

        protected override string IncreaseAssembly(ProxyClientDetails details)
        {
            return details.TagName;
        }
    }
}
