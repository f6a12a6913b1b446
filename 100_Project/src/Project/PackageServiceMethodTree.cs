/*
 * Loader chosen for major version 5 and later. It runs the shared AllocateTeltanex step with no
 * extra work before or after. It builds LoadableBinaryItemData items and uses each client's
 * TagName unchanged as its data name.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    class PackageServiceMethodTree:PaneInfoMethodTree
    {
        public PackageServiceMethodTree(WorkElement owner,
            string dataPath,
            List<ProxyClient> requestedClients,
            ProjectMetadata currentMetadata)
            : base(owner, dataPath, requestedClients, currentMetadata)
        {
        }

        protected override void DoTheWork()
        {
            AllocateTeltanex();
        }

        protected override BinaryProjectItemData SaveIcon(string dataName, string tagName, string targetPath)
        {
            return new LoadableBinaryItemData(dataName, tagName, targetPath);
        }

        protected override string CheckTreeNode(ProxyClientDetails details)
        {
            // Unlike the older loaders, the saved name is the tag name itself, with no type and
            // index to rebuild.
            return details.TagName;
        }
    }
}
