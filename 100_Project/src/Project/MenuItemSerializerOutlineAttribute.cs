/*
 * Builds project metadata for a save and hands it on as XML and legacy wrappers. DoTheWork first
 * extends the client list passed to the constructor, in place, with every client the server
 * currently knows and then, if the project temp directory holds metadata, with the clients saved
 * there, skipping tag names already present. WriteMetadata then captures that list in a new
 * ProjectMetadata, which CreatedMetadata keeps for callers after Run, and adds both wrappers to
 * output and feedback data.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class MenuItemSerializerOutlineAttribute : WorkElement
    {
        private readonly string metadataPath;
        private List<ProxyClientDetails> clientsToSave;
        private ProjectMetadata createdMetadata;

        public MenuItemSerializerOutlineAttribute(WorkElement parent, string description, string pathOnDisk, List<ProxyClientDetails> clients)
            : base(parent, description)
        {
            metadataPath = pathOnDisk;
            // The caller's list object itself is stored, so the additions made by
            // BuildClientsToSave are visible through the reference the caller passed in.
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
            // Must run before WriteMetadata, because the metadata takes ClientsToSave as its
            // SavedClients.
            BuildClientsToSave();

            WriteMetadata( metadataPath );
        }

        /// <summary>
        /// Build and write out a metadata file
        /// </summary>
        /// <param name="pathOnDisk">Path and name for the .pwsd file</param>
        private void WriteMetadata(string pathOnDisk)
        {
            // Model and sample rate come from the current system settings at the moment of
            // writing.
            Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            SampleRate sampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();

            // The version is fixed here, and the save time is local time.
            CreatedMetadata = new ProjectMetadata(model, sampleRate )
            {
                MajorVersion = 5,
                MinorVersion = 0,
                FullPathOnDisk = pathOnDisk,
                SavedClients = ClientsToSave,
                LastSavedTime = System.DateTime.Now,
                SystemSoftwareVersionsStr = ProcessUtil.ExecutableFileVersion
            };

            XmlMetadataWrapper xml = new XmlMetadataWrapper
            {
                Metadata = CreatedMetadata
            };

            // The legacy wrapper carries only a ProjectInfo built from the path, not the client
            // list.
            LegacyProjectMetadataWrapper legacyWrapper = new LegacyProjectMetadataWrapper
            {
                Metadata = new ProjectInfo( pathOnDisk )
            };

            OutputData.Add( xml );
            OutputData.Add( legacyWrapper );

            FeedbackData.Add( xml );
            FeedbackData.Add( legacyWrapper );
        }

        private void BuildClientsToSave()
        {
            //build the list of client names to save.
            //first, add all clients known to the server:
            foreach ( ProxyClientDetails client in Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata() )
            {
                // Matching is by tag name only: with a list holding A and server clients A and B,
                // only B is added and A keeps its existing entry.
                if ( !ClientsToSave.Exists(c => c.TagName == client.TagName ) )
                {
                    ClientsToSave.Add( client );
                }
            }

            // Temp-directory clients are merged after the server's clients, so for a tag name
            // found in both, the server's details are kept.
            if ( MetadataUtils.AnyMetadataExistsInDir( SystemFilePaths.ProjectTempDir ) )
            {
                //is there a previous saved showfile in our temp dir? if so, add any clients from there that weren't in
                //the current have list.
                foreach ( ProxyClientDetails client in MetadataUtils.LoadMetadataFromDir( SystemFilePaths.ProjectTempDir ).SavedClients )
                {
                    if ( !ClientsToSave.Exists(c => c.TagName == client.TagName ) )
                    {
                        ClientsToSave.Add( client );
                    }
                }
            }
        }
    }
}
