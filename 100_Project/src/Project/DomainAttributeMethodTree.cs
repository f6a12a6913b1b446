/*
 * Saves one proxy client's items into the project temp directory. DoTheWork first queries the item
 * statuses and sorts them into items to save, items to create and files to delete. It then queues
 * the SaveStart callback, a Stop command, save requests for the modified and then the created
 * items, the SaveEnd callback and a CreateAndRun command. Deletions are done directly on disk
 * while the list is built, so they happen before any queued element runs. Only binary outputs of
 * the queued elements become this element's output, and each element's description is recorded as
 * feedback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;

namespace Project
{
    internal class DomainAttributeMethodTree : WorkElement
    {
        private readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();

        private readonly List<ProjectItemStatusData> itemsToCreate = new List<ProjectItemStatusData>();

        private readonly List<ProjectItemFileData> filesToDelete = new List<ProjectItemFileData>();

        private readonly List<WorkElement> workElements = new List<WorkElement>();

        private readonly ProxyClient client;

        private readonly SaveRequestDataMode saveMode;

        private readonly string tempDir;

        private IEnumerable<ProjectItemStatusData> itemStatuses;

        public DomainAttributeMethodTree(WorkElement parent, string description, ProxyClient client, SaveRequestDataMode saveMode)
          : base(parent, description)
        {
            this.client = client;
            this.saveMode = saveMode;
            this.tempDir = SystemFilePaths.ProjectTempDir;
        }

        protected override void DoTheWork()
        {
            this.workElements.Add((WorkElement) new StreamTreeMethodTree(this, CallbackOpType.SaveStart, this.client.Details));
            this.workElements.Add((WorkElement) new ClientWorkElement(this, this.client, (IWorkRequest) new CommandModeWorkRequest(this.client.Details.TagName, CommandMode.Stop)));
            // The status query and any deletions happen here, before the SaveStart and Stop
            // elements queued above have run.
            SortItemsByStatus();
            AddModifiedItemSaves();
            AddCreatedItemSaves();
            DeleteRemovedItems();
            this.workElements.Add((WorkElement) new StreamTreeMethodTree(this, CallbackOpType.SaveEnd, this.client.Details));
            this.workElements.Add((WorkElement) new ClientWorkElement(this, this.client, (IWorkRequest) new CommandModeWorkRequest(this.client.Details.TagName, CommandMode.CreateAndRun)));
            // Each element runs to completion before the next one starts, so Stop precedes every
            // save and CreateAndRun comes last.
            foreach (WorkElement workElement in this.workElements)
            {
                workElement.Run();
                foreach (WorkElementData workElementData in workElement.OutputData)
                {
                    // Non-binary outputs are skipped.
                    global::PRIRORA.ProjectLib.BinaryProjectItemData binaryData = workElementData as global::PRIRORA.ProjectLib.BinaryProjectItemData;
                    if (binaryData != null)
                    {
                        this.OutputData.Add((WorkElementData) binaryData);
                    }
                }
                this.FeedbackData.Add((WorkElementData) new WorkElementStringData()
                {
                    StringData = workElement.Info.UserDescription
                });
            }
        }

        private void AddModifiedItemSaves()
        {
            foreach (ProjectItemStatusData item in this.itemsToSave)
            {
                // Modified items use the client's chosen save mode, whereas AddCreatedItemSaves
                // always forces CreateClients.
                ClientWorkElement element = new ClientWorkElement(this, this.client, (IWorkRequest) new SaveWorkRequest(item.ItemName, this.client.Details.TagName, this.saveMode));
                this.workElements.Add((WorkElement) element);
            }
        }

        private void AddCreatedItemSaves()
        {
            foreach (ProjectItemStatusData item in this.itemsToCreate)
            {
                ClientWorkElement element = new ClientWorkElement(this, this.client, (IWorkRequest) new SaveWorkRequest(item.ItemName, this.client.Details.TagName, SaveRequestDataMode.CreateClients));
                this.workElements.Add((WorkElement) element);
            }
        }

        private void DeleteRemovedItems()
        {
            foreach (ProjectItemFileData file in this.filesToDelete)
            {
                // The path is captured before deletion so the log entry can still report it.
                string path = file.GetFullPath(this.tempDir);
                file.DeleteInFileSystem(this.tempDir);
                FeedbackData.Add((WorkElementData) new FileModificationLogData()
                {
                    ModificationType = FileModificationType.DeletionInTempDir,
                    ModificationTime = System.DateTime.Now,
                    FsPath = path
                });
            }
        }

        private void SortItemsByStatus()
        {
            this.itemStatuses = GetItemsStatus();
            foreach (ProjectItemStatusData data in this.itemStatuses)
            {
                ProjectItemFileData file = new ProjectItemFileData()
                {
                    ClientTagName = this.client.Details.TagName,
                    ItemFileName = data.ItemName
                };
                bool exists = file.ExistsInFileSystem(this.tempDir);
                // Each item is checked in this order. A Deleted item goes to deletion unless the
                // mode is ReplaceClients. Otherwise an Unmodified item, or one with no file on
                // disk, is created. Anything else goes to saving only if NeedsSave agrees. For
                // example, a Modified item with no file is created, not saved. A Deleted item
                // under ReplaceClients whose file exists reaches NeedsSave, which returns false,
                // so nothing is queued; if that file is missing, the item is created.
                if (data.ModStatus == ModificationStatus.Deleted && this.saveMode != SaveRequestDataMode.ReplaceClients)
                {
                    this.filesToDelete.Add(file);
                }
                else if (data.ModStatus == ModificationStatus.Unmodified || !exists)
                {
                    this.itemsToCreate.Add(data);
                }
                else if (NeedsSave(data))
                {
                    this.itemsToSave.Add(data);
                }
            }
        }

        private IEnumerable<ProjectItemStatusData> GetItemsStatus()
        {
            // ReplaceClients fetches every item, while other modes fetch only items with a
            // non-zero modification status.
            ItemsGetMode getMode = this.saveMode == SaveRequestDataMode.ReplaceClients ? ItemsGetMode.All : ItemsGetMode.ModificationStatusNonZero;
            ClientWorkElement element = new ClientWorkElement(this, this.client, (IWorkRequest) new GetItemsStatusWorkRequest(this.client.Details.TagName, getMode));
            element.Run();
            // OfType drops any output that is not item status data.
            return element.OutputData.OfType<ProjectItemStatusData>();
        }

        private bool NeedsSave(ProjectItemStatusData item)
        {
            // In append mode only Modified items are saved; the other modes save any item not
            // marked Deleted.
            if (this.saveMode == SaveRequestDataMode.AppendClients)
                return item.ModStatus == ModificationStatus.Modified;
            return item.ModStatus != ModificationStatus.Deleted;
        }
    }
}
