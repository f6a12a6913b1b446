/*
 * Loads project data with major version 5 or higher, which is the range
 * CommandResolverMemoryResolver sends here, and runs only the base ExitDisk step. Each client's
 * data directory is named by its tag, and each item is wrapped as LoadableBinaryItemData.
 */
using System.Collections.Generic;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ServerSiteMemoryResolver : ImageConverterMemoryResolver
    {
        public ServerSiteMemoryResolver(WorkElement work, string commandPath, List<ProxyClient> clients, ProjectMetadata metadata)
            : base(work, commandPath, clients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            ExitDisk();
        }

        protected override BinaryProjectItemData CheckContext(string dataPath, string name, string clientTagName)
        {
            return new LoadableBinaryItemData(dataPath, name, clientTagName);
        }

        protected override string SplitStream(ProxyClientDetails details)
        {
            return details.TagName;
        }
    }
}
