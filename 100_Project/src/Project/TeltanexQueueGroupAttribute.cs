/*
 * Restores a single client from the restore info held by the project server. If AddSelection
 * yields a source, the data comes either from a zip archive unpacked into the project temp dir or
 * straight from a background path. That data is then opened through OpenContext. Without a source,
 * project data and the client are cleared instead. Any exception is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class TeltanexQueueGroupAttribute : ContextEditorGroupAttribute
    {
        private readonly ProxyClientDetails clientDetails;

        private readonly TemplateServiceGroupAttribute restoreInfo;

        /// <summary>
        /// The base constructor gets a one-element list, so its non-empty check passes.
        /// </summary>
        public TeltanexQueueGroupAttribute(int id, string description, ProxyClient proxy) : base(id, description, new List<ProxyClient>
        {
            proxy
        })
        {
            clientDetails = proxy.Details;
            restoreInfo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo;
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LoadClientFromLatestWorkElement", SourceLevels.Information);

        protected override void DoTheWork()
        {
            try
            {
                DialogLayoutGroupAttribute restoreSource = new DialogLayoutGroupAttribute(Log);
                // AddSelection fills restoreSource, and its result chooses between restoring and
                // the fail-safe clear.
                if (restoreInfo.AddSelection(clientDetails, restoreSource))
                {
                    restoreInfo.AllocateXmlFile(clientDetails);
                    RestoreFrom(restoreSource);
                }
                else
                {
                    ClearClients();
                }
                // ResolvePartition is reached after either branch, but not if that branch throws.
                restoreInfo.ResolvePartition(clientDetails);
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "DoTheWork: encountered exception: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Server project state is cleared first. Then a clear work element runs for the load
        /// clients; it waits for asynchronous tasks and clears client and file system data.
        /// </summary>
        private void ClearClients()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ClearProjectData();
            ClearClientsWorkElement clearWork = new ClearClientsWorkElement(this, "Fail-safe client clear during restore", ProxyClientsForLoad, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
            clearWork.Run();
        }

        private void RestoreFrom(DialogLayoutGroupAttribute restoreSource)
        {
            LogRestore(restoreSource);
            // For this source kind the zip at CurZipDataPath is unpacked into the temp dir, which
            // becomes DataDirectoryPath. Any other kind reads from CurBgndPath directly.
            // DataDirectoryPath must be set here because OpenContext reads the metadata from it.
            if (restoreSource.Source == DialogLayoutGroupAttribute.TemplateEventArgsGroupAttribute.propStoreLength)
            {
                DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                UnzipArchive(restoreSource.CurZipDataPath);
            }
            else
            {
                DataDirectoryPath = restoreSource.CurBgndPath;
            }
            OpenContext();
            ToggleDevice();
        }

        /// <summary>
        /// Background sources log both the background path and the zip path. Every other source is
        /// labelled user and logs only the zip path.
        /// </summary>
        private void LogRestore(DialogLayoutGroupAttribute restoreSource)
        {
            string kind, location;
            if (restoreSource.Source == DialogLayoutGroupAttribute.TemplateEventArgsGroupAttribute.generatorList)
            {
                kind = "background";
                location = string.Format("{0} \"{1}\"", restoreSource.CurBgndPath, restoreSource.CurZipDataPath);
            }
            else
            {
                kind = "user";
                location = restoreSource.CurZipDataPath;
            }
            string message = string.Format("Restoring last {0} data to {1} from {2} ({4})", kind, clientDetails.TagName, location, restoreSource.CurZipDataPath, restoreInfo.ShowActivator(clientDetails));
            Log.TraceEvent(TraceEventType.Information, 0, message);
        }

        private void UnzipArchive(string zipPath)
        {
            ZipWorkElement zipWork = new ZipWorkElement(this, "UnZip data archive", zipPath, DataDirectoryPath, ZipMode.Uncompress);
            zipWork.Run();
        }
    }
}
