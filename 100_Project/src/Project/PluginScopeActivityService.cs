using System;
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    #region PluginScopeActivityService

    /// <summary>
    /// Create the project metadata for a save and wrap it in file metadata wrappers
    /// </summary>
    internal class PluginScopeActivityService : WorkElement
    {
        #region Associated data members
        /// <summary>
        /// Collection of proxy metadata they we are considering for saving
        /// </summary>
        private List<ProxyClientDetails> clientsToSave;

        /// <summary>
        /// Metadata after save processing
        /// </summary>
        private ProjectMetadata createdMetadata;

        private readonly string saveDataFilePath;
       
        #endregion

        /// <summary>
        /// Initialize members
        /// </summary>
        /// <param name="previous"></param>
        /// <param name="itemName"></param>
        /// <param name="saveDataFilePath"></param>
        /// <param name="clients"></param>
        public PluginScopeActivityService(WorkElement previous, string itemName, string saveDataFilePath, List<ProxyClientDetails> clients)
			: base(previous,itemName)
        {
			this.saveDataFilePath = saveDataFilePath;
			ClientsToSave = clients;
		}

        /// <summary>
        /// List of saved clients components , to be saved .
        /// </summary>
        public List<ProxyClientDetails> ClientsToSave
        {
            get { return clientsToSave; }
            private set { clientsToSave = value;}
        }
        /// <summary>
        /// The object that is written to file and feedback
        /// </summary>
        public ProjectMetadata CreatedMetadata
        {
            get { return createdMetadata; }
            private set { createdMetadata = value;}
        }

        /// <summary>
        /// Template-pattern hook overriden
        /// </summary>
        protected override void DoTheWork()
        {
            AddCurrentAndTempClients();
            CreateMetadata(saveDataFilePath);
        }

        /// <summary>
        /// Create the metadata for the given save path
        /// </summary>
        /// <param name="saveDataFilePath"></param>
        private void CreateMetadata(string saveDataFilePath)
        {
            // Model and sample rate are read at save time from the current system settings.
            var sampleModelName = PRIRORA.RalneRen.SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            var sampleSampleRate = PRIRORA.RalneRen.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();

            // Create the metadata for this save op
            CreatedMetadata = new ProjectMetadata(sampleModelName, sampleSampleRate)
            {
                MajorVersion = 5,
                MinorVersion = 0,
                FullPathOnDisk = saveDataFilePath,
                SavedClients = ClientsToSave,
                LastSavedTime = DateTime.Now,
                SystemSoftwareVersionsStr = Singleton<global::PRIRORA.ProjectLib.Project>.Instance.SoftwareVersion
            };

            // Both the XML and legacy metadata are written, and both go to output and feedback.
            var xmlMetadataWrapper = new XmlMetadataWrapper { Metadata = CreatedMetadata };
            // Legacy metadata holds only the save path.
            var legacyMetadataWrapper = new LegacyProjectMetadataWrapper() { Metadata = new ProjectInfo(saveDataFilePath) };
            OutputData.Add(xmlMetadataWrapper);
            OutputData.Add(legacyMetadataWrapper);
            FeedbackData.Add(xmlMetadataWrapper);
            FeedbackData.Add(legacyMetadataWrapper);
        }

        private void AddCurrentAndTempClients()
        {
            foreach (var client in Singleton<global::PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata())
            {
                // Clients given by the caller win over current-state clients with the same tag
                // name.
                if (!ClientsToSave.Exists(p => p.TagName == client.TagName))
                {
                    ClientsToSave.Add(client);
                }
            }

            // Temp-dir clients are added last, so they never replace a client already in the list
            // by tag name.
            if (MetadataUtils.AnyMetadataExistsInDir(SystemFilePaths.ProjectTempDir))
            {
                // Adds into the caller's list object, so the caller sees the added clients too.
                foreach (var client in MetadataUtils.LoadMetadataFromDir(SystemFilePaths.ProjectTempDir).SavedClients)
                {
                    if (!ClientsToSave.Exists(p => p.TagName == client.TagName))
                    {
                        ClientsToSave.Add(client);
                    }
                }
            }
        }
    }
    #endregion
}
