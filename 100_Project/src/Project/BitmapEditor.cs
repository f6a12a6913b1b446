/*
 * Implements the save path. BitmapEditor processes a show file and then runs a zip element on it,
 * PackageFactory writes or deletes client data in a folder, and ServerInfo drives one client's
 * save session. ServerInfo asks the client for item statuses and sorts the items into new, changed
 * and untracked groups. It then runs an ordered list of client requests, framed by save-start and
 * save-end steps. Each element does its work in UpdatePath, and ServerInfo runs its children
 * through IncreaseStore and copies their outputs and descriptions into its own data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;

namespace Project
{
    class BitmapEditor : NodeFactory
    {
        private readonly string showFileName;
        /// <summary>
        /// Built once in the constructor from the show file name and the same root value that
        /// ServerInfo stores as rootPath.
        /// </summary>
        private readonly ControlStackAspectToken zipElement;

        public BitmapEditor(int jobId, string description, string showFileName, List<ControlManager> proxies)
            : base(jobId, description, proxies)
        {
            this.showFileName = showFileName;
            zipElement = new ControlStackAspectToken(this, "Zip saved data to archive", this.showFileName, Utils.BitmapEventArgsAspectToken.UncheckEmulator, ConnectionInfo.queryID);
        }

        /// <summary>
        /// Saves data to archive
        /// </summary>
        protected override void UpdatePath()
        {
            this.ProcessAction(showFileName);
            // The state text is filled only when the show file is the one the server state names
            // in SaveStub; for any other file GenerateAssistant gets an empty string.
            string stateText = showFileName == Singleton<TreeNodeManager>.Instance.Server.State.SaveStub ? Singleton<TreeNodeManager>.Instance.Server.State.SortVector : "";
            this.GenerateAssistant(stateText);

            // Set before IncreaseStore runs the zip element, so the comment is in place for that
            // step.
            zipElement.ZipComment = "This showfile is not compatible with V1 and V2 software.";
            base.UpdatePath();
            // Runs last, after base.UpdatePath, so the zip step follows whatever the base work
            // produced.
            zipElement.IncreaseStore();
        }
    }

    class PackageFactory : IconStream
    {
        private readonly string folderPath;

        public PackageFactory(IconStream parent, string folderPath, ThreadPriority? priority = null)
            : base(parent, "Save all client data to FS", priority)
        {
            this.folderPath = folderPath;
        }

        /// <summary>
        /// Save data to the filesystem
        /// </summary>
        protected override void UpdatePath()
        {
            // Creates the folder first so every SaveToFileSystem call below has a directory; an
            // existing folder is left as it is.
            if (!Directory.Exists(folderPath)) { Directory.CreateDirectory(folderPath); }

            // Inputs are handled by type: project files are saved, file-system entries are deleted
            // from the folder, and any other input is skipped. A value of both types is only
            // saved, because the IProjectFile test comes first.
            foreach (var input in InputData)
            {
                if (input is IProjectFile)
                    (input as IProjectFile).SaveToFileSystem(folderPath);
                else if (input is ProjectItemFsData)
                    (input as ProjectItemFsData).DeleteInFileSystem(folderPath);
            }
        }
    }

    class ServerInfo : IconStream
    {
        /// <summary>
        /// SortItems fills these three lists, and AddSaveRequests and AddNewItemRequests turn
        /// itemsToSave and newItems into one client request per item.
        /// </summary>
        private readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemStatusData> newItems = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemStatusData> untrackedItems = new List<ProjectItemStatusData>();

        private readonly ControlManager proxy;
        /// <summary>
        /// Child elements, kept in the order in which UpdatePath runs them.
        /// </summary>
        private readonly List<IconStream> workElements = new List<IconStream>();
        private readonly SaveRequestDataMode saveMode;
        private readonly string rootPath;

        private IEnumerable<ProjectItemStatusData> itemStatuses;

        public ServerInfo(IconStream parent, string description, ControlManager proxy, SaveRequestDataMode saveMode)
            : base(parent, description)
        {
            this.proxy = proxy;
            this.saveMode = saveMode;
            rootPath = Utils.BitmapEventArgsAspectToken.UncheckEmulator;
        }

        protected override void UpdatePath()
        {
            // The order here is the save sequence with the client: save-start callback, switch to
            // Save mode, per-item saves, new items, save-end callback, then back to Idle.
            workElements.Add(new DirectoryTree(this, CallbackOpType.SaveStart, proxy.Details));

            workElements.Add(new PathTree(this, "Save work start for " + proxy.Details.TagName, proxy, new ClientCommandModeWorkRequest(proxy.Details.TagName, CommandMode.Save)));
            
            // SortItems must run before the two Add methods because it fills the lists they read.
            // It also runs the status request right away, ahead of every element in workElements.
            this.SortItems(); this.AddSaveRequests();
            
            this.AddNewItemRequests();

            workElements.Add(new DirectoryTree(this, CallbackOpType.SaveEnd, proxy.Details));
            workElements.Add(new PathTree(this, "Save work finish for " + proxy.Details.TagName, proxy, new ClientCommandModeWorkRequest(proxy.Details.TagName, CommandMode.Idle)));

            ProjectItemData itemData;
            // Each child runs in list order through IncreaseStore. Its outputs are appended after
            // any file-system entries SortItems already added, and its user description goes to
            // FeedbackData.
            foreach (IconStream ws in workElements)
            {
                ws.IncreaseStore();
                foreach (WorkElementData workData in ws.OutputData)
                {
                    itemData = workData as ProjectItemData;
                    this.OutputData.Add(itemData);
                }
                this.FeedbackData.Add(new WorkElementStringData{StringData = ws.ReplaceWindow.UserDescription});
            }
        }

        private void AddSaveRequests()
        {
            PathTree saveRequest;
            foreach (var item in itemsToSave)
            {
                // The description starts with the mode name, for example "Save for item Report",
                // and the request carries the current saveMode.
                saveRequest = new PathTree(this, this.saveMode + " for item " + item.ItemName, this.proxy, new ClientSaveWorkRequest(item.ItemName, this.proxy.Details.TagName, this.saveMode));
                workElements.Add(saveRequest);
            }
        }

        private void AddNewItemRequests()
        {
            PathTree saveRequest;            
            foreach (var item in this.newItems)
            {
                // New items always use SaveRequestDataMode.New, whatever saveMode is.
                saveRequest = new PathTree(this, "Add new item " + item.ItemName, this.proxy, new ClientSaveWorkRequest(item.ItemName, this.proxy.Details.TagName, SaveRequestDataMode.New));
                workElements.Add(saveRequest);
            }
        }

        private void SortItems()
        {
            itemStatuses = GetItemStatuses();            
            
            ProjectItemFsData fsData; bool exists;
            // Each item lands in at most one group, tested in this order: untracked (unless
            // copying), then new or missing on disk, then changed according to NeedsSaving. In
            // Copy mode, an untracked item missing from disk goes to newItems. One already on disk
            // reaches NeedsSaving and is dropped.
            foreach (var item in itemStatuses)
            {
                // The entry names the item under the client's DataName. It is used to test for the
                // file under rootPath and, for untracked items, as output.
                fsData = new ProjectItemFsData { ClientName = proxy.Details.DataName, ItemFileName = item.ItemName };
                exists = fsData.ExistsInFileSystem(this.rootPath);
                if (
                    item.ModStatus == ModificationStatus.Untracked && this.saveMode != SaveRequestDataMode.Copy)
                {
                    untrackedItems.Add(item);
                    OutputData.Add(fsData);
                }
                else if (
                    item.ModStatus == ModificationStatus.New ||
                    !exists)
                {
                    newItems.Add(item);
                }
                else
                {
                    if (NeedsSaving(item))
                    {
                        itemsToSave.Add(item);
                    }
                }
            }
        }

        private IEnumerable<ProjectItemStatusData> GetItemStatuses()
        {
            // Copy reads the client's local items; every other mode reads its remote items.
            var result = this.saveMode == SaveRequestDataMode.Copy ? ItemsGetMode.LocalOnly : ItemsGetMode.RemoteOnly;
            var getItemsWorkRequest = new PathTree(this, "Get items to save/copy", this.proxy, new ClientGetItemsStatusWorkRequest(this.proxy.Details.TagName, result));
            // Runs immediately and outside workElements, so it adds no FeedbackData entry and its
            // outputs are filtered here instead of being copied to OutputData.
            getItemsWorkRequest.IncreaseStore();
            // OfType keeps only status entries and is evaluated lazily, when SortItems enumerates
            // it.
            return getItemsWorkRequest.OutputData.OfType<ProjectItemStatusData>();
        }

        private bool NeedsSaving(ProjectItemStatusData item)
        {
            // In Save mode only Modified items are saved. In any other mode, every item except an
            // Untracked one is saved, including items of any other status.
            if (saveMode == SaveRequestDataMode.Save)
            {                
                return item.ModStatus == ModificationStatus.Modified;
            }
            return item.ModStatus != ModificationStatus.Untracked;
        }
    }    
}
