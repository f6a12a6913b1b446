namespace Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.LoadClients
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.PopulateClients;
    using Prirora.TreesPath.TreesPath.Project.ProjectLib;
    using Prirora.TreesPath.TreesPath.Project.Server.Network.Types;
    using Prirora.TreesPath.TreesPath.Project.Utils.UtilsLib;

    /// <summary>
    /// Abstract base class for work services that load clients from archived
    /// files
    /// </summary>
    internal abstract class BuilderAttributeRegistryTree : TreeNodeListRegistryTree
    {
        #region Fields

        /// <summary>
        /// The clients passed for load.
        /// </summary>
        private readonly List<DeviceEventArgsRegistryTree> userDataCollection;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the DataDirectoryPath.
        /// </summary>
        protected string DataDirectoryPath { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BuilderAttributeRegistryTree"/> class.
        /// Class constructor.
        /// </summary>
        /// <param name="urlList">The ID of the worker.</param>
        /// <param name="cancelInitialized">The description of the worker.</param>
        /// <param name="parentVersion">The list of clients to load.</param>
        protected BuilderAttributeRegistryTree(int urlList, string cancelInitialized, List<DeviceEventArgsRegistryTree> parentVersion)
            : base(urlList, cancelInitialized, parentVersion, SolutionTokenRegistryTree.cancelInitialized)
        {
            // The list is kept so that SortWindow passes the original clients to the loader, even
            // after ToggleBitmap replaces ProxyClientsForLoad.
            this.userDataCollection = parentVersion;

            // Bit of runtime error checking (i.e. for debugging), the calling classes should
            // have done all this error checking.
            if (!this.userDataCollection.Any())
            {
                // UserErrorMessage is set before the throw so the user sees a readable message.
                this.UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException("No clients for load!");
            }
        }

        #region Methods

        /// <summary>
        /// The SortWindow
        /// </summary>
        protected void SortWindow()
        {
            // Reading the metadata also unpacks DataDirectoryPath, so that path must be set before
            // this call.
            var contents = this.ReplaceMenuItem();

            // Filter call out to derived classes, nothing repeated below this point in derived classes
            if (contents.MajorVersion <= 1)
            {
                // MajorVersion 0 or 1 picks this loader, as do negative values.
                this.DataLoadWork = new PluginOptionsRegistryTree(this, this.DataDirectoryPath, this.userDataCollection, contents);
            }
            else if (contents.MajorVersion <= 4)
            {
                // MajorVersion 2 through 4 picks this loader.
                this.DataLoadWork = new AspectInvokerRegistryTree(this, this.DataDirectoryPath, this.userDataCollection, contents);
            }
            else
            {
                // MajorVersion 5 and above picks this loader; for example, version 5 lands here.
                this.DataLoadWork = new ProcessSerializerRegistryTree(this, this.DataDirectoryPath, this.userDataCollection, contents);
            }

            this.DataLoadWork.OrderIcon();
        }

        /// <summary>
        /// A method that reads metadata from files to be loaded and verifies
        /// current server type against server type indicated by the file(s)
        /// </summary>
        /// <returns>The metadata read from the files.</returns>
        private ProjectMetadata ReplaceMenuItem()
        {
            // The container must run before its OutputData is read.
            ConditionContextRegistryTree zipContents = new ConditionContextRegistryTree(this, this.DataDirectoryPath);

            zipContents.OrderIcon();

            // Extract the meta-data from the OutputData
            var metadataContainer = zipContents.OutputData.OfType<SolutionFactoryRegistryTree>().FirstOrDefault();

            // Only the first container is used; any further ones are ignored.
            if (null == metadataContainer || null == metadataContainer.Metadata)
            {
                // The failure is traced before the throw, and the user message is set so the
                // caller can show it.
                cancelInitialized.TraceEvent(TraceEventType.Error, 0, "Null metadata generated!");
                this.UserErrorMessage = "No valid metadata found in archive.";
                throw new NullReferenceException("Null metadata");
            }

            return metadataContainer.Metadata;
        }

        #endregion
    }
}
