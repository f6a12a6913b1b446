/*
 * Restores one client from previously saved data, using the restore information held by the
 * server's client collection. DoTheWork passes a fresh restore source to restoreInfo.LoadMenu. On
 * true it calls ViewServer and restores, taking data either from an archive unzipped into the
 * project temp directory or straight from the source's background path, then runs the inherited
 * metadata read and client load. On false it falls back to clearing project data and every client.
 * CloseBookmark follows either branch, and any exception is traced and rethrown.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Project {
    /// <summary>
    /// Load data from file and populate clients with it.
    /// </summary>
    internal class FunctionListEditorSerializer : EmulatorListEditorSerializer {
        #region Private Fields

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LoadClientFromLatestWorkElement", SourceLevels.Information);

        private readonly ProxyClientDetails clientDetails;
        private readonly OutlineTokenEditorSerializer restoreInfo;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="parent">ParentWindow for the WorkElement</param>
        /// <param name="description">Descriptive string giving details of this WorkElement</param>
        /// <param name="client">ProxyClient to act on</param>
        public FunctionListEditorSerializer(int parent, string description, ProxyClient client) :
                base(parent, description, new List<ProxyClient> { client }) {
            clientDetails = client.Details;
            // Captured once at construction, so later changes to the server's RestoreInfo
            // reference are not seen by this element.
            restoreInfo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo;

        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Override of WorkElement.DoTheWork
        /// </summary>
        protected override void DoTheWork() {
            try {
                ProcessSerializerEditorSerializer restoreSource = new ProcessSerializerEditorSerializer(traceSource);

                if (restoreInfo.LoadMenu(clientDetails, restoreSource)) {

                    restoreInfo.ViewServer(clientDetails);
                    RestoreFromSource(restoreSource);
                } else {
                    ClearAllClients();
                }

                // Reached only when the preceding branch finishes; an exception skips it and goes
                // to the catch.
                restoreInfo.CloseBookmark(clientDetails);
            }
            catch (Exception ex) {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, "DoTheWork: encountered exception: {0}", ex);
                // A bare throw keeps the original stack trace after tracing.
                throw;
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Restore all clients to their default state, as we are going to load default data into them.
        /// Used as a fallback reversion when clear and load have failed for some reason..
        /// </summary>
        private void ClearAllClients() {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ClearProjectData();

            // Unlike the pre-clear built by the base class, this one waits for async tasks and
            // also clears file-system data.
            ClearClientsWorkElement restoring = new ClearClientsWorkElement(this, "Fail-safe client clear during restore", ProxyClientsForLoad, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
            restoring.Run();
        }

        private void RestoreFromSource(ProcessSerializerEditorSerializer restoreSource) {
            TraceRestoreSource(restoreSource);

            // For an archive source, DataDirectoryPath is set before UnzipArchive, which extracts
            // into that directory.
            if (restoreSource.Source == ProcessSerializerEditorSerializer.BitmapLoaderEditorSerializer.containerDisposed) {
                DataDirectoryPath = PRIRORA.TempestUtils.SystemFilePaths.ProjectTempDir;
                UnzipArchive(restoreSource.CurZipDataPath);
            } else {
                DataDirectoryPath = restoreSource.CurBgndPath;
            }

            // PrintProject must run first: it sets and runs DataLoadWork, which FreeToolbar reads.
            PrintProject();
            FreeToolbar();
        }

        private void TraceRestoreSource(ProcessSerializerEditorSerializer restoreSource) {
            string sourceDescription;
            string directoryName;
            if (restoreSource.Source == ProcessSerializerEditorSerializer.BitmapLoaderEditorSerializer.cancelAvailable) {
                sourceDescription = "background";
                directoryName = string.Format("{0} \"{1}\"", restoreSource.CurBgndPath, restoreSource.CurZipDataPath);
            } else {
                sourceDescription = "user";
                directoryName = restoreSource.CurZipDataPath;
            }


            // The message also includes the result of restoreInfo.ConnectDatabase for this client,
            // and that result is used only in this text.
            string projectFile = string.Format("Restoring last {0} data to {1} from {2} ({3}) {4}", sourceDescription, clientDetails.TagName, directoryName, restoreSource.CurZipDataPath,
                                                                           restoreInfo.ConnectDatabase(clientDetails));

            ((TraceSource)traceSource).TraceEvent(TraceEventType.Information, 0, projectFile);
        }

        private void UnzipArchive(string zipPath) {
            ZipWorkElement loadProjectFactory = new ZipWorkElement(this, "UnZip data archive", zipPath, DataDirectoryPath, ZipMode.Uncompress);
            loadProjectFactory.Run();
        }

        #endregion Private Methods

    } // end class
} // end namespace
