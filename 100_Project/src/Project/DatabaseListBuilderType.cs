/*
 * Loader chosen for metadata major version 5 and above. It runs the inherited LoadVector, returns
 * LoadableBinaryItemData from ViewSolution, and returns the client's TagName alone from
 * OrderDomain, where TeltanexSiteBuilderType returns a name built from type and index.
 */
namespace Project
{
    using PRIRORA.ProjectLib;
    using System.Collections.Generic;

    internal class DatabaseListBuilderType : ResourceFactoryBuilderType
    {
        public DatabaseListBuilderType(WorkElement parent, string dataDirectoryPath, List<ProxyClient> clients, ProjectMetadata metadata) : base(parent, dataDirectoryPath, clients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            base.LoadVector();
        }

        protected override BinaryProjectItemData ViewSolution(string itemName, string clientTagName, string itemFileName)
        {
            return new LoadableBinaryItemData(itemName, clientTagName, itemFileName);
        }

        protected override string OrderDomain(ProxyClientDetails details)
        {
            return details.TagName;
        }
    }
}
