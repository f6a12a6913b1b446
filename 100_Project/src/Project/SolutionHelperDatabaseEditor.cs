/*
 * Restores one client from the latest saved data held by the server's restore info. DoTheWork asks
 * the restore info to fill a helper for the client. If that fails, it clears the project data and
 * the client. Otherwise it disconnects the client's entry, picks the data directory from the
 * helper's source and unzips if needed. It then hands over to the inherited CleanDirectory, which
 * reads the metadata and picks a loader by major version. ExtractBuilder is called on the restore
 * info after either path.
 */
using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class SolutionHelperDatabaseEditor : ActionScopeDatabaseEditor
    {
        #region PALogData

        static readonly SeverityTraceSource log = new SeverityTraceSource("LoadClientFromLatestWorkElement", SourceLevels.Information);

        #endregion

        #region PAPrivateInterfaces

        private readonly ProxyClientDetails clientDetails;
        private readonly FileProviderDatabaseEditor restoreInfo;

        #endregion PAPrivateInterfaces

        #region PAPublicInterfaces

        public SolutionHelperDatabaseEditor(int position, string description, ProxyClient client)
            : base(position, description, new System.Collections.Generic.List<ProxyClient> { client })
        {
            clientDetails = client.Details;
            restoreInfo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo;
        }
        #endregion PAPublicInterfaces

        #region PAProtectedInterfaces

        protected override void DoTheWork()
        {
            try
            {
                ActionInvokerDatabaseEditor helper = new ActionInvokerDatabaseEditor(log);

                /* Try and get a file in restore info. */
                if (!restoreInfo.BatchBuildMemory(clientDetails, helper))
                {
                    // When BatchBuildMemory returns false, all data is cleared instead of loading.
                    ClearClients();
                }
                else
                {
                    restoreInfo.DisconnectStub(clientDetails);
                    RestoreFromLatest(helper);
                }

                // Reached after both branches, but skipped if either one throws.
                restoreInfo.ExtractBuilder(clientDetails);
            }
            catch (Exception exception)
            {
                log.TraceEvent(TraceEventType.Error, 0, "DoTheWork: encountered exception: {0}", exception);
                // throw; rethrows the same exception with its stack trace, so callers still see
                // the failure after it is logged.
                throw;
            }
        }


        private void ClearClients()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ClearProjectData();

            // Fail safe - in case we get here the client should already be nulled, but if not
            // reconstructor will make another pass at it....
            ClearClientsWorkElement clearClients = new ClearClientsWorkElement(this,
                "Fail-safe client clear during restore", ProxyClientsForLoad, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
            // Waits for pending async tasks and clears both client data and file-system data.
            clearClients.Run();
        }

        private void RestoreFromLatest(ActionInvokerDatabaseEditor helper)
        {
            LogRestoreSource(helper);

            /* Some files are background information, so if appropriate we directly copy them to the background
             * directory, since they may be needed by the DSP.
             */
            if (helper.Source == ActionInvokerDatabaseEditor.DockingPaneTableDatabaseEditor.timerHandle)
            {
                // For this source the data arrives as a zip, so it is extracted into the project
                // temp directory first. Other sources already have their files in the helper's
                // background path and are read in place.
                DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                UnzipArchive(helper.CurZipDataPath);
            }
            else
            {
                DataDirectoryPath = helper.CurBgndPath;
            }

            // DataDirectoryPath must be set before this call, because reading the metadata and
            // every loader use it.
            CleanDirectory();
            UnregisterDrive();
        }

        private void LogRestoreSource(ActionInvokerDatabaseEditor helper)
        {
            /* Check where we are reading from (for messaging purposes.) */
            string messageComponent;
            string completePath;
            // This only selects wording for the log; the restore itself compares against
            // timerHandle instead.
            if (helper.Source == ActionInvokerDatabaseEditor.DockingPaneTableDatabaseEditor.firstLog)
            {
                messageComponent = "background";
                completePath = string.Format("{0} \"{1}\"", helper.CurBgndPath, helper.CurZipDataPath);
            }
            else
            {
                messageComponent = "user";
                completePath = helper.CurZipDataPath;
            }

            string message = string.Format("Restoring last {0} data to {1} from {2} ({3}) {4}", messageComponent,
                clientDetails.TagName, completePath, helper.CurZipDataPath, restoreInfo.TestEmulator(clientDetails));

            log.TraceEvent(TraceEventType.Information, 0, message);


        }

        private void UnzipArchive(string zipPath)
        {
            /* Unzip folder */
            ZipWorkElement unzipWork = new ZipWorkElement(this, "UnZip data archive", zipPath, DataDirectoryPath, ZipMode.Uncompress);
            unzipWork.Run();
        }
        #endregion PAProtectedInterfaces
    }
}
