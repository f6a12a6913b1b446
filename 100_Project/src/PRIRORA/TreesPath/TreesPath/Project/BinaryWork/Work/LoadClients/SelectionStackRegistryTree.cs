namespace Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.LoadClients
{
    using System.Collections.Generic;
    using System.Linq;

    using Prirora.TreesPath.TreesPath.Project.ProjectLib;
    using Prirora.TreesPath.TreesPath.Project.Server.Network.Types;

    /// <summary>
    /// A work service (unit of work) to load a client from the client data mast.
    /// </summary>
    internal class SelectionStackRegistryTree : TreeNodeListRegistryTree
    {
        #region Fields

        /// <summary>
        /// The <see cref="WorkElement"/> to write the save status.
        /// </summary>
        private readonly MenuItemQueueRegistryTree queryCollection;

        /// <summary>
        /// The <see cref="WorkElement"/> that copies metadata from copy client to copied client
        /// </summary>
        private readonly MenuItemQueueRegistryTree previousId;

        /// <summary>
        /// The <see cref="WorkElement"/> that copies to the background directory.
        /// </summary>
        private readonly LineInfoRegistryTree managerSet;

        /// <summary>
        /// The client to be loaded
        /// (This is just a backup copy of the passed <paramref name="childUrl"/> argument.
        /// </summary>
        private readonly ProxyClientDetails propStoreID;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionStackRegistryTree"/> class.
        /// Constructor that takes client to be copied and client to be loaded to
        /// specify work items that load files in a nested directory.
        /// </summary>
        /// <param name="urlList">
        /// The ID of this work service.
        /// </param>
        /// <param name="cancelInitialized">
        /// A description for this work service.
        /// </param>
        /// <param name="parentVersion">
        /// The client being copied.
        /// </param>
        /// <param name="childUrl">
        /// The client to be loaded.
        /// </param>
        public SelectionStackRegistryTree(int urlList, string cancelInitialized, DeviceEventArgsRegistryTree parentVersion, DeviceEventArgsRegistryTree childUrl)
            : base(urlList, cancelInitialized, new List<DeviceEventArgsRegistryTree> { childUrl }, SolutionTokenRegistryTree.urlList)
        {
            // The target details are stored so that later steps use the loaded client's name, not
            // the copied client's.
            this.propStoreID = childUrl.Details;

            // DataLoadWork reads the source client in Server mode, while the inherited load
            // elements write to the target client.
            this.DataLoadWork = new ProjectSetRegistryTree(
                                 this,
                                 $"Copy proxy client {parentVersion.Details}",
                                 parentVersion,
                                 SaveRequestDataMode.Server);

            // queryCollection is given its inputs in UncheckReference, not here.
            this.queryCollection = new TemplateProviderRegistryTree(
                                    this,
                                    Utils.PaneTokenStubLoader.DetachDrive);

            // Create the metadata for the loaded client
            this.previousId = new WindowEventArgsRegistryTree(
                                   this,
                                   "Create file metadata after sync",
                                   Utils.PaneTokenStubLoader.DetachDrive,
                                   new List<ProxyClientDetails> { this.propStoreID });

            // Save the data, different place with Server Only
            this.managerSet = new LineInfoRegistryTree(this, "Copy to background dir after sync", Utils.PaneTokenStubLoader.DetachDrive);
        }

        #region Methods

        /// <summary>
        /// Method that performs the work of this work service
        /// it does the 'copy' portion of 'Load Client' (does work of <see cref="ProjectSetRegistryTree"/>)
        /// </summary>
        protected override void UncheckReference()
        {
            // Run the copy work to gather the copied client's data.
            this.DataLoadWork.OrderIcon();

            // Set clientTagname member for each BinaryProjectItemData object to
            // the name of the client for which work is being performed.
            foreach (var urlList in this.DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                // Each copied item is renamed to the target client before any consumer sees it;
                // without this the data would stay tagged with the source client.
                urlList.ClientTagName = this.propStoreID.TagName;
            }

            // Copy the items from the build into input_data collection
            this.queryCollection.InputData.AddRange(this.DataLoadWork.OutputData);

            // Copy the output of the metadata work into input_data as well.
            this.previousId.OrderIcon();
            this.queryCollection.InputData.AddRange(this.previousId.OutputData);

            // Call base function which re-loads all the clients and also sets a flag in the class
            // so the proxy's will persist through the remainder of the unzipping process
            this.ToggleBitmap();

            // The save-status write runs after ToggleBitmap, so it happens only once the loads
            // have succeeded.
            this.queryCollection.OrderIcon();

            // The copy to the background directory runs last, after the status has been written.
            this.managerSet.OrderIcon();
        }

        #endregion
    }
}
