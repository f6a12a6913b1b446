/*
 * Builds version 5.0 project metadata for a save. DoTheWork first merges client details into
 * ClientsToSave, then builds the metadata from the current model and sample rate. It wraps the
 * metadata in an XML wrapper and in a legacy ProjectInfo wrapper, and adds both wrappers to
 * OutputData and FeedbackData. CreatedMetadata stays null until DoTheWork runs.
 */
using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;

using PRIRORA.ProjectLib;

using PRIRORA.Severity;

using PRIRORA.RalneRen.SettingsViewer;

using PRIRORA.StatusBarLib;

using PRIRORA.UtilsLib;

namespace Project
{
    class ControlDesignerDatabaseEditor : WorkElement
    {
        private readonly string fileName;

        /// <summary>
        /// Holds the caller's list itself, so clients added during the merge are also visible to
        /// the caller.
        /// </summary>
        private List<ProxyClientDetails> clientsToSave;

        private ProjectMetadata createdMetadata;

        public ControlDesignerDatabaseEditor(WorkElement parent, string description, string fileName, List<ProxyClientDetails> save)
            : base(parent, description)
        {
            this.fileName = fileName;
            ClientsToSave = save;
        }

        /*
         * Accessible members
         */
        public List<ProxyClientDetails> ClientsToSave
        {
            get
            {
                return clientsToSave;
            }
            private set
            {
                clientsToSave = value;
            }
        }

        public ProjectMetadata CreatedMetadata
        {
            get
            {
                return createdMetadata;
            }
            private set
            {
                createdMetadata = value;
            }
        }

        /*
         * Overriden members
         */
        protected override void DoTheWork()
        {
            // Must run first: the metadata's SavedClients refers to this list, so it has to be
            // complete before building.
            CollectClientsToSave();
            BuildMetadata(fileName);
        }

        private void BuildMetadata(string filePath)
        {
            Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            SampleRate sampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();

            // SavedClients is the same list object as ClientsToSave, not a copy.
            CreatedMetadata = new ProjectMetadata(model, sampleRate)
            {
                MajorVersion = 5,
                MinorVersion = 0,
                FullPathOnDisk = filePath,
                SavedClients = ClientsToSave,
                LastSavedTime = DateTime.Now,
                SystemSoftwareVersionsStr = ProcessUtil.ExecutableFileVersion
            };

            XmlMetadataWrapper mdWrapper = new XmlMetadataWrapper()
            {
                Metadata = CreatedMetadata
            };

            // The legacy wrapper carries only a ProjectInfo built from the path, not the client
            // list.
            LegacyProjectMetadataWrapper legacyWrapper = new LegacyProjectMetadataWrapper()
            {
                Metadata = new ProjectInfo(filePath)
            };

            // Both wrappers go to OutputData for later work and to FeedbackData as a record of the
            // save.
            OutputData.Add(mdWrapper);
            OutputData.Add(legacyWrapper);

            FeedbackData.Add(mdWrapper);
            FeedbackData.Add(legacyWrapper);
        }

        private void CollectClientsToSave()
        {
            foreach (ProxyClientDetails details in Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata())
            {
                // Deduplicates by TagName, so entries the caller passed win. Example: caller
                // passes A, the server reports A and B; only B is added.
                if (!ClientsToSave.Exists(p => p.TagName == details.TagName))
                {
                    ClientsToSave.Add(details);
                }
            }

            // Clients from temp-directory metadata are merged last and only when their tag is new,
            // so both caller and live server entries take precedence.
            if(MetadataUtils.AnyMetadataExistsInDir(SystemFilePaths.ProjectTempDir))
            {
                foreach(ProxyClientDetails oldUserDetails in 
                    MetadataUtils.LoadMetadataFromDir(SystemFilePaths.ProjectTempDir).SavedClients)
                {
                    if (!ClientsToSave.Exists(p => p.TagName == oldUserDetails.TagName))
                    {
                        ClientsToSave.Add(oldUserDetails);
                    }
                }
            }
        }
    }
}
