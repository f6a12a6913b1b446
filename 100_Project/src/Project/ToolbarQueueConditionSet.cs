/*
 * Handles restore for a single client, which must be non-null because its Details are read in the
 * constructor. The restore info decides, while filling an options object, whether a restore can
 * proceed. If it can, GenerateProject is called and the data is read either from a zip unpacked
 * into the temp directory or directly from a background path, then loaded. If it cannot, the
 * project data and the client are cleared. FormatVector is called after either branch, and any
 * exception is traced and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    /// <summary>
    /// This WorkElement restores the most recently used client data, either from the background directory
    /// or from the last data archive.
    /// </summary>
    class ToolbarQueueConditionSet : ContextTableConditionSet
    {
        /// <summary>
        /// Kept from the single client and passed to every restore-info call.
        /// </summary>
        private readonly ProxyClientDetails m_oClientDetails;
        private readonly WindowQueueConditionSet m_oRestoreInfo;

        public ToolbarQueueConditionSet(int i_iWorkId, string i_sDescription, ProxyClient i_oClient) 
            : base(i_iWorkId, i_sDescription, new List<ProxyClient>{i_oClient})
        {
            m_oClientDetails = i_oClient.Details;
            // The restore info comes from the server's client collection when the element is
            // constructed, not when it runs.
            m_oRestoreInfo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo;
        }

        private static readonly SeverityTraceSource sm_oTrace = new SeverityTraceSource("LoadClientFromLatestWorkElement", SourceLevels.Information);

        protected override void DoTheWork()
        {
            try
            {
                var oOptions = new OptionsDictionaryConditionSet(sm_oTrace);

                // OpenIcon both decides whether a restore is possible and fills oOptions with the
                // source and paths used below.
                if (m_oRestoreInfo.OpenIcon(m_oClientDetails, oOptions))
                {
                    m_oRestoreInfo.GenerateProject(m_oClientDetails);
                    RestoreData(oOptions);
                }
                else
                {
                    ClearClientsOnFailure();
                }

                // This runs after both the restore and the clear-on-failure branch, but not if
                // either throws.
                m_oRestoreInfo.FormatVector(m_oClientDetails);
            }
            catch(Exception e)
            {
                sm_oTrace.TraceEvent(TraceEventType.Error, 0, "DoTheWork: encountered exception: {0}", e);
                // Rethrowing with a bare throw keeps the original stack trace after tracing.
                throw;
            }
        }

        private void ClearClientsOnFailure()
        {
            // The project state is cleared before the client clear runs.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ClearProjectData();
            // Unlike the pre-clear used during a load, this waits for async tasks and also clears
            // file-system data.
            var oWorkElement = new ClearClientsWorkElement(this, "Fail-safe client clear during restore", ProxyClientsForLoad, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
            oWorkElement.Run();
        }

        private void RestoreData(OptionsDictionaryConditionSet i_oOptions)
        {
            TraceRestoreInfo(i_oOptions);

            // With the nextHandler source the zip is unpacked into the temp directory. Any other
            // source reads the background path in place.
            if (i_oOptions.Source == OptionsDictionaryConditionSet.ReferenceLayoutConditionSet.nextHandler)
            {
                // DataDirectoryPath must be set before unzipping, because UnzipData extracts into
                // it.
                DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                UnzipData(i_oOptions.CurZipDataPath);
            }
            else
            {
                DataDirectoryPath = i_oOptions.CurBgndPath;
            }

            // By this point DataDirectoryPath points at the data that was just chosen.
            DetachAspect();
            InsertDirectory();
        }

        private void TraceRestoreInfo(OptionsDictionaryConditionSet i_oOptions)
        {
            string sType;
            string sWhere;

            // The trace label is "background" only for the wrapperAvailable source. Any other
            // source is labelled "user".
            if (i_oOptions.Source == OptionsDictionaryConditionSet.ReferenceLayoutConditionSet.wrapperAvailable)
            {
                sType = "background";
                sWhere = string.Format("{0} \"{1}\"", i_oOptions.CurBgndPath, i_oOptions.CurZipDataPath);
            }
            else
            {
                sType = "user";
                sWhere = i_oOptions.CurZipDataPath;
            }

            string sMsg = string.Format("Restoring last {0} data to {1} from {2} ({3}) {4}",
                sType,
                m_oClientDetails.TagName,
                sWhere,
                i_oOptions.CurZipDataPath,
                m_oRestoreInfo.ResolveSymbol(m_oClientDetails));

            sm_oTrace.TraceEvent(TraceEventType.Information, 0, sMsg);
        }

        private void UnzipData(string i_sZipPath)
        {
            // The unzip runs synchronously, so the data is on disk before DetachAspect reads it.
            var oWorkElement = new ZipWorkElement(this, "UnZip data archive", i_sZipPath, DataDirectoryPath, ZipMode.Uncompress);
            oWorkElement.Run();
        }
    }
}
