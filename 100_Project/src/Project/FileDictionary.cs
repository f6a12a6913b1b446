/*
 * Gathers a project save by building one FormResolver for each client to save. The outputs of
 * these resolvers all feed a single StreamConverter, which writes to the
 * BookmarkTreePaneSite.ResolveConfig directory. Subclasses queue metadata with DisablePath and
 * notes with ChangePage before they call base ToggleAssistant. That method runs the proxies,
 * copies their outputs into the writer's input, and then runs the writer. A log entry that names
 * the saved clients is added to FeedbackData last.
 */
namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using PRIRORA.NetworkTypes.DirectData;
    using PRIRORA.ProjectLib;
    using PRIRORA.RalneRen.SettingsViewer;
    using PRIRORA.UtilsLib;
    using Utils;

    internal class FileDictionary : FileSerializer
    {
        private readonly List<FormResolver> _proxies = new List<FormResolver>();
        private readonly FileSerializer _ourWorkElement;
        private ProjectMetadata _metData;

        private List<ImageQueue> _clientsToSave;

        protected FileDictionary(int ordinaryFileSizeHigh, string directoryPath, List<ImageQueue> clientsToSave, ThreadPriority? kind = default(ThreadPriority?))
            : base(ordinaryFileSizeHigh, directoryPath, kind)
        {
            this.ClientsToSave = clientsToSave;

            // Proxies are built once, here, from the list assigned just above. Clients added to
            // ClientsToSave later get no proxy, and a null list throws in the loop.
            this.UnregisterPlugin();

            this._ourWorkElement = new StreamConverter(this, BookmarkTreePaneSite.ResolveConfig, kind);
        }

        public ProjectMetadata MetaDataToSave
        {
            get { return this._metData; }
            set { this._metData = value; }
        }

        public List<ImageQueue> ClientsToSave
        {
            get { return this._clientsToSave; }
            set { this._clientsToSave = value; }
        }

        protected override void ToggleAssistant()
        {
            // Every proxy runs before any output is copied, so each OutputData is complete when it
            // reaches the writer's input.
            this._proxies.ForEach(UnregisterSolution);
            this._proxies.ForEach(this.NavigateAddin);

            this._ourWorkElement.UpdateMethod();

            // Clients are logged by TagName, while the proxies and save folders use DataName.
            var modifiedClients = this.ClientsToSave.Select(ExtractAssistant).ToList();
            this.FeedbackData.Add(new ClientModificationLogData { ModificationType = Modification.Add, DataModificationTime = DateTime.Now, ModifiedClientNames = modifiedClients });
        }

        protected void DisablePath(string path)
        {
            var ourModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            var ourSampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();

            // The version is fixed at 4.0, which is the highest major version FormDesigner accepts
            // on load. The client details are taken from the current ClientsToSave.
            this.MetaDataToSave = new ProjectMetadata(ourModel, ourSampleRate) { MajorVersion = 4, MinorVersion = 0, FullPathOnDisk = path, SavedClients = this.ClientsToSave.Select(CopyNetwork).ToList(), LastSavedTime = DateTime.Now, SystemSoftwareVersionsStr = Singleton<ClientResolver>.Instance.SoftwareVersion };

            var createData = new EmulatorCollectionPaneSite { Metadata = this.MetaDataToSave };
            this._ourWorkElement.InputData.Add(createData);
            var packageData = new PackageResolver { Metadata = new ProjectInfo(path) };
            this._ourWorkElement.InputData.Add(packageData);

            // The same metadata object goes to the writer's input, to this element's output and to
            // its feedback.
            this.OutputData.Add(createData);
            this.FeedbackData.Add(createData);
        }

        protected void ChangePage(string path)
        {
            // The path argument is stored as the user-editable notes text, not used as a location.
            var notes = new SelectionSettings { Notes = new ArchiveNotes { UserEditableNotes = path } };
            this._ourWorkElement.InputData.Add(notes);
        }

        private void UnregisterPlugin()
        {
            foreach (var client in this.ClientsToSave)
            {
                // A client whose folder already exists in the save directory is saved in SaveDisk
                // mode, which makes FormResolver resave only Modified items. A client with no
                // folder is saved as SaveNew.
                var anyFiles = Directory.Exists(Path.Combine(BookmarkTreePaneSite.ResolveConfig, client.Details.DataName));
                var clientSaveMode = anyFiles ? SaveRequestDataMode.SaveDisk : SaveRequestDataMode.SaveNew;
                this._proxies.Add(new FormResolver(this, "Save proxy client " + client.Details, client, clientSaveMode));
            }
        }

        private static void UnregisterSolution(FormResolver client)
        {
            client.UpdateMethod();
        }

        private void NavigateAddin(FormResolver feedbackData)
        {
            // Only this proxy's outputs are appended, and they keep their order.
            this._ourWorkElement.InputData.AddRange(feedbackData.OutputData);
        }

        private static string ExtractAssistant(ImageQueue feedBackData)
        {
            return feedBackData.Details.TagName;
        }

        private static ProxyClientDetails CopyNetwork(ImageQueue feedBackData)
        {
            return feedBackData.Details;
        }
    }
}
