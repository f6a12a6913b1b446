namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.TempestUtils;

    /// <summary>
    /// A process to copy data from one proxy client to another.
    /// </summary>
    internal class SolutionInvokerActivityQueue : WorkElement
    {
        /// <summary>
        /// The proxy client.
        /// </summary>
        private readonly ProxyClient clientProxy;

        /// <summary>
        /// The copy.
        /// </summary>
        private readonly SaveRequestDataMode copyMode;

        /// <summary>
        /// item status data queries for items and stereolinkers to save.
        /// </summary>
        private readonly List<ProjectItemStatusData> modifiedItems = new List<ProjectItemStatusData>();

        /// <summary>
        /// item status data queries for items that are not transferred.
        /// </summary>
        private readonly List<ProjectItemStatusData> deletedItems = new List<ProjectItemStatusData>();

        /// <summary>
        /// file data for items to remove, deleted only.
        /// </summary>
        private readonly List<ProjectItemFileData> itemsToDelete = new List<ProjectItemFileData>();

        /// <summary>
        /// The work elements.
        /// </summary>
        private readonly List<WorkElement> sessionSteps = new List<WorkElement>();

        /// <summary>
        /// The temporary directory.
        /// </summary>
        private readonly string tempDir;

        /// <summary>
        /// new or modified transport items.
        /// </summary>
        private IEnumerable<ProjectItemStatusData> allItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionInvokerActivityQueue"/> class.
        /// Make a new synchronization element.
        /// </summary>
        /// <param name="parentForErrorAndInfo">
        /// WE to inherit synchronization from.
        /// </param>
        /// <param name="description">
        /// Description for new helper.
        /// </param>
        /// <param name="proxyClient">
        /// The proxy Client.
        /// </param>
        /// <param name="copy">
        /// The copy.
        /// </param>
        public SolutionInvokerActivityQueue(WorkElement parentForErrorAndInfo, string description, ProxyClient proxyClient, SaveRequestDataMode copy)
            : base(parentForErrorAndInfo, description)
        {
            // The client and mode are fixed for the whole session.
            this.clientProxy = proxyClient;
            this.copyMode = copy;
            // The temp dir is read once here; deletions and existence checks all use this path.
            this.tempDir = SystemFilePaths.ProjectTempDir;
        }

        /// <summary>
        /// The do the work.
        /// </summary>
        protected override void DoTheWork()
        {
            // Making the mode work straight is very hard. The client processors will attempt to save or sync everything that it knows is loadable at the time the work
            // elements are created.

            // What does not transfer but should be removed?
            // 1) Saving: Removable items when not in save mode
            //    Sync: When mode is sync: Removable items sharing name with added or modified items.
            // 2) Syncing: Done last
            // As to where to remove the files from; a temp dir or the local dir is irrelevant (because syncing is done last), so select the local dir for no particular reason.

            // Set the client processor in save or sync mode
            this.sessionSteps.Add(new FormAttributeActivityQueue(this, CallbackOpType.SaveStart, this.clientProxy.Details));
            // The save start callbacks are placed before the switch to save mode, and the save end
            // callbacks before the switch back to normal.
            this.sessionSteps.Add(new ClientWorkElement(this, this.clientProxy, new CommandModeWorkRequest(this.clientProxy.Details.TagName, CommandMode.Save)));

            // Ask them for what items require files
            this.ObtainItemsToTransfer();

            // Simply do them in any order
            this.TransferItems();

            // Hide anything that is not transferred.
            this.DisableRemovableFiles();

            // Delete removed items in the local project unless copying
            this.DeleteItems();

            this.sessionSteps.Add(new FormAttributeActivityQueue(this, CallbackOpType.SaveEnd, this.clientProxy.Details));

            // Set the client processor back to normal mode and purge file visibility.
            this.sessionSteps.Add(new ClientWorkElement(this, this.clientProxy, new CommandModeWorkRequest(this.clientProxy.Details.TagName, CommandMode.Normal)));

            // Run the bus and take the output from it since it's instantiated in this WE
            foreach (WorkElement we in this.sessionSteps)
            {
                // Steps run in the order they were added; an exception stops the rest, so normal
                // mode may never be restored.
                we.Run();
                foreach (WorkElementData wed in we.OutputData)
                {
                    // Anything that is not item data is skipped.
                    BinaryProjectItemData bd = wed as BinaryProjectItemData;
                    if (bd != null)
                    {
                        this.OutputData.Add(bd);
                    }
                }

                // The list is not cleared, so running this a second time would repeat the earlier
                // steps too.
                this.FeedbackData.Add(new WorkElementStringData() { StringData = we.Info.UserDescription });
            }
        }

        /// <summary>
        /// The transfer items.
        /// </summary>
        private void TransferItems()
        {
            foreach (ProjectItemStatusData isd in this.modifiedItems)
            {
                // Each modified item is saved in the session's own mode.
                var transfer = new ClientWorkElement(this, this.clientProxy, new SaveWorkRequest(isd.ItemName, this.clientProxy.Details.TagName, this.copyMode));
                this.sessionSteps.Add(transfer);
            }
        }

        /// <summary>
        /// The disable removable files.
        /// </summary>
        private void DisableRemovableFiles()
        {
            foreach (ProjectItemStatusData isd in this.deletedItems)
            {
                // NoTransfer marks the item in the client without moving any data.
                var hideIt = new ClientWorkElement(this, this.clientProxy, new SaveWorkRequest(isd.ItemName, this.clientProxy.Details.TagName, SaveRequestDataMode.NoTransfer));
                this.sessionSteps.Add(hideIt);
            }
        }

        /// <summary>
        /// The delete items.
        /// </summary>
        private void DeleteItems()
        {
            foreach (ProjectItemFileData pid in this.itemsToDelete)
            {
                // Files are deleted right now while the list is being built, before any queued
                // step runs.
                pid.DeleteInFileSystem(this.tempDir);
                // The logged time is the current time, not the file's write time.
                this.FeedbackData.Add(new FileModificationLogData { ModificationType = FileModificationType.DeletionInTempDir, ModificationTime = DateTime.Now, FsPath = pid.GetFullPath(this.tempDir) });
            }
        }

        /// <summary>
        /// The obtain items to transfer.
        /// </summary>
        private void ObtainItemsToTransfer()
        {
            // Item status is fetched and run here at build time, so later changes on the client
            // are not seen by this session.
            this.allItems = this.GetItemsToTransfer();

            // See what items we need to transfer
            foreach (ProjectItemStatusData isd in this.allItems)
            {
                ProjectItemFileData pifd = new ProjectItemFileData { ClientTagName = this.clientProxy.Details.TagName, ItemFileName = isd.ItemName };

                // Here it's important to check what we have to copy and what has to be removed
                bool localFileExists = pifd.ExistsInFileSystem(this.tempDir);
                // Removed items are deleted only outside Copy mode; in Copy mode they fall through
                // to the later checks.
                if (isd.ModStatus == ModificationStatus.ItemRemoved && this.copyMode != SaveRequestDataMode.Copy)
                {
                    this.itemsToDelete.Add(pifd);
                }
                else if (isd.ModStatus == ModificationStatus.ItemUnchanged || !localFileExists)
                {
                    // Unchanged items, and changed items with no local file, are hidden rather
                    // than transferred.
                    this.deletedItems.Add(isd);
                }
                else if (this.ShouldTransferItem(isd))
                {
                    // Items that fail ShouldTransferItem are in no list and get no command at all.
                    this.modifiedItems.Add(isd);
                }
            }
        }

        /// <summary>
        /// Get the items that must be transferred.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerable{T}"/>.
        /// </returns>
        private IEnumerable<ProjectItemStatusData> GetItemsToTransfer()
        {
            // Copy mode reads status without merged requests; Save and Sync modes read it with
            // them.
            ItemsGetMode mode = this.copyMode == SaveRequestDataMode.Copy ? ItemsGetMode.NoMergeRequests : ItemsGetMode.MergeRequests;
            var statusGetter = new ClientWorkElement(this, this.clientProxy, new GetItemsStatusWorkRequest(this.clientProxy.Details.TagName, mode));
            statusGetter.Run();
            return statusGetter.OutputData.OfType<ProjectItemStatusData>();
        }

        // Test if ISD should be included in SaveRequested item list. Didn't want this inline in the foreach loop.
        /// <summary>
        /// The should transfer item.
        /// </summary>
        /// <param name="isd">
        /// The isd.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool ShouldTransferItem(ProjectItemStatusData isd)
        {
            // In Sync mode only modified items are sent; in other modes anything not removed is
            // sent, which includes new items.
            return this.copyMode == SaveRequestDataMode.Sync ? isd.ModStatus == ModificationStatus.ItemModified : isd.ModStatus != ModificationStatus.ItemRemoved;
        }
    }
}
