/*
 * Builds the metadata for a project save. It first merges the current server client list and any
 * client list in the temp-directory metadata into ClientsToSave. It then creates a version 5.0
 * ProjectMetadata with the current model, sample rate, time and software version, and keeps it in
 * CreatedMetadata. That metadata is published in an XML wrapper, alongside a legacy ProjectInfo
 * wrapper, to both OutputData and FeedbackData.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace Project
{
    class SaveProjectWorkElement : WorkElement
    {
        private readonly string m_showFolder;
        private List<ProxyClientDetails> m_clientsToSave;
        private ProjectMetadata m_metadata;

        public SaveProjectWorkElement(WorkElement parent, string topicName, string showFolder,
            List<ProxyClientDetails> clientList) : base(parent, topicName)
        {
            m_showFolder = showFolder;
            // The caller's list is kept by reference, so the merge in CopyStateToSaveList adds
            // entries to that same list.
            ClientsToSave = clientList;
        }

        public List<ProxyClientDetails> ClientsToSave
        {
            get { return m_clientsToSave; }
            private set { m_clientsToSave = value; }
        }
        public ProjectMetadata CreatedMetadata
        {
            get { return m_metadata; }
            private set { m_metadata = value; }
        }

        protected override void DoTheWork()
        {
            // The merge has to come first because SavedClients is set to ClientsToSave when the
            // metadata is built.
            CopyStateToSaveList();
            SaveStuff(m_showFolder);
        }
        private void SaveStuff(string projectDir)
        {
            Model deviceType = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            SampleRate sampleRate = ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue();
            CreatedMetadata = new ProjectMetadata(deviceType, sampleRate)
                               {
                                   MajorVersion = 5,
                                   MinorVersion = 0,
                                   FullPathOnDisk = projectDir,
                                   SavedClients = ClientsToSave,
                                   LastSavedTime = DateTime.Now,
                                   SystemSoftwareVersionsStr = Singleton<PRIRORA.ProjectLib.Project>.Instance.SoftwareVersion
                               };

            var metaDataInterface = new XmlMetadataWrapper
            { Metadata = CreatedMetadata };
            var legacyMetadataInterface = new LegacyProjectMetadataWrapper
            { Metadata = new ProjectInfo(projectDir) };
            OutputData.Add(metaDataInterface);
            OutputData.Add(legacyMetadataInterface);
            FeedbackData.Add(metaDataInterface);
            FeedbackData.Add(legacyMetadataInterface);
        }
        private void CopyStateToSaveList()
        {
            foreach (ProxyClientDetails clientDetails in Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata())
            {
                // Tag names decide identity: entries from the caller win over server state, and
                // server state wins over the temp metadata. A tag that is already in the list
                // keeps its existing details.
                if (!ClientsToSave.Exists(ctm => ctm.TagName == clientDetails.TagName))
                {
                    ClientsToSave.Add(clientDetails);
                }
            }
            // Temp-directory clients are merged only when metadata exists there; otherwise the
            // list stays as it is.
            if (MetadataUtils.AnyMetadataExistsInDir(SystemFilePaths.ProjectTempDir))
            {
                foreach (ProxyClientDetails clientDetails in MetadataUtils.LoadMetadataFromDir(SystemFilePaths.ProjectTempDir).SavedClients)
                {
                    if (!ClientsToSave.Exists(ctm => ctm.TagName == clientDetails.TagName))
                    {
                        ClientsToSave.Add(clientDetails);
                    }
                }
            }
        }
    }
}
