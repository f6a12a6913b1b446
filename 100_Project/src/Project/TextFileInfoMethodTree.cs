/*
 * Restores the most recent data for a single client. The shared restore info decides whether there
 * is data to restore. If there is, the data directory is chosen, the zip is unpacked into it when
 * needed, and the version-specific loader runs through RebuildPath. If there is not, project state
 * and the client's data are cleared. In both cases JoinView runs for the client, unless an
 * exception is thrown, which is logged and rethrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace Project
{
    class TextFileInfoMethodTree : PackageContextMethodTree
    {
        static readonly SeverityTraceSource logSource = new SeverityTraceSource("LoadClientFromLatestWorkElement", SourceLevels.Information);
        private readonly ProxyClientDetails clientDetails;
        private readonly PaneOptionsMethodTree restoreInfo;

        public TextFileInfoMethodTree
            (int key, string dataString, ProxyClient client)
            : base(key, dataString, new List<ProxyClient> { client })
        {
            clientDetails = client.Details;
            // The restore info is taken from the project server when the object is built, and that
            // same instance is used for every call in Run.
            restoreInfo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo;
        }

        protected override void DoTheWork()
        {
            try
            {
                var filterOptions = new ViewInvokerMethodTree(logSource);
                // SelectDockingPane fills filterOptions, and SelectOutline then uses its Source
                // and paths. A false result means nothing is restored.
                if (restoreInfo.SelectDockingPane(clientDetails, filterOptions))
                {
                    restoreInfo.OrderToolbar(clientDetails);
                    SelectOutline(filterOptions);
                }
                else
                {
                    AttachXmlFile();
                }
                // JoinView runs after both branches but is skipped when either branch throws,
                // because the catch only logs and rethrows.
                restoreInfo.JoinView(clientDetails);
            }
            catch (System.Exception exception)
            {
                logSource.TraceEvent(TraceEventType.Error, 0,
                                     "DoTheWork: encountered exception: {0}", exception);
                throw;
            }
        }

        private void AttachXmlFile()
        {
            // Project state is cleared before the client clear. The clear then waits for async
            // tasks and removes both client and file-system data.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ClearProjectData();
            var clearWork = new ClearClientsWorkElement(this, "Fail-safe client clear during restore", ProxyClientsForLoad
                , ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
            clearWork.Run();
        }

        private void SelectOutline(ViewInvokerMethodTree filterOptions)
        {
            UncheckActivity(filterOptions);

            // Switch the base directory based on whether we want background or user sourced data.
            if (filterOptions.Source == ViewInvokerMethodTree.RegistryEditorMethodTree.previousLine)
            {
                // Only the zip-sourced case unpacks into the temp directory. The other case loads
                // straight from CurBgndPath with no unzip.
                DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                RebuildBuilder(filterOptions.CurZipDataPath);
            }
            else
            {
                DataDirectoryPath = filterOptions.CurBgndPath;
            }

            // RebuildPath reads DataDirectoryPath, so the directory must be chosen above before
            // this call.
            RebuildPath();

            SaveOptions();
        }

        private void UncheckActivity(ViewInvokerMethodTree filterOptions)
        {
            string dataOrigin;
            string dataContent;

            // Builds only the log text. It chooses the origin word, and for the childWrapper
            // source it also includes the background path next to the zip path.
            if (filterOptions.Source == ViewInvokerMethodTree.RegistryEditorMethodTree.childWrapper)
            {
                dataOrigin = "background";
                dataContent = string.Format("{0} \"{1}\"", filterOptions.CurBgndPath, filterOptions.CurZipDataPath);
            }
            else
            {
                dataOrigin = "user";
                dataContent = filterOptions.CurZipDataPath;
            }

            // CurZipDataPath appears in the message even when dataContent already holds it. The
            // CopyConnection result for the client is appended at the end.
            var logContent = string.Format("Restoring last {0} data to {1} from {2} ({3}) {4}", dataOrigin, clientDetails.TagName, dataContent, filterOptions.CurZipDataPath,
                restoreInfo.CopyConnection(clientDetails));

            logSource.TraceEvent(TraceEventType.Information, 0, logContent);
        }

        private void RebuildBuilder(string zipFileName)
        {
            var unZipWork = new ZipWorkElement(this, "UnZip data archive", zipFileName, DataDirectoryPath,
                ZipMode.Uncompress);

            unZipWork.Run();
        }
    }
}
