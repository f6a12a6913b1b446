/*
 * Saves one proxy client's items to the project temp directory. It first asks the client for item
 * statuses and sorts the items into files to delete, items needing a complete save and items saved
 * with the given mode. It then builds a chain of child elements that starts with a start callback
 * and a request block. The chain ends with an end callback and a return to normal requests, so the
 * save requests run while requests are blocked. The children run one after another, and their
 * binary item data is collected as this element's output.
 */
namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;
    using System.Collections.Generic;
    using System.Linq;
    using System;

    /// <summary>
    /// WorkGroup for saving a specific client proxy and its XML representation. The
    /// first two child WorkElements are in the GUI Thread Context.
    /// </summary>
    internal class PartitionTokenGroupAttribute : WorkElement
    {
        private readonly ProxyClient client;
        private readonly SaveRequestDataMode saveMode;
        private readonly string tempDir;
        /// <summary>
        /// Set by SortItemsByStatus and read only there.
        /// </summary>
        private IEnumerable<ProjectItemStatusData> itemStatuses;
        /// <summary>
        /// The three lists below are filled by SortItemsByStatus during DoTheWork.
        /// </summary>
        private readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemStatusData> itemsToSaveComplete = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemFileData> filesToDelete = new List<ProjectItemFileData>();
        private readonly List<WorkElement> childElements = new List<WorkElement>();

        /// <summary>
        /// Save the specified proxy client.
        /// </summary>
        public PartitionTokenGroupAttribute(WorkElement parent, string description, ProxyClient client, SaveRequestDataMode saveMode)
            : base(parent, description)
        {
            this.client = client;
            this.saveMode = saveMode;
            tempDir = SystemFilePaths.ProjectTempDir;
        }

        protected override void DoTheWork()
        {
            childElements.Add(new MenuItemScopeGroupAttribute(this, CallbackOpType.SaveStart, client.Details));
            // These elements are only queued here; the status query in SortItemsByStatus runs
            // before them, while the client is still unblocked.
            childElements.Add(new ClientWorkElement(this, client, new CommandModeWorkRequest(client.Details.TagName, CommandMode.BlockRequestsDoNotInvoke)));

            SortItemsByStatus();
            AddSaveElements();
            AddCompleteSaveElements();
            // The deletions happen immediately while the chain is built, before any queued child
            // runs.
            DeleteRemovedFiles();

            childElements.Add(new MenuItemScopeGroupAttribute(this, CallbackOpType.SaveEnd, client.Details));
            // Normal requests are restored only after every save element has run.
            childElements.Add(new ClientWorkElement(this, client, new CommandModeWorkRequest(client.Details.TagName, CommandMode.NormalInvocationsAndRequests)));

            foreach (var element in childElements)
            {
                element.Run();

                foreach (var data in element.OutputData)
                {
                    // Only binary item data is passed up to the parent; other output is dropped.
                    var itemData = data as BinaryProjectItemData;
                    if (itemData != null)
                    {
                        OutputData.Add(itemData);
                    }
                }

                // One feedback entry is added for each child element, in run order.
                FeedbackData.Add(new WorkElementStringData { StringData = element.Info.UserDescription });
            }
        }

        private void AddSaveElements()
        {
            foreach (var item in itemsToSave)
            {
                var saveElement = new ClientWorkElement(this, client, new SaveWorkRequest(item.ItemName, client.Details.TagName, saveMode));
                childElements.Add(saveElement);
            }
        }

        private void AddCompleteSaveElements()
        {
            foreach (var item in itemsToSaveComplete)
            {
                var saveElement = new ClientWorkElement(this, client, new SaveWorkRequest(item.ItemName, client.Details.TagName, SaveRequestDataMode.CompleteWithClear));
                childElements.Add(saveElement);
            }
        }

        private void DeleteRemovedFiles()
        {
            foreach (var fileData in filesToDelete)
            {
                fileData.DeleteInFileSystem(tempDir);
                FeedbackData.Add(new FileModificationLogData { ModificationType = FileModificationType.DeletionInTempDir, ModificationTime = DateTime.Now, FsPath = fileData.GetFullPath(tempDir) });
            }
        }

        private void SortItemsByStatus()
        {
            itemStatuses = GetItemsStatus();
            foreach (var item in itemStatuses)
            {
                var fileData = new ProjectItemFileData { ClientTagName = client.Details.TagName, ItemFileName = item.ItemName };
                bool existsInFileSystem = fileData.ExistsInFileSystem(tempDir);

                // In CompleteWithoutClear mode, deleted items fall through to the checks below; an
                // existing file then reaches ShouldSave, which returns false for a deleted status,
                // so the file is neither deleted nor saved.
                if (item.ModStatus == ModificationStatus.DeletedInProxyAndPresentInFileSystem && saveMode != SaveRequestDataMode.CompleteWithoutClear)
                {
                    filesToDelete.Add(fileData);
                }
                else if (item.ModStatus == ModificationStatus.ModifiedInProxyAndPresentInFileSystem || !existsInFileSystem)
                {
                    itemsToSaveComplete.Add(item);
                }
                else if (ShouldSave(item))
                {
                    itemsToSave.Add(item);
                }
            }
        }

        private IEnumerable<ProjectItemStatusData> GetItemsStatus()
        {
            var getMode = saveMode == SaveRequestDataMode.CompleteWithoutClear ? ItemsGetMode.AllExpectedInFileSystem : ItemsGetMode.AllExpectedInProxy;

            var statusElement = new ClientWorkElement(this, client, new GetItemsStatusWorkRequest(client.Details.TagName, getMode));
            // Runs synchronously, so the statuses are available before the chain is built.
            statusElement.Run();

            return statusElement.OutputData.OfType<ProjectItemStatusData>();
        }

        private bool ShouldSave(ProjectItemStatusData item)
        {
            if (saveMode == SaveRequestDataMode.Incremental)
            {
                // Items reaching this point exist on disk and are not marked modified.
                return item.ModStatus == ModificationStatus.UnchangedInProxyAndFileSystem;
            }

            // Any mode other than Incremental saves every item not marked deleted.
            return !(item.ModStatus == ModificationStatus.DeletedInProxyAndPresentInFileSystem);
        }
    }
}
