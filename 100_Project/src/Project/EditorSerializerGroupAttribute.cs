/*
 * Gathers the clients to save and builds the project metadata for saving the file at the given
 * path. Running the step first merges client details into the list, then reads the current model
 * and sample rate and creates a version 5.0 metadata record. It publishes that record in an XML
 * wrapper, and publishes a legacy wrapper around a ProjectInfo for the same path; both go to
 * output and feedback data. CreatedMetadata is only set once the step has run.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class EditorSerializerGroupAttribute : WorkElement
    {
        private readonly string filePath;
        private List<ProxyClientDetails> clientsToSave;
        private ProjectMetadata createdMetadata;
        public EditorSerializerGroupAttribute(WorkElement parent, string description, string path, List<ProxyClientDetails> clients)
            : base(parent, description, null)
        {
            filePath = path;
            // The caller's list is kept by reference, so clients added later also appear in the
            // list the caller passed in; it must not be null.
            ClientsToSave = clients;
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
            AddMissingClients();
            CreateMetadata(filePath);
        }
        private void CreateMetadata(string path)
        {
            Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
           SampleRate sampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
            CreatedMetadata = new ProjectMetadata(model, sampleRate)
            {
                MajorVersion = 5,
                MinorVersion = 0,
                FullPathOnDisk = path,
                SavedClients = ClientsToSave,
                LastSavedTime = DateTime.Now,
                SystemSoftwareVersionsStr = Singleton<Project>.Instance.SoftwareVersion,                               
            };


            var p = new XmlMetadataWrapper
            {
                Metadata = CreatedMetadata
            };

            var s = new LegacyProjectMetadataWrapper
            {
                Metadata = new ProjectInfo(path)
            };

            OutputData.Add(p);
            OutputData.Add(s);

            FeedbackData.Add(p);
            FeedbackData.Add(s);
        }

        private void AddMissingClients()
        {
            // Entries already in the list win; a current server client is added only if no entry
            // has its tag name.
            foreach (var curClientInfoNotFromSavedMetadata in Singleton<Project>.Instance.Server.State.GetCurClientMetadata())
            {
                if (!ClientsToSave.Exists(client => client.TagName == curClientInfoNotFromSavedMetadata.TagName))
                {
                    ClientsToSave.Add(curClientInfoNotFromSavedMetadata);
                }
            }
            // Clients from the last edit session are read from metadata in the project temp
            // directory. They are added last and only for tag names still missing, so a current
            // client with the same tag name keeps precedence.
            if (MetadataUtils.AnyMetadataExistsInDir(SystemFilePaths.ProjectTempDir))
            {
                var loadedTemp = MetadataUtils.LoadMetadataFromDir(SystemFilePaths.ProjectTempDir);
                foreach (ProxyClientDetails curClientInfoFromLastEditSession in loadedTemp.SavedClients)
                {
                    if (!ClientsToSave.Exists(client => client.TagName == curClientInfoFromLastEditSession.TagName))
                    {
                        ClientsToSave.Add(curClientInfoFromLastEditSession);
                    }
                }
            }
        }
    }
}
