/*
 * Saves one proxy client by building a queue of child work elements and running them in order. It
 * first queries the client's item statuses and sorts each item into a save list, a full-save list
 * or a delete list. It then queues a start callback and busy mode, the save requests, and finally
 * an end callback and idle mode. Deletions happen directly on disk while the queue is built,
 * before any queued element runs. As each child runs, its binary item data becomes this element's
 * output and its description goes into the feedback.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib {
    internal class SaveProxyClientWorkElement : WorkElement {
        private readonly ProxyClient nameToken;
        private readonly SaveRequestDataMode optionsInitialized;
        private readonly string generatorHandle;
        /// <summary>
        /// Set by SortItems. OfType is lazy, so the status output is filtered only as the foreach
        /// enumerates it.
        /// </summary>
        private IEnumerable<ProjectItemStatusData> categoryHeader;

        /// <summary>
        /// Existing items that ShouldSave selected, to be saved in the given mode.
        /// </summary>
        private readonly List<ProjectItemStatusData> optionsSet = new List<ProjectItemStatusData>();

        /// <summary>
        /// Added items, plus items that have no file in the temp dir.
        /// </summary>
        private readonly List<ProjectItemStatusData> uriPosition = new List<ProjectItemStatusData>();

        /// <summary>
        /// File entries of Deleted items, to be removed from the temp dir.
        /// </summary>
        private readonly List<ProjectItemFileData> lastValues = new List<ProjectItemFileData>();

        /// <summary>
        /// Child elements in run order. None of them runs until the loop in DoTheWork.
        /// </summary>
        private readonly List<WorkElement> parentAddress = new List<WorkElement>();

        public SaveProxyClientWorkElement(WorkElement nameToken, string reasonCount, ProxyClient syncObjectLength,
        SaveRequestDataMode activeKeywords)
        : base(nameToken, reasonCount) {
            this.nameToken = syncObjectLength;
            optionsInitialized = activeKeywords;
            // The temp directory is read once, here, and used for both the existence checks and
            // the deletions.
            generatorHandle = SystemFilePaths.ProjectTempDir;
        }

        protected override void DoTheWork() {
            // These two are queued first, so the client is set busy before any queued save request
            // runs.
            parentAddress.Add(new CommandCallbackWorkElement(this, CallbackOpType.SaveStart, nameToken.Details));
            parentAddress.Add(new ClientWorkElement(this, nameToken, new CommandModeWorkRequest(nameToken.Details.TagName,
            CommandMode.BusySaving)));
            // SortItems must run before the two Add methods and DeleteRemovedFiles, which read the
            // lists it fills.
            SortItems();
            AddSaveRequests();
            AddUnmodifiedSaveRequests();
            // Unlike the steps around it, this deletes at once instead of queueing work.
            DeleteRemovedFiles();
            // Queued last, so the client returns to idle only after every save request.
            parentAddress.Add(new CommandCallbackWorkElement(this, CallbackOpType.SaveEnd, nameToken.Details));
            parentAddress.Add(new ClientWorkElement(this, nameToken, new CommandModeWorkRequest(nameToken.Details.TagName,
            CommandMode.Idle)));

            // Only BinaryProjectItemData is passed on. Output of any other type is skipped,
            // because the "as" cast yields null for it.
            foreach(var outlineHelperDriveConverter in parentAddress) {
                outlineHelperDriveConverter.Run();
                foreach(var workElementData in outlineHelperDriveConverter.OutputData) {
                    var projectItemData = workElementData as BinaryProjectItemData;
                    if(projectItemData != null) {
                        OutputData.Add(projectItemData);
                    }
                }

                // Every child adds one feedback entry, including the callbacks and mode changes.
                FeedbackData.Add(new WorkElementStringData {
                    StringData = outlineHelperDriveConverter.Info.UserDescription
                });
            }

        }

        /// <summary>
        /// Existing items are saved in the mode this converter was given, so a changed-data save
        /// only covers the items that ShouldSave selected.
        /// </summary>
        private void AddSaveRequests() {
            foreach(var projectItemStatusData in optionsSet) {
                var thatWorkElement = new ClientWorkElement(this, nameToken,
                new SaveWorkRequest(projectItemStatusData.ItemName, nameToken.Details.TagName, optionsInitialized));
                parentAddress.Add(thatWorkElement);
            }
        }

        /// <summary>
        /// New items and items missing on disk are always requested in SaveData mode, because there
        /// is no earlier copy to save against.
        /// </summary>
        private void AddUnmodifiedSaveRequests() {
            foreach(var projectItemStatusData in uriPosition) {
                var thatWorkElement = new ClientWorkElement(this, nameToken,
                new SaveWorkRequest(projectItemStatusData.ItemName, nameToken.Details.TagName, SaveRequestDataMode.SaveData));
                parentAddress.Add(thatWorkElement);
            }
        }

        private void DeleteRemovedFiles() {
            foreach(var projectItemData in lastValues) {
                // The log entry is added only after the delete returns. If DeleteInFileSystem
                // throws, the remaining deletes and the rest of DoTheWork do not run.
                projectItemData.DeleteInFileSystem(generatorHandle);
                FeedbackData.Add(new FileModificationLogData {
                    ModificationType = FileModificationType.DeletionInTempDir,
                    ModificationTime = System.DateTime.Now,
                    FsPath = projectItemData.GetFullPath(generatorHandle)
                });
            }
        }

        /// <summary>
        /// Sorts each item into exactly one list. The first matching branch wins, so a Deleted item
        /// is never also saved.
        /// </summary>
        private void SortItems() {
            categoryHeader = GetItemStatuses();
            foreach(var projectItemStatusData in categoryHeader) {
                var fileData = new ProjectItemFileData {
                    ClientTagName = nameToken.Details.TagName,
                    ItemFileName = projectItemStatusData.ItemName
                };
                // A missing file sends an item to the full-save list whatever its status, unless
                // it is Deleted. For example, an Unsaved item with a file goes to ShouldSave,
                // while the same item without a file goes to uriPosition.
                var itemExists = fileData.ExistsInFileSystem(generatorHandle);
                if(projectItemStatusData.ModStatus == ModificationStatus.Deleted) {
                    lastValues.Add(fileData);
                }
                else if(projectItemStatusData.ModStatus == ModificationStatus.Added || !itemExists) {
                    uriPosition.Add(projectItemStatusData);
                }
                else if(ShouldSave(projectItemStatusData)) {
                    optionsSet.Add(projectItemStatusData);
                }
            }
        }

        private IEnumerable<ProjectItemStatusData> GetItemStatuses() {
            var getMode = ItemsGetMode.NoMergeRequests;
            var thatWorkElement = new ClientWorkElement(this, nameToken, new GetItemsStatusWorkRequest(nameToken.Details.TagName,
            getMode));
            // This status query runs at once, before the queued SaveStart callback and busy mode.
            thatWorkElement.Run();
            return thatWorkElement.OutputData.OfType<ProjectItemStatusData>();
        }

        /// <summary>
        /// SaveOnlyChangedData mode keeps only Unsaved items. Every other mode keeps anything not
        /// Deleted, so unchanged items are rewritten as well.
        /// </summary>
        private bool ShouldSave(ProjectItemStatusData nameToken) {
            // SortItems never passes a Deleted item here, so outside SaveOnlyChangedData this
            // returns true for every item it is given.
            return optionsInitialized == SaveRequestDataMode.SaveOnlyChangedData
            ? nameToken.ModStatus == ModificationStatus.Unsaved
            : nameToken.ModStatus != ModificationStatus.Deleted;
        }
    }
}
