/*
 * Saves one proxy client by asking it for its item statuses, sorting the items into three groups,
 * and then running a sequence of child elements. That sequence is: a save-start condition set,
 * BeginSave command mode, one save request per item to save, one per item to save unmodified, a
 * save-end condition set and Normal command mode. Files of items sorted for deletion are removed
 * from the temp directory while the list is built, before any child runs. Only the children's
 * BinaryProjectItemData output is passed on, and each child's user description is added as
 * feedback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class SaveProxyClientWorkElement : WorkElement
    {
        private readonly ProxyClient proxy;
        private readonly SaveRequestDataMode saveMode;
        private readonly string tempDirectory;
        /// <summary>
        /// Set by SortItems from the status request's output, as a lazy OfType query over that
        /// output.
        /// </summary>
        private IEnumerable<ProjectItemStatusData> itemStatuses;
        /// <summary>
        /// Filled by SortItems; each item ends up in at most one of these three lists, or in none.
        /// </summary>
        private readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemStatusData> itemsToSaveUnmodified = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemFileData> filesToDelete = new List<ProjectItemFileData>();
        private readonly List<WorkElement> workElements = new List<WorkElement>();

        public SaveProxyClientWorkElement(WorkElement parent,
            string description,
            ProxyClient client,
            SaveRequestDataMode mode)
            : base(parent,
                description)
        {
            proxy = client;
            saveMode = mode;
            tempDirectory = SystemFilePaths.ProjectTempDir;
        }

        protected override void DoTheWork()
        {
            workElements.Add(new ActivityResolverConditionSet(this,
                CallbackOpType.SaveStart,
                proxy.Details));

            workElements.Add(new ClientWorkElement(this,
                proxy,
                new CommandModeWorkRequest(proxy.Details.TagName,
                    CommandMode.BeginSave)));

            // Must run before the request-building steps, which read the lists it fills.
            SortItems();

            AddSaveRequests();

            AddUnmodifiedSaveRequests();

            // Deletion happens immediately, while the child list is still being built, not when
            // the children run.
            DeleteRemovedFiles();

            workElements.Add(new ActivityResolverConditionSet(this,
                CallbackOpType.SaveEnd,
                proxy.Details));

            workElements.Add(new ClientWorkElement(this,
                proxy,
                new CommandModeWorkRequest(proxy.Details.TagName,
                    CommandMode.Normal)));

            // Children run in the order added, so BeginSave precedes every save request and Normal
            // mode is restored last.
            foreach (WorkElement element in workElements)
            {
                element.Run();

                foreach (WorkElementData data in element.OutputData)
                {
                    // Output that is not BinaryProjectItemData is skipped.
                    BinaryProjectItemData itemData = data as BinaryProjectItemData;
                    if (itemData != null)
                    {
                        OutputData.Add(itemData);
                    }
                }

                FeedbackData.Add(new WorkElementStringData
                {
                    StringData = element.Info.UserDescription
                });
            }
        }

        private void AddSaveRequests()
        {
            foreach (ProjectItemStatusData status in itemsToSave)
            {
                ClientWorkElement saveElement = new ClientWorkElement(this,
                    proxy,
                    new SaveWorkRequest(status.ItemName,
                        proxy.Details.TagName,
                        saveMode));

                workElements.Add(saveElement);
            }
        }

        private void AddUnmodifiedSaveRequests()
        {
            foreach (ProjectItemStatusData status in itemsToSaveUnmodified)
            {
                ClientWorkElement saveElement = new ClientWorkElement(this,
                    proxy,
                    new SaveWorkRequest(status.ItemName,
                        proxy.Details.TagName,
                        SaveRequestDataMode.SaveUnmodified));

                workElements.Add(saveElement);
            }
        }

        private void DeleteRemovedFiles()
        {
            foreach (ProjectItemFileData itemData in filesToDelete)
            {
                itemData.DeleteInFileSystem(tempDirectory);

                FeedbackData.Add(new FileModificationLogData
                {
                    ModificationType = FileModificationType.DeletionInTempDir,
                    ModificationTime = DateTime.Now,
                    FsPath = itemData.GetFullPath(tempDirectory)
                });
            }
        }

        private void SortItems()
        {
            itemStatuses = GetItemStatuses();

            foreach (ProjectItemStatusData status in itemStatuses)
            {
                ProjectItemFileData fileData = new ProjectItemFileData
                {
                    ClientTagName = proxy.Details.TagName,
                    ItemFileName = status.ItemName
                };

                bool existsOnDisk = fileData.ExistsInFileSystem(tempDirectory);

                // For each item the first match wins. Current items are deleted unless all items
                // are being saved. PreviouslySaved items, or items with no file in the temp
                // directory, are saved unmodified. The rest are saved in this element's mode if
                // ShouldSave agrees. In SaveModified mode, a Modified item with a file on disk is
                // saved, a Modified item without a file is saved unmodified, and a Current item's
                // file is deleted.
                if (status.ModStatus == ModificationStatus.Current &&
                    saveMode != SaveRequestDataMode.SaveAllItems)
                {
                    filesToDelete.Add(fileData);
                }
                else if (status.ModStatus == ModificationStatus.PreviouslySaved || !existsOnDisk)
                {
                    itemsToSaveUnmodified.Add(status);
                }
                else if (ShouldSave(status))
                {
                    itemsToSave.Add(status);
                }
            }
        }

        private IEnumerable<ProjectItemStatusData> GetItemStatuses()
        {
            // SaveAllItems asks for every item; any other mode asks only for enabled items.
            ItemsGetMode getMode = saveMode == SaveRequestDataMode.SaveAllItems
                ? ItemsGetMode.GetAll
                : ItemsGetMode.GetEnabledItems;

            ClientWorkElement statusElement = new ClientWorkElement(this,
                proxy,
                new GetItemsStatusWorkRequest(proxy.Details.TagName,
                    getMode));

            statusElement.Run();

            // Any other output of the status element is ignored.
            return statusElement.OutputData.OfType<ProjectItemStatusData>();
        }

        private bool ShouldSave(ProjectItemStatusData status)
        {
            // In SaveModified mode only Modified items qualify; in every other mode any status
            // except Current qualifies.
            return saveMode == SaveRequestDataMode.SaveModified
                ? status.ModStatus == ModificationStatus.Modified
                : status.ModStatus != ModificationStatus.Current;
        }
    }
}
