/*
 * Restores the latest saved data into one client. DoTheWork passes a new
 * BitmapConverterBuilderType to CheckAction on the shared restore info. If that succeeds, it calls
 * ReduceBuilder and then RestoreData, which chooses the load directory from the source kind and
 * runs the inherited ReplaceGroup and CloseStream. Otherwise the project data and the client are
 * cleared as a fail-safe. ViewConnection follows either branch unless an exception was thrown.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Project
{
    internal class AssistantScopeBuilderType : AddinTableBuilderType
    {
        private readonly ProxyClientDetails clientDetails;
        private readonly NetworkSerializerBuilderType restoreInfo;

        public AssistantScopeBuilderType(int workId, string name, ProxyClient client) : base(workId, name, new List<ProxyClient> { client })
        {
            this.clientDetails = client.Details;
            // The restore info is read once, at construction, from the project server singleton.
            this.restoreInfo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo;
        }

        protected override void DoTheWork()
        {
            try
            {
                BitmapConverterBuilderType restoreSource = new BitmapConverterBuilderType(AddinTableBuilderType.parentName);
                if (this.restoreInfo.CheckAction(this.clientDetails, restoreSource))
                {
                    this.restoreInfo.ReduceBuilder(this.clientDetails);
                    this.RestoreData(restoreSource);
                }
                else
                {
                    this.ClearClientsFailSafe();
                }
                this.restoreInfo.ViewConnection(this.clientDetails);
            }
            catch (Exception exception)
            {
                AddinTableBuilderType.parentName.TraceEvent(TraceEventType.Error, 0, "LoadClientFromLatestWorkElement.DoTheWork: encountered exception: {0}", new object[] { exception });
                throw;
            }
        }

        private void ClearClientsFailSafe()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ClearProjectData();
            // This clear waits for async tasks and removes both client data and file-system data,
            // unlike the pre-clear used during a normal load.
            ClearClientsWorkElement element = new ClearClientsWorkElement(this, "Fail-safe client clear during restore", base.ProxyClientsForLoad, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
            element.Run();
        }

        private void RestoreData(BitmapConverterBuilderType restoreSource)
        {
            this.TraceRestore(restoreSource);
            if (restoreSource.Source == BitmapConverterBuilderType.ContextOptionsBuilderType.nextWrapper)
            {
                // Archive data is extracted into the project temp directory, which then becomes
                // the load directory. DataDirectoryPath must be set before UnzipArchive reads it
                // as the destination.
                base.DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                this.UnzipArchive(restoreSource.CurZipDataPath);
            }
            else
            {
                base.DataDirectoryPath = restoreSource.CurBgndPath;
            }
            this.ReplaceGroup();
            base.CloseStream();
        }

        private void TraceRestore(BitmapConverterBuilderType restoreSource)
        {
            // The lastSyncObject source is reported as background, and for that source the message
            // shows both the background path and the archive path.
            bool flag = restoreSource.Source == BitmapConverterBuilderType.ContextOptionsBuilderType.lastSyncObject;
            string prefix = flag ? "background" : "user";
            string destDir = flag ? string.Format("{0} \"{1}\"", restoreSource.CurBgndPath, restoreSource.CurZipDataPath) : restoreSource.CurZipDataPath;
            string str3 = string.Format("Restoring last {0} data to {1} from {2} ({4})", new object[] { prefix, this.clientDetails.TagName, destDir, restoreSource.CurZipDataPath, this.restoreInfo.ListBookmark(this.clientDetails) });
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, str3);
        }

        private void UnzipArchive(string archivePath)
        {
            ZipWorkElement element = new ZipWorkElement(this, "UnZip data archive", archivePath, base.DataDirectoryPath, ZipMode.Uncompress);
            element.Run();
        }
    }
}
