/*
 * Builds project metadata for a save. First it widens the client list with the server's current
 * client metadata and with any metadata left in the project temp directory. Then it creates
 * metadata stamped with the current model, sample rate, version 5.0, file path, clients, time and
 * executable version. That metadata and a legacy ProjectInfo wrapper are added to both OutputData
 * and FeedbackData, and the metadata is also exposed through CreatedMetadata.
 */
using JetBrains.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Project
{
    /// <summary>
    /// Create the project metadata object
    /// </summary>
    internal class TeltanexTableSymbolSite : WorkElement
    {
        /// <summary>
        /// The list is kept by reference, so the clients that AddNewClients appends also appear in
        /// the caller's list.
        /// </summary>
        public TeltanexTableSymbolSite(WorkElement parent, string description, 
            string filePath,
            [NotNull] List<ProxyClientDetails> clientsToSave) : base(parent, description)
        {
            this.filePath = filePath;
            ClientsToSave = clientsToSave;
        }

        public List<ProxyClientDetails> ClientsToSave
        {
            get => clientsToSave;
            private set => clientsToSave = value;
        }

        public ProjectMetadata CreatedMetadata
        {
            get => createdMetadata;
            private set => createdMetadata = value;
        }

        protected override void DoTheWork()
        {
            // Clients are merged first because CreateMetadata puts ClientsToSave into
            // SavedClients.
            AddNewClients();
            CreateMetadata(filePath);
        }

        /// <summary>
        /// Create the project and put it in the output data
        /// </summary>
        /// <param name="path"></param>
        private void CreateMetadata(string path)
        {
            // The model and sample rate are read when the work runs, not at construction.
            var model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            // This cast throws InvalidCastException if CurrentSampleRate is not an
            // EnumSettingViewer<SampleRate>.
            var sampleRate = ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue();

            CreatedMetadata = new ProjectMetadata(model,sampleRate)
            {
                MajorVersion = 5,
                MinorVersion = 0,
                FullPathOnDisk = path,
                SavedClients = ClientsToSave,
                LastSavedTime = DateTime.Now,
                SystemSoftwareVersionsStr = ProcessUtil.ExecutableFileVersion,
            };

            // The new metadata and a ProjectInfo built from the same path are wrapped separately,
            // and each wrapper is added to both outputs.
            var fileWrapper = new XmlMetadataWrapper {Metadata = CreatedMetadata};
            var metadataWrapper =
                new LegacyProjectMetadataWrapper {Metadata = new ProjectInfo(path)};

            OutputData.Add(fileWrapper);
            OutputData.Add(metadataWrapper);

            FeedbackData.Add(fileWrapper);
            FeedbackData.Add(metadataWrapper);
        }

        /// <summary>
        /// Add client metadata from shared memory and from the project temp directory
        /// to the ClientsToSave list.
        /// </summary>
        private void AddNewClients()
        {
            // Add & save any new client elements in shared memory
            var clientMetadata = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata();
            foreach (var client in clientMetadata)
            {
                // Matching is by TagName only, so an existing entry keeps its details. For
                // example, a list of A,B with server clients B,C appends only C.
                if (!ClientsToSave.Exists(b => b.TagName == client.TagName))
                {
                    ClientsToSave.Add(client);
                }
            }

            // Add & save any new proxy clients left in our project temp directory metadata.
            if (MetadataUtils.AnyMetadataExistsInDir(SystemFilePaths.ProjectTempDir))
            {
                // Temp-directory clients are merged after the server clients, so on a shared tag
                // name the server's entry is the one kept.
                var tempProjectMd = MetadataUtils.LoadMetadataFromDir(SystemFilePaths.ProjectTempDir);
                foreach (var client in tempProjectMd.SavedClients)
                {
                    if (!ClientsToSave.Exists(b => b.TagName == client.TagName))
                    {
                        ClientsToSave.Add(client);
                    }
                }
            }
        }

        private readonly string filePath;
        private List<ProxyClientDetails> clientsToSave;
        /// <summary>
        /// Null until CreateMetadata has run during the work.
        /// </summary>
        private ProjectMetadata createdMetadata;
    }
}
