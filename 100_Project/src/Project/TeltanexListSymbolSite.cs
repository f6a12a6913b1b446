namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.NetworkTypes;

    using PRIRORA.ProjectLib;

    using PRIRORA.Severity;

    using PRIRORA.TempestUtils;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Restores one client from its latest saved data, either an archive or a background save, or
    /// clears it when there is no save.
    /// </summary>
    internal class TeltanexListSymbolSite : FileClientsLoader
    {

        private readonly ProxyClientDetails clientDetails;

        private readonly ConditionHelperSymbolSite restoreInfo;

        // ReSharper disable once InconsistentNaming
        public TeltanexListSymbolSite(int workId, string description, ProxyClient proxy)
            : base(
                workId, 
                description,
                new List<ProxyClient> { proxy })
        {
            this.clientDetails = proxy.Details;
            this.restoreInfo = Singleton<Project>.Instance.Server.Clients.RestoreInfo;
        }

        private static readonly SeverityTraceSource LoadClientFromLatestWorkElement = new SeverityTraceSource("LoadClientFromLatestWorkElement", SourceLevels.Information);

        protected override void DoTheWork()
        {
            try
            {
                var storeInfo = new StoreInfoSymbolSite(LoadClientFromLatestWorkElement);

                // changes storeInfo if there is save data
                if (this.restoreInfo.ChangeCommand(this.clientDetails, storeInfo))
                {
                    this.restoreInfo.ConnectPane(this.clientDetails);
                    this.RestoreSavedData(storeInfo);
                }
                else
                {
                    // no save data, we need to clear up the memory
                    this.ClearClients();
                }
                // Runs after both the restore and the clear paths, but is skipped when either
                // throws.
                this.restoreInfo.ReduceAction(this.clientDetails);
            }
            catch (Exception e)
            {
                TeltanexListSymbolSite.LoadClientFromLatestWorkElement.TraceEvent(TraceEventType.Error, 0,
                    "DoTheWork: encountered exception: {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Clears the server state first, then the clients and their file data, waiting for their
        /// async tasks to finish.
        /// </summary>
        private void ClearClients()
        {
            // reset the state of the proxy
            Singleton<Project>.Instance.Server.State.ClearProjectData();

            // and reset the clients
            ClearClientsWorkElement clearwe = new ClearClientsWorkElement(
                this,
                "Fail-safe client clear during restore",
                ProxyClientsForLoad,
                ClearWaitBehaviour.WaitForAsyncTasks,
                ClearDataBehaviour.ClearClientAndFsData);
            clearwe.Run();
        }

        private void RestoreSavedData(StoreInfoSymbolSite storeInfo)
        {
            this.TraceRestore(storeInfo);

            // get saved data from FS
            if (storeInfo.Source == StoreInfoSymbolSite.TreeNodeInvokerSymbolSite.optionsCache)
            {
                this.DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                // DataDirectoryPath must be set before unpacking, since the archive is extracted
                // into that path.
                this.UnzipArchive(storeInfo.CurZipDataPath);
            }
            else
            {
                // get save from the background directory
                this.DataDirectoryPath = storeInfo.CurBgndPath;
            }

            // load data into the clients
            // processes XML files using the methods from the base, 
            // clears up FS
            this.LoadClients();

            // async work on clients
            this.CheckNetwork();
        }

        private void TraceRestore(StoreInfoSymbolSite storeInfo)
        {
            string fromLocation;
            string bkupPath;
            // Only the parentLock source is traced as a background restore; every other source is
            // traced as a user restore.
            if (storeInfo.Source == StoreInfoSymbolSite.TreeNodeInvokerSymbolSite.parentLock)
            {
                fromLocation = "background";
                bkupPath = storeInfo.CurBgndPath + " \"" + storeInfo.CurZipDataPath + "\"";
            }
            else
            {
                fromLocation = "user";
                bkupPath = storeInfo.CurZipDataPath;
            }
            // ReSharper disable once StringLiteralTypo
            string descr = "Restoring last " + fromLocation + " data to " +
                           this.clientDetails.TagName + " from " + bkupPath + " (" +
                           storeInfo.CurZipDataPath + ") " + this.restoreInfo.ProcessDrive(this.clientDetails);
            TeltanexListSymbolSite.LoadClientFromLatestWorkElement.TraceEvent(TraceEventType.Information, 0, descr);
        }

        private void UnzipArchive(string zipPath)
        {
            // read from background directory
            var zipwe = new ZipWorkElement(
                this,
                "UnZip data archive",
                zipPath,
                this.DataDirectoryPath,
                ZipMode.Uncompress);

            zipwe.Run();
        }
    }
}
