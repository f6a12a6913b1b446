/*
 * Restores a single proxy client after a restore. The restore info is asked whether saved data
 * exists for the client. If it does, the client is detached and loaded, either from a zip archive
 * unpacked into the project temp directory or from a background directory used in place. If it
 * does not, all project data and clients are cleared as a fail-safe. DeployMenu runs for the
 * client after either branch, and any exception is traced and rethrown. Loading goes through
 * ClearToolbar, which reads the metadata and runs the loader for its version, and then through
 * GenerateForm.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UtilsLib;
using PRIRORA.TempestUtils;
using PRIRORA.Severity;

namespace ProjectLib.FileCloner
{
    /// <summary>
    /// This starting point determines which load method to follow
    /// It also prepares source files for unzip if required
    /// </summary>
    class DeviceDesignerDirectoryManager : GroupListDirectoryManager
    {
        private readonly ProxyClientDetails clientDetails;
        private readonly ActivityContextDirectoryManager restoreInfo;
        
        public DeviceDesignerDirectoryManager(int id, string description, ProxyClient proxy)
            : base(id, description, new List<ProxyClient> { proxy })
        {
            clientDetails = proxy.Details;
            // Taken once at construction from the project singleton and used by every later step.
            restoreInfo = Singleton<Project>.Instance.Server.Clients.RestoreInfo;
        }

        static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("LoadClientFromLatestWorkElement", SourceLevels.Information);

        protected override void DoTheWork()
        {
            try
            {
                // after a restore the project data should be here in the temp dir
                var ti = new AddinEventArgsDirectoryManager(TraceSource);

                // Restore data is loaded only when this returns true; that branch then reads the
                // source and paths held by ti.
                if (restoreInfo.DisconnectEditor(clientDetails, ti))
                {
                    restoreInfo.DetachPackage(clientDetails);
                    LoadFromRestore(ti);
                }
                else
                {
                    ClearAllClients();
                }
                // Runs after both branches, but not when an exception is thrown before it.
                restoreInfo.DeployMenu(clientDetails);
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "DoTheWork: encountered exception: {0}", e);
                throw;
            }
        }

        private void ClearAllClients()
        {
            // unexpected condition, purge everything
            Singleton<Project>.Instance.Server.State.ClearProjectData();
            // Waits for asynchronous tasks, then clears both the client data and the file-system
            // data for every client given to this load.
            var clearWorker = new ClearClientsWorkElement(this, "Fail-safe client clear during restore", ProxyClientsForLoad, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
            clearWorker.Run();
        }

        private void LoadFromRestore(AddinEventArgsDirectoryManager ti)
        {
            TraceRestoreSource(ti);
            // DataDirectoryPath has to be set before ClearToolbar runs, because both the metadata
            // reader and the chosen loader read from it.
            if (ti.Source == AddinEventArgsDirectoryManager.ToolbarResolverDirectoryManager.rootLog)
            {
                DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                UnzipArchive(ti.CurZipDataPath);
            }
            else
            {
                DataDirectoryPath = ti.CurBgndPath;
            }
            ClearToolbar();

            GenerateForm();
        }

        private void TraceRestoreSource(AddinEventArgsDirectoryManager ti)
        {
            string type, source;
            // Only selects the wording of the trace line. A source equal to firstAddress is
            // labelled "background"; any other source is labelled "user".
            if (ti.Source == AddinEventArgsDirectoryManager.ToolbarResolverDirectoryManager.firstAddress)
            {
                type = "background";
                source = string.Format("{0} \"{1}\"", ti.CurBgndPath, ti.CurZipDataPath);
            }
            else
            {
                type = "user";
                source = ti.CurZipDataPath;
            }
            string state = string.Format("Restoring last {0} data to {1} from {2} ({3}) {4}", type, clientDetails.TagName, source, ti.CurZipDataPath, restoreInfo.ShowSymbol(clientDetails));
            TraceSource.TraceEvent(TraceEventType.Information, 0, state);
        }

        private void UnzipArchive(string zipPath)
        {
            // Unpacks into DataDirectoryPath, which LoadFromRestore has just set to the project
            // temp directory.
            var vec = new ZipWorkElement(this, "UnZip data archive", zipPath, DataDirectoryPath, ZipMode.Uncompress);
            vec.Run();
        }
    }
}
