/*
 * Adds metadata-driven selection of the data reader on top of AssemblyEditorConditionSet, always
 * using the wrapperAvailable load source. A subclass sets DataDirectoryPath and then calls
 * DetachAspect. DetachAspect reads the metadata from that directory, picks a reader by major
 * version, and runs it, so DataLoadWork is ready for InsertDirectory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace Project
{
    abstract class ContextTableConditionSet : AssemblyEditorConditionSet
    {
        private static readonly SeverityTraceSource sm_oTrace = new SeverityTraceSource("LoadClientsFromFileWorkElement", SourceLevels.Information);

        private MenuItemLayoutConditionSet m_oMetadataWork;
        private readonly List<ProxyClient> m_oClients;

        protected ContextTableConditionSet(int i_iWorkId, string i_sDescription, List<ProxyClient> i_oClients) 
            : base(i_iWorkId, i_sDescription, i_oClients, SolutionDictionaryConditionSet.wrapperAvailable)
        {
            m_oClients = i_oClients;
            // An empty client list is rejected at construction, with a user-facing message set
            // before the throw.
            if (m_oClients.Count == 0)
            {
                UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException("No clients for load!");
            }
        }

        private string m_sDataDirectoryPath;

        protected string DataDirectoryPath
        {
            get { return m_sDataDirectoryPath; }
            set { m_sDataDirectoryPath = value; }
        }

        protected void DetachAspect()
        {
            ProjectMetadata oMetaData = ReadMetadata();
            // The version decides the reader. Major version 0 or 1 uses
            // NetworkManagerConditionSet, 2 to 4 (for example 3) uses WindowSiteConditionSet, and
            // 5 or higher uses XmlFileTableConditionSet.
            if (oMetaData.MajorVersion <= 1)
            {
                DataLoadWork = new NetworkManagerConditionSet(this, DataDirectoryPath, m_oClients, oMetaData);
            }
            else if(oMetaData.MajorVersion <= 4)
            {
                DataLoadWork = new WindowSiteConditionSet(this, DataDirectoryPath, m_oClients, oMetaData);
            }
            else
            {
                DataLoadWork = new XmlFileTableConditionSet(this, DataDirectoryPath, m_oClients, oMetaData);
            }
            DataLoadWork.Run();
        }

        private ProjectMetadata ReadMetadata()
        {
            // Reads the metadata from DataDirectoryPath, so that property must be set before this
            // call.
            m_oMetadataWork = new MenuItemLayoutConditionSet(this, DataDirectoryPath);
            m_oMetadataWork.Run();

            // Only the first XmlMetadataWrapper in the output is used.
            var oMetaData = m_oMetadataWork.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();
            // A missing wrapper and a wrapper holding null metadata are both treated as fatal.
            if (oMetaData == null || oMetaData.Metadata == null)
            {
                sm_oTrace.TraceEvent(TraceEventType.Error, 0, "Null metadata generated!");
                UserErrorMessage = "No valid metadata found in archive.";
                throw new NullReferenceException("Null metadata");
            }

            return oMetaData.Metadata;
        }
    }
}
