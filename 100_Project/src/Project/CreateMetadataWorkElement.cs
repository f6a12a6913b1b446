/*
 * Builds the project metadata for a save and publishes it as both output and feedback. DoTheWork
 * first merges extra clients into the client list, then creates a ProjectMetadata from the current
 * model and sample rate. It wraps the result twice: an XmlMetadataWrapper around the new metadata
 * and a LegacyProjectMetadataWrapper around a ProjectInfo for the same directory. The list given
 * to the constructor is extended in place, so the caller holding that same list object sees the
 * added clients.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class CreateMetadataWorkElement : WorkElement
    {
        private readonly string metadataDirectory;
        /// <summary>
        /// Starts as the constructor's list and is added to in place by CollectClientsToSave;
        /// entries are told apart by TagName.
        /// </summary>
        private List<ProxyClientDetails> clientsToSave;
        private ProjectMetadata createdMetadata;

        public CreateMetadataWorkElement(WorkElement parent,
            string description,
            string directory,
            List<ProxyClientDetails> clients)
            : base(parent,
                description)
        {
            metadataDirectory = directory;
            ClientsToSave = clients;
        }

        public List<ProxyClientDetails> ClientsToSave
        {
            get { return clientsToSave; }
            private set { clientsToSave = value; }
        }

        public ProjectMetadata CreatedMetadata
        {
            get { return createdMetadata; }
            private set { createdMetadata = value; }
        }

        protected override void DoTheWork()
        {
            CollectClientsToSave();
            // Clients are collected first so that SavedClients in the new metadata holds the
            // merged list.
            CreateMetadata(metadataDirectory);
        }

        private void CreateMetadata(string directory)
        {
            Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            SampleRate sampleRate =
                ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue();

            // The version is fixed at 5.0, and LastSavedTime uses local time.
            CreatedMetadata = new ProjectMetadata(model,
                sampleRate)
            {
                MajorVersion = 5,
                MinorVersion = 0,
                FullPathOnDisk = directory,
                SavedClients = ClientsToSave,
                LastSavedTime = DateTime.Now,
                SystemSoftwareVersionsStr = ProcessUtil.ExecutableFileVersion
            };
            XmlMetadataWrapper xmlWrapper = new XmlMetadataWrapper
            {
                Metadata = CreatedMetadata
            };
            LegacyProjectMetadataWrapper legacyWrapper = new LegacyProjectMetadataWrapper
            {
                Metadata = new ProjectInfo(directory)
            };
            // Both wrappers go to OutputData, which the save-all base passes on to its file-system
            // save element, and both also go to FeedbackData.
            OutputData.Add(xmlWrapper);
            OutputData.Add(legacyWrapper);
            FeedbackData.Add(xmlWrapper);
            FeedbackData.Add(legacyWrapper);
        }

        private void CollectClientsToSave()
        {
            // Clients now on the server are added after the constructor's entries, skipping any
            // TagName already present, so constructor entries take precedence.
            foreach (ProxyClientDetails client in Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata())
            {
                if (!ClientsToSave.Exists(c => c.TagName == client.TagName))
                {
                    ClientsToSave.Add(client);
                }
            }

            string tempDirectory = SystemFilePaths.ProjectTempDir;

            // Clients recorded in metadata already in the temp directory come last, again skipping
            // known TagNames. If the list holds A, the server reports A and B, and the temp
            // metadata lists B and C, the result is A, B, C, with A kept from the constructor.
            if (MetadataUtils.AnyMetadataExistsInDir(tempDirectory))
            {
                List<ProxyClientDetails> savedClients =
                    MetadataUtils.LoadMetadataFromDir(tempDirectory).SavedClients;

                foreach (ProxyClientDetails details in savedClients)
                {
                    if (!ClientsToSave.Exists(c => c.TagName == details.TagName))
                    {
                        ClientsToSave.Add(details);
                    }
                }
            }
        }
    }
}
