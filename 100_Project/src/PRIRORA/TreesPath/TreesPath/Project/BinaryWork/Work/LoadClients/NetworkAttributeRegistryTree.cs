namespace Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.LoadClients
{
    using System;
    using System.Diagnostics;

    using Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.File;
    using Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.View;
    using Prirora.TreesPath.TreesPath.Project.ProjectLib;
    using Prirora.TreesPath.TreesPath.Project.Server.Network.Types;
    using Prirora.TreesPath.TreesPath.Project.Severity;
    using Prirora.TreesPath.TreesPath.Project.Utils.UtilsLib;

    /// <summary>
    /// A work service that loads a client from the latest backup.
    /// </summary>
    internal class NetworkAttributeRegistryTree : BuilderAttributeRegistryTree
    {
        #region Fields

        /// <summary>
        /// Defines the proxy
        /// </summary>
        private readonly ProxyClientDetails propStoreDisposed;

        /// <summary>
        /// Defines the restore info manager
        /// </summary>
        private readonly MenuItemResolverRegistryTree valuesID;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkAttributeRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The ID of this work service.</param>
        /// <param name="cancelInitialized">A description for this work service.</param>
        /// <param name="parentVersion">The client to be restored.</param>
        public NetworkAttributeRegistryTree(int urlList, string cancelInitialized, DeviceEventArgsRegistryTree parentVersion)
             : base(urlList, cancelInitialized, new System.Collections.Generic.List<DeviceEventArgsRegistryTree> { parentVersion })
        {
            this.propStoreDisposed = parentVersion.Details;
            this.valuesID = Singleton<NodeRegistryTree>.Instance.Server.Clients.RestoreInfo;
        }

        #region Methods

        /// <summary>
        /// A method to perform work.
        /// </summary>
        protected override void UncheckReference()
        {
            // The exception is traced here and then rethrown unchanged, so callers still see it.
            try
            {
                TextFileInfoRegistryTree restoreInfo = new TextFileInfoRegistryTree(cancelInitialized);

                // When this returns false there is nothing to restore, and the client is cleared
                // instead.
                if (this.valuesID.UnregisterEditor(this.propStoreDisposed, restoreInfo))
                {
                    // The save status is cleared below on both paths.
                    this.valuesID.QuoteOptions(this.propStoreDisposed);

                    this.ReplaceNode(restoreInfo);
                }
                else
                {
                    this.AttachPath();
                }

                // Clear Previous Save Status
                this.valuesID.SplitStore(this.propStoreDisposed);
            }
            catch (Exception m)
            {
                cancelInitialized.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    $"LoadClientFromLatestWorkElement.DoTheWork: encountered exception: {m}");
                throw;
            }
        }

        /// <summary>
        /// Part of work method - clears the client when there is nothing to restore.
        /// </summary>
        private void AttachPath()
        {
            // The state is changed before the fail-safe clear runs.
            Singleton<NodeRegistryTree>.Instance.Server.State.ExtractBuilder();

            // Unlike the pre-clear in the base class, this clear is built with the
            // cancelInitialized option values.
            var createImageDirWorkElement = new PaneStreamRegistryTree(this, "Fail-safe client clear during restore", this.ProxyClientsForLoad, ProcessProviderRegistryTree.cancelInitialized, PluginEditorRegistryTree.cancelInitialized);

            createImageDirWorkElement.OrderIcon();
        }

        /// <summary>
        /// Part of work method - CreateWork of a plain cache load workelement.
        /// </summary>
        /// <param name="restoreInfo">
        /// The restoreInfo.
        /// </param>
        private void ReplaceNode(TextFileInfoRegistryTree restoreInfo)
        {
            this.CopyDeployment(restoreInfo);

            // For this source the archive is unpacked into the working directory first; any other
            // source is read from its background path without unpacking.
            if (restoreInfo.Source == TextFileInfoRegistryTree.XmlFileProviderRegistryTree.parentVersion)
            {
                // DataDirectoryPath must be set before EnableTreeNode, which unpacks into it.
                this.DataDirectoryPath = Utils.PaneTokenStubLoader.DetachDrive;

                // extract data archive - zipPath to client path
                this.EnableTreeNode(restoreInfo.CurZipDataPath);
            }
            else
            {
                this.DataDirectoryPath = restoreInfo.CurBgndPath;
            }

            // Run the versioned data load for the client.
            this.SortWindow();

            // create work element to load clients from list of proxy clients.
            this.ToggleBitmap();
        }

        /// <summary>
        /// The CopyDeployment
        /// Part 1 of <see cref="ReplaceNode"/>, status tracing.
        /// </summary>
        /// <param name="restoreInfo">The restoreInfo<see cref="TextFileInfoRegistryTree"/></param>
        private void CopyDeployment(TextFileInfoRegistryTree restoreInfo)
        {
            // The background source traces both the background path and the zip path; the user
            // source traces only the zip path.
            var fromBackground = restoreInfo.Source == TextFileInfoRegistryTree.XmlFileProviderRegistryTree.cancelInitialized;
            string sourceDesc, source;

            if (fromBackground)
            {
                sourceDesc = "background";
                source = $"{restoreInfo.CurBgndPath} \"{restoreInfo.CurZipDataPath}\"";
            }
            else
            {
                sourceDesc = "user";
                source = restoreInfo.CurZipDataPath;
            }

            // Trace..
            var messageToTrace = $@"Restoring last {sourceDesc} data to {this.propStoreDisposed.TagName} from {source} ({this.valuesID.NavigateSolution(this.propStoreDisposed)})";

            // The trace is written before any data is loaded, so a failed restore still leaves a
            // record of its source.
            OutlineConverterRegistryTree.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, messageToTrace);
        }

        /// <summary>
        /// The EnableTreeNode
        /// Create memory stream from archive file.
        /// </summary>
        /// <param name="urlList">
        /// The pathToZipArchive.
        /// </param>
        private void EnableTreeNode(string urlList)
        {
            // The archive is unpacked into DataDirectoryPath, which must already be set.
            var zip = new MemoryStackRegistryTree(this, "UnZip data archive", urlList, this.DataDirectoryPath, ServerEventArgsRegistryTree.cancelInitialized);

            zip.OrderIcon();
        }

        #endregion
    }
}
