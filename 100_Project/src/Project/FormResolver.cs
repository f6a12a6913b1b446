/*
 * Saves one client's project items through an ordered set of work requests. It first asks the
 * client for item statuses and sorts each item into a locked list, a new list or a resave list. It
 * then builds a work set framed by start and end callbacks and commands, runs the requests in
 * order, and passes on only their ProjectItemData outputs. Items locked in the designer are not
 * saved; they are reported as ProjectItemFsData outputs, the type StreamConverter deletes.
 */
namespace Project
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes.DirectData;
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;
    using Utils;

    internal class FormResolver : FileSerializer
    {
        private readonly ImageQueue _client;

        private readonly string _uploadPresetsDataPath;

        private readonly List<ProjectItemStatusData> _itemsForFs = new List<ProjectItemStatusData>();

        private readonly List<ProjectItemStatusData> _itemsForTs = new List<ProjectItemStatusData>();

        private readonly List<ProjectItemStatusData> _itemsForNs = new List<ProjectItemStatusData>();

        private readonly List<FileSerializer> _workSet = new List<FileSerializer>();

        private readonly SaveRequestDataMode _mode;

        private IEnumerable<ProjectItemStatusData> _itemStatusData;

        public FormResolver(FileSerializer feedback, string purpose, ImageQueue client, SaveRequestDataMode mode)
            : base(feedback, purpose)
        {
            this._client = client;
            this._mode = mode;
            this._uploadPresetsDataPath = BookmarkTreePaneSite.ResolveConfig;
        }

        protected override void ToggleAssistant()
        {
            // The requests run in this order: start callback, SaveWorkStart, resaves, new-item
            // saves, SaveWorkEnd, end callback.
            this._workSet.Add(new ToolbarTree(this, CallbackOpType.SaveStart, this._client.Details));
            this._workSet.Add(new LineSite(this, "Save work start for " + this._client.Details.TagName, this._client, new ClientCommandModeWorkRequest(this._client.Details.TagName, CommandMode.SaveWorkStart)));

            // ToggleIcon must run first because it fills the lists that ProcessPane and AttachIcon
            // read.
            this.ToggleIcon();
            this.ProcessPane();
            this.AttachIcon();

            this._workSet.Add(new ToolbarTree(this, CallbackOpType.SaveEnd, this._client.Details));
            this._workSet.Add(
                    new LineSite(
                        this,
                        "Save work finish for " + this._client.Details.TagName,
                        this._client,
                        new ClientCommandModeWorkRequest(this._client.Details.TagName, CommandMode.SaveWorkEnd)));

            foreach (var wr in this._workSet)
            {
                // Each request runs and its outputs are collected before the next one starts, so
                // the client receives commands in list order.
                wr.UpdateMethod();

                foreach (var item in wr.OutputData)
                {
                    var pivd = item as ProjectItemData;

                    // Outputs that are not ProjectItemData are skipped.
                    if (pivd != null)
                    {
                        this.OutputData.Add(pivd);
                    }
                }

                // Every request adds its UserDescription to FeedbackData, whether or not it
                // produced item data.
                this.FeedbackData.Add(new WorkElementStringData { StringData = wr.DisableStub.UserDescription });
            }
        }

        private void ProcessPane()
        {
            foreach (var item in this._itemsForFs)
            {
                // The request's own mode is used, so these items are saved with SaveDisk, SaveNew
                // or CopyToArchive as the proxy was configured.
                var sr = new LineSite(this, this._mode + " for item " + item.ItemName, this._client, new ClientSaveWorkRequest(item.ItemName, this._client.Details.TagName, this._mode));
                this._workSet.Add(sr);
            }
        }

        private void AttachIcon()
        {
            foreach (var item in this._itemsForNs)
            {
                // New items are always saved with SaveNew, whatever this proxy's mode is.
                var ws = new LineSite(this, "Add new item " + item.ItemName, this._client, new ClientSaveWorkRequest(item.ItemName, this._client.Details.TagName, SaveRequestDataMode.SaveNew));
                this._workSet.Add(ws);
            }
        }

        private void ToggleIcon()
        {
            this._itemStatusData = this.UncheckProcess();

            foreach (var item in this._itemStatusData)
            {
                var pifData = new ProjectItemFsData { ClientName = this._client.Details.DataName, ItemFileName = item.ItemName };

                var exists = pifData.ExistsInFileSystem(this._uploadPresetsDataPath);

                // In CopyToArchive mode locked items are not diverted here. They fall through to
                // the checks below.
                if (item.ModStatus == ModificationStatus.LockedInDesigner && this._mode != SaveRequestDataMode.CopyToArchive)
                {
                    this._itemsForTs.Add(item);
                    this.OutputData.Add(pifData);
                }
                else if (item.ModStatus == ModificationStatus.NotSavedInFs || !exists)
                {
                    // Items never saved, or whose file is missing from the save directory, are
                    // saved as new.
                    this._itemsForNs.Add(item);
                }
                else if (this.ClearOptions(item))
                {
                    // Any remaining item is resaved only if ClearOptions allows it; otherwise it
                    // is skipped.
                    this._itemsForFs.Add(item);
                }
            }
        }

        private IEnumerable<ProjectItemStatusData> UncheckProcess()
        {
            // CopyToArchive asks only for modified items, and every other mode asks for all items.
            var emptyCache = this._mode == SaveRequestDataMode.CopyToArchive ? ItemsGetMode.ModifiedItems : ItemsGetMode.AllItems;
            var statusWorkRequest = new LineSite(this, "Get items to save/copy", this._client, new ClientGetItemsStatusWorkRequest(this._client.Details.TagName, emptyCache));
            // This status request runs at once, outside _workSet, so it reaches the client before
            // the start command does.
            statusWorkRequest.UpdateMethod();

            return statusWorkRequest.OutputData.OfType<ProjectItemStatusData>();
        }

        private bool ClearOptions(ProjectItemStatusData item)
        {
            // For example, in SaveDisk mode an item with any status other than Modified is
            // skipped. In other modes any unlocked item is resaved.
            if (this._mode == SaveRequestDataMode.SaveDisk)
            {
                return item.ModStatus == ModificationStatus.Modified;
            }

            return item.ModStatus != ModificationStatus.LockedInDesigner;
        }
    }
}
