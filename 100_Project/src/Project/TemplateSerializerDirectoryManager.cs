/*
 * Builds the metadata written when a project is saved. DoTheWork first merges into ClientsToSave
 * any client from the server's current metadata, then any from metadata in the project temp
 * directory, skipping tag names already present. It then creates ProjectMetadata with version 5.0,
 * the path, the merged clients, the current time and the executable version. It adds that, wrapped
 * for XML, and a legacy wrapper holding only the path to both OutputData and FeedbackData.
 */
using System;
using System.Collections.Generic;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.TempestUtils;

namespace Project
{
    // WorkElement that creates the metadata for saving a project
    internal class TemplateSerializerDirectoryManager : WorkElement
    {
        /// <summary>
        /// The caller's list is stored, not copied, so AddMissingClients adds entries to the
        /// caller's own list.
        /// </summary>
        public TemplateSerializerDirectoryManager(WorkElement parent, string description, string projectPath, List<ProxyClientDetails> clientsToSave) : base(parent, description)
        {
            this.projectPath = projectPath;
            ClientsToSave = clientsToSave;
        }

        public List<ProxyClientDetails> ClientsToSave { get; private set; }

        public ProjectMetadata CreatedMetadata { get; private set; }

        protected override void DoTheWork()
        {
            // Merging must come first because the metadata's SavedClients refers to this list.
            AddMissingClients();
            CreateMetadata(this.projectPath);
        }

        private void CreateMetadata(string path)
        {
            var systemModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            var sampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
            CreatedMetadata = new ProjectMetadata(systemModel, sampleRate)
            {
                MajorVersion = 5,
                MinorVersion = 0,
                FullPathOnDisk = path,
                SavedClients = ClientsToSave,
                LastSavedTime = DateTime.Now,
                SystemSoftwareVersionsStr = ProcessUtil.ExecutableFileVersion,

            };

            // Two wrappers go out: the XML one holds the full metadata, the legacy one only a
            // ProjectInfo built from the path.
            var metaDataOperationsData1 = new XmlMetadataWrapper() { Metadata = CreatedMetadata };
            var metaDataOperationsData = new LegacyProjectMetadataWrapper
            {
                Metadata = new ProjectInfo(path)
            };

            OutputData.Add(metaDataOperationsData1);
            OutputData.Add(metaDataOperationsData);

            FeedbackData.Add(metaDataOperationsData1);
            FeedbackData.Add(metaDataOperationsData);
        }

        private readonly string projectPath;


        private void AddMissingClients()
        {
            var clientsCurrent = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata();

            foreach (var clientCur in clientsCurrent)
            {
                // Matching is by TagName only and the first entry wins: supplied clients, then
                // current ones, then temp-directory ones; a tag "X" present in both current and
                // temp metadata keeps the current entry.
                if (!ClientsToSave.Exists(o => o.TagName == clientCur.TagName))
                {
                    ClientsToSave.Add(clientCur);
                }
            }

            // The temp directory is read only when it already holds metadata; otherwise only the
            // current client metadata is merged.
            if (MetadataUtils.AnyMetadataExistsInDir(SystemFilePaths.ProjectTempDir))
            {
                var clientMetadatas = MetadataUtils.LoadMetadataFromDir(SystemFilePaths.ProjectTempDir);
                foreach (var clientTemp in clientMetadatas.SavedClients)
                {
                    if (!ClientsToSave.Exists(o => o.TagName == clientTemp.TagName))
                    {
                        ClientsToSave.Add(clientTemp);
                    }
                }
            }
        }
    }
}
