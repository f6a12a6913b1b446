namespace Project
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.TempestUtils;

    /// <summary>
    /// The save load work list.
    /// </summary>
    internal class PackageInvokerActivityQueue : MenuItemTypeActivityQueue
    {
        #region fields

        /// <summary>
        /// The work element that creates the files.
        /// </summary>
        private readonly WorkElement createFilesWorkElement;

        /// <summary>
        /// The work element that creates the file metadata.
        /// </summary>
        private readonly WorkElement createMetadataWorkElement;

        /// <summary>
        /// The work element that copies to the background dir.
        /// </summary>
        private readonly FormResolverActivityQueue copyToBackgroundWorkElement;

        /// <summary>
        /// The destination proxy client details.
        /// </summary>
        private readonly ProxyClientDetails proxyClientDst;

        #endregion

        #region ctors

        /// <inheritdoc />
        public PackageInvokerActivityQueue(int parentId, string description, ProxyClient proxyClientSrc, ProxyClient proxyClientDst)
            : base(parentId, description, new List<ProxyClient> { proxyClientDst }, MenuItemScopeActivityQueue.NamesOnly)
        {
            // Only the details are kept; the destination client is also the only entry in the base
            // client list.
            this.proxyClientDst = proxyClientDst.Details;
            // The data is read from the source client in Copy mode, so removed items are never
            // deleted from the temp dir.
            this.DataLoadWork = new SolutionInvokerActivityQueue(this, "Copy proxy client " + proxyClientSrc.Details, proxyClientSrc, SaveRequestDataMode.Copy);
            // All helpers work in the project temp dir so the files, metadata and background copy
            // all refer to the same place.
            this.createFilesWorkElement = new PaneListActivityQueue(this, SystemFilePaths.ProjectTempDir);
            this.createMetadataWorkElement = new PluginInvokerActivityQueue(this, "Create file metadata after sync", SystemFilePaths.ProjectTempDir, new List<ProxyClientDetails> { this.proxyClientDst });
            this.copyToBackgroundWorkElement = new FormResolverActivityQueue(this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
        }
        #endregion

        #region methods

        /// <inheritdoc />
        protected override void DoTheWork()
        {
            // Get data out of the actual source
            this.DataLoadWork.Run();

            // Patch the output so the ClientTagName member is the one we want
            foreach (BinaryProjectItemData bpd in this.DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                // Rewriting the tag makes the source's data look as if it came from the
                // destination client, so files are written under the destination's name.
                bpd.ClientTagName = this.proxyClientDst.TagName;
            }

            // put it where the createFilesWorkElement can find it, and copy over the tracking data
            this.createFilesWorkElement.InputData.AddRange(this.DataLoadWork.OutputData);
            // Run the metadata element so its output holds the file metadata for the destination.
            this.createMetadataWorkElement.Run();
            this.createFilesWorkElement.InputData.AddRange(this.createMetadataWorkElement.OutputData);

            // Define the local data source
            this.DefineTheDataSource();

            // Give each one its turn
            this.createFilesWorkElement.Run();
            // The background copy runs after the files are written so it captures the synced data.
            this.copyToBackgroundWorkElement.Run();
        }

        #endregion
    }
}
