/*
 * Builds the project metadata for a save and publishes it as two items, an XML metadata wrapper
 * and a legacy project info wrapper. Both are also added to the feedback. Before building, it
 * extends the client list with the server's current client metadata and with the clients recorded
 * in any metadata already in the temp directory, matching by TagName. Clients that are not part of
 * this save therefore stay listed in the saved metadata.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;

namespace PRIRORA.ProjectLib {
    internal class SaveProjectWorkElement : WorkElement {
        private readonly string currentData;
        /// <summary>
        /// Starts as the caller's list and is extended in place by CopyStateToSaveList.
        /// </summary>
        private List<ProxyClientDetails> parentGenerator;
        private ProjectMetadata uriHandle;

        public SaveProjectWorkElement(WorkElement nameToken, string reasonCount, string syncObjectLength, List<ProxyClientDetails> activeKeywords)
        : base(nameToken, reasonCount) {
            currentData = syncObjectLength;
            ClientsToSave = activeKeywords;
        }

        public List<ProxyClientDetails> ClientsToSave {
            get { return parentGenerator; }
            private set { parentGenerator = value; }
        }

        public ProjectMetadata CreatedMetadata {
            get { return uriHandle; }
            private set { uriHandle = value; }
        }

        protected override void DoTheWork() {
            // The merge must come before SaveStuff, because the metadata takes ClientsToSave as
            // its SavedClients.
            CopyStateToSaveList();
            SaveStuff(currentData);
        }

        private void SaveStuff(string nameToken) {
            var currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            var currentSampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();

            // The version is fixed at 5.0. Model and sample rate are read from the viewers at the
            // moment of saving.
            CreatedMetadata = new ProjectMetadata(currentModel, currentSampleRate) {
                MajorVersion = 5,
                MinorVersion = 0,
                FullPathOnDisk = nameToken,
                SavedClients = ClientsToSave,
                LastSavedTime = DateTime.Now,
                SystemSoftwareVersionsStr = ProcessUtil.ExecutableFileVersion
            };

            var saveDirective = new XmlMetadataWrapper {Metadata = CreatedMetadata};
            var metadataEntry = new LegacyProjectMetadataWrapper {Metadata = new ProjectInfo(nameToken)};

            // The XML metadata item is output first and the legacy info second, and the feedback
            // uses the same order.
            OutputData.Add(saveDirective);
            OutputData.Add(metadataEntry);

            FeedbackData.Add(saveDirective);
            FeedbackData.Add(metadataEntry);
        }

        private void CopyStateToSaveList() {
            // Server clients are merged before disk clients, and the caller's entries win over
            // both. For example, caller [A], server [A,B] and disk [B,C] give [A,B,C], with B
            // taken from the server.
            foreach(var proxyClientDetailse in Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata()) {
                if(!ClientsToSave.Exists(nameToken => nameToken.TagName == proxyClientDetailse.TagName)) {
                    ClientsToSave.Add(proxyClientDetailse);
                }
            }

            // LoadMetadataFromDir is called only when this check finds metadata in the temp
            // directory.
            if(MetadataUtils.AnyMetadataExistsInDir(SystemFilePaths.ProjectTempDir)) {
                foreach(var proxyClientDetailse in MetadataUtils.LoadMetadataFromDir(SystemFilePaths.ProjectTempDir).SavedClients) {
                    if(!ClientsToSave.Exists(nameToken => nameToken.TagName == proxyClientDetailse.TagName)) {
                        ClientsToSave.Add(proxyClientDetailse);
                    }
                }
            }

        }
    }
}
