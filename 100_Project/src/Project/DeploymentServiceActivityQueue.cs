/*
 * Supplies the per-client hooks of a VectorTypeActivityQueue: running the queue only deletes the
 * client directories, each item's data is wrapped as loadable binary item data, and each client's
 * directory is named by its tag name alone.
 */
namespace Project
{
    using System.Collections.Generic;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;

    /// <summary>
    /// The save load data work list.
    /// </summary>
    internal class DeploymentServiceActivityQueue : VectorTypeActivityQueue
    {
        /// <inheritdoc />
        public DeploymentServiceActivityQueue(WorkElement parentForErrorAndInfo, string description, List<ProxyClient> proxyClients, ProjectMetadata update) : base(parentForErrorAndInfo, description, proxyClients, update)
        {
        }

        /// <inheritdoc />
        protected override void DoTheWork()
        {
            // Unlike the dialog-token queue, this does not also remove legacy directory names
            // afterwards.
            this.DeleteClientDirectories();
        }

        /// <inheritdoc />
        protected override BinaryProjectItemData GetBinaryProjectItemData(string clientTagName, string itemName, string itemTempPath)
        {
            return new LoadableBinaryItemData(clientTagName, itemName, itemTempPath);
        }

        /// <inheritdoc />
        protected override string MakeClientDirectoryString(ProxyClientDetails pd)
        {
            return pd.TagName;
        }
    }
}
