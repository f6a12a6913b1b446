/*
 * Saves one proxy client's items. DoTheWork first asks the client for item statuses, sorts them
 * into full saves, plain saves and deletions, and deletes removed files from the temp directory
 * straight away. It then runs a fixed sequence: a save-start callback, read-only command mode, one
 * save request per item, a save-end callback and finally enabled command mode. Only binary item
 * data from those elements becomes this element's output, while each element's user description
 * goes to feedback.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;

namespace Project
{
    internal class GroupCollectionOutlineAttribute : WorkElement
    {
        private readonly ProxyClient proxyClient;
        private readonly SaveRequestDataMode saveMode;
        private readonly string tempDir;
        private IEnumerable<ProjectItemStatusData> itemStatuses;
        private readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemStatusData> itemsToSaveFully = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemFileData> filesToDelete = new List<ProjectItemFileData>();
        private readonly List<WorkElement> workElements = new List<WorkElement>();

        public GroupCollectionOutlineAttribute(WorkElement parent, string description, ProxyClient client, SaveRequestDataMode mode) : base(parent,
            description)
        {
            proxyClient = client;
            saveMode = mode;
            tempDir = SystemFilePaths.ProjectTempDir;
        }

        /// <summary>
        /// Deletions in DeleteRemovedFiles happen while the list is being built, so they take place
        /// before the save-start callback and read-only mode.
        /// </summary>
        protected override void DoTheWork()
        {
            workElements.Add(new PathListOutlineAttribute(this, CallbackOpType.SaveStart, proxyClient.Details));
            workElements.Add(new ClientWorkElement(this, proxyClient,
                new CommandModeWorkRequest(proxyClient.Details.TagName, CommandMode.ReadOnly)));

            SortItems();
            AddSaveElements();
            AddFullSaveElements();
            DeleteRemovedFiles();
            workElements.Add(new PathListOutlineAttribute(this, CallbackOpType.SaveEnd, proxyClient.Details));
            workElements.Add(new ClientWorkElement(this, proxyClient,
                new CommandModeWorkRequest(proxyClient.Details.TagName, CommandMode.Enable)));

            foreach (WorkElement element in workElements)
            {
                element.Run();
                foreach (WorkElementData data in element.OutputData)
                {
                    // Output that is not BinaryProjectItemData is not passed on to OutputData.
                    BinaryProjectItemData itemData = data as BinaryProjectItemData;
                    if (itemData != null)
                    {
                        OutputData.Add(itemData);
                    }
                }

                // Feedback gets one line per element in run order, including the start and end
                // steps.
                FeedbackData.Add(new WorkElementStringData {StringData = element.Info.UserDescription});
            }
        }
        private void AddSaveElements()
        {
            foreach (ProjectItemStatusData item in itemsToSave)
            {
                ClientWorkElement element =
                    new ClientWorkElement(this, proxyClient, new SaveWorkRequest(item.ItemName, proxyClient.Details.TagName, saveMode));
                workElements.Add(element);
            }
        }
        private void AddFullSaveElements()
        {
            foreach (ProjectItemStatusData item in itemsToSaveFully)
            {
                ClientWorkElement element = new ClientWorkElement(this, proxyClient,
                    new SaveWorkRequest(item.ItemName, proxyClient.Details.TagName, SaveRequestDataMode.Start));
                workElements.Add(element);
            }
        }
        private void DeleteRemovedFiles()
        {
            foreach (ProjectItemFileData fileData in filesToDelete)
            {
                fileData.DeleteInFileSystem(tempDir);
                // Each deletion is logged with the full path the file had under the temp dir.
                FeedbackData.Add(new FileModificationLogData
                    {ModificationType = FileModificationType.DeletionInTempDir, ModificationTime = System.DateTime.Now, FsPath = fileData.GetFullPath(tempDir) });
            }
        }
        private void SortItems()
        {
            itemStatuses = GetItemStatuses();

            foreach (ProjectItemStatusData item in itemStatuses)
            {
                ProjectItemFileData fileData = new ProjectItemFileData
                {
                    ClientTagName = proxyClient.Details.TagName,
                    ItemFileName = item.ItemName
                };

                bool exists = fileData.ExistsInFileSystem(tempDir);
                // Cases are checked in order: with item A Removed and mode Continue, A's file is
                // deleted; with B Added, or with B's file missing, B is saved fully with Start;
                // otherwise NeedsSave decides. Under StopPartial removed items skip deletion and
                // fall through, and NeedsSave then rejects them.
                if (item.ModStatus == ModificationStatus.Removed && saveMode != SaveRequestDataMode.StopPartial)
                {
                    filesToDelete.Add(fileData);
                }
                else if (item.ModStatus == ModificationStatus.Added || !exists)
                {
                    itemsToSaveFully.Add(item);
                }
                else if (NeedsSave(item))
                {
                    itemsToSave.Add(item);
                }
            }
        }
        private IEnumerable<ProjectItemStatusData> GetItemStatuses()
        {
            // StopPartial asks for every item; any other mode asks with the Added mode.
            ItemsGetMode getMode = saveMode == SaveRequestDataMode.StopPartial ? ItemsGetMode.All : ItemsGetMode.Added;
            ClientWorkElement statusElement = new ClientWorkElement(this, proxyClient,
                new GetItemsStatusWorkRequest(proxyClient.Details.TagName, getMode));
            statusElement.Run();
            // OfType is lazy, so the statuses are filtered only when SortItems iterates them.
            return statusElement.OutputData.OfType<ProjectItemStatusData>();
        }

        private bool NeedsSave(ProjectItemStatusData item)
        {
            // In Continue mode an unchanged item whose file exists is skipped and only Modified
            // ones are saved; in other modes every item that isn't Removed is saved.
            if (saveMode == SaveRequestDataMode.Continue)
            {
                return item.ModStatus == ModificationStatus.Modified;
            }
            return item.ModStatus != ModificationStatus.Removed;
        }
    }
}
