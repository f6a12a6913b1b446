/*
 * Loader chosen for metadata major versions 2 to 4. It runs the inherited LoadVector and then
 * removes each client's old-style folder under the data path. That folder name is built by
 * OrderDomain from the client type and network index.
 */
namespace Project
{
    using PRIRORA.ProjectLib;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    internal class TeltanexSiteBuilderType : ResourceFactoryBuilderType
    {
        public TeltanexSiteBuilderType(WorkElement parent, string dataDirectoryPath, List<ProxyClient> clients, ProjectMetadata metadata) : base(parent, dataDirectoryPath, clients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            this.LoadVector();
            this.DeleteLegacyDirectoryNames();
        }

        protected override BinaryProjectItemData ViewSolution(string itemName, string clientTagName, string itemFileName)
        {
            return new LoadableBinaryItemData(itemName, clientTagName, itemFileName);
        }

        protected override string OrderDomain(ProxyClientDetails details)
        {
            // Local clients always use index 0. For example, a local client of type T gives "T0",
            // and a remote one with NetworkIndex 3 gives "T3".
            uint num = details.IsLocal ? 0 : details.NetworkIndex;
            return string.Format("{0}{1}", details.Type.ToString(), num);
        }

        private void DeleteLegacyDirectoryNames()
        {
            // Any failure while deleting is traced and swallowed, so the load still counts as
            // done, but once one deletion throws, later clients in the list are not processed.
            try
            {
                foreach (ProxyClient client in base.ProxyClients)
                {
                    string path = OrderDomain(client.Details);
                    string directory = Path.Combine(base.DataPath, path);
                    // Only existing folders are deleted, recursively, and a missing folder is not
                    // an error.
                    if (Directory.Exists(directory))
                    {
                        ResourceFactoryBuilderType.parentName.TraceEvent(TraceEventType.Information, 0, "Deleting {0} because proxy will save an new v5 dir name", new object[] { directory });
                        Directory.Delete(directory, true);
                    }
                }
            }
            catch (Exception exception)
            {
                ResourceFactoryBuilderType.parentName.TraceEvent(TraceEventType.Error, 0, "DeleteLegacyDirectoryNames threw {0}", new object[] { exception });
            }
        }

        private bool HasClientWithDirectoryName(string directoryName)
        {
            DirectoryNameMatcher matcher = new DirectoryNameMatcher();
            matcher.directoryName = directoryName;
            matcher.owner = this;
            return base.ProxyClients.Any<ProxyClient>(matcher.Matches);
        }

        private sealed class DirectoryNameMatcher
        {
            public TeltanexSiteBuilderType owner;
            public string directoryName;

            public bool Matches(ProxyClient client)
            {
                // This Equals comparison is ordinal and case-sensitive.
                return this.owner.OrderDomain(client.Details).Equals(this.directoryName);
            }
        }
    }
}
