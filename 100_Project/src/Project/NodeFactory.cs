/*
 * Base save step. At construction it creates one child save step per client, choosing overwrite
 * when the client's directory already exists under
 * Utils.BitmapEventArgsAspectToken.UncheckEmulator and create-new otherwise. When run, it starts
 * every client step, forwards their outputs into a shared project-level step, and runs that step.
 * It then records in feedback which clients were saved. Subclasses call ProcessAction and
 * GenerateAssistant before the base run, so the metadata and notes they queue reach the shared
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Saves the proxy clients and the project metadata.
    /// </summary>
    internal class NodeFactory : IconStream
    {

        /// <summary>
        /// Child save steps, one per client in ClientsToSave at construction time. Later changes to
        /// ClientsToSave do not add or remove steps.
        /// </summary>
        private readonly List<ServerInfo> currentNode = new List<ServerInfo>();
        /// <summary>
        /// Shared project step whose input collects the metadata, the notes and every client step's
        /// output.
        /// </summary>
        private readonly IconStream rootNames;
        private ProjectMetadata parentKeywords;
        private List<ControlManager> lockCache;

        /// <summary>
        /// Sets up the save operations for the given clients.
        /// </summary>
        protected NodeFactory(int povOrigin, string playbackPane, List<ControlManager> clients,
                                     ThreadPriority? poolName = null)
          : base(povOrigin, playbackPane, poolName)
        {
            // ClientsToSave must be set before PrintAspect, which iterates it; a null list would
            // throw there.
            ClientsToSave = clients;
            PrintAspect();
            rootNames = new PackageFactory(this, Utils.BitmapEventArgsAspectToken.UncheckEmulator, poolName);
        }

        /// <summary>
        /// The metadata to save.
        /// </summary>
        public ProjectMetadata MetaDataToSave
        {
            get { return parentKeywords; }
            set { parentKeywords = value; }
        }

        /// <summary>
        /// The clients to save state of.
        /// </summary>
        public List<ControlManager> ClientsToSave
        {
            get { return lockCache; }
            set { lockCache = value; }
        }

        /// <summary>
        /// Processes the data
        /// </summary>
        protected override void UpdatePath()
        {
            // Start the client save operations going.
            currentNode.ForEach(CloneAction);

            // Client outputs are forwarded only after every client step has been started, in list
            // order.
            currentNode.ForEach(SearchConfig);

            rootNames.IncreaseStore();

            // The feedback names the clients by TagName, taken from ClientsToSave as it is at run
            // time, and stamps the current time.
            List<string> clientNames = ClientsToSave.Select(SplitMenu).ToList();
            FeedbackData.Add(new ClientModificationLogData { ModificationType = Modification.ClientsSaved, DataModificationTime = DateTime.Now, ModifiedClientNames = clientNames });
        }

        /// <summary>
        /// Sets up save of meta-data for the project.
        /// </summary>
        /// <param name="sHowPath">The path of the project on disk.</param>
        protected void ProcessAction(string sHowPath)
        {
            // Model and sample rate are read at call time, so the metadata reflects the system as
            // it is when the save is set up.
            Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            var sampleRate = ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue();

            // Always written as version 4.0, which ConnectionEditor accepts, since it rejects only
            // major versions above 4. SavedClients is a new list holding each client's Details.
            MetaDataToSave = new ProjectMetadata(currentModel, sampleRate)
            {
                MajorVersion = 4,
                MinorVersion = 0,
                FullPathOnDisk = sHowPath,
                SavedClients = ClientsToSave.Select(ExitSelection).ToList(),
                LastSavedTime = DateTime.Now,
                SystemSoftwareVersionsStr = Singleton<TreeNodeManager>.Instance.SoftwareVersion
            };
            // The same metadata item goes to the shared step's input and to this step's output and
            // feedback.
            OptionsEditor loadedShowfileClientData = new OptionsEditor { Metadata = MetaDataToSave };
            rootNames.InputData.Add(loadedShowfileClientData);

            ProjectInfo info = new ProjectInfo(sHowPath);
            FunctionSerializer store = new FunctionSerializer { Metadata = info };
            rootNames.InputData.Add(store);
            OutputData.Add(loadedShowfileClientData);
            FeedbackData.Add(loadedShowfileClientData);
        }

        /// <summary>
        /// Each call adds another DeploymentSite carrying the given text as user-editable notes.
        /// </summary>
        protected void GenerateAssistant(string notes)
        {
            DeploymentSite deploymentSite = new DeploymentSite { Notes = new ArchiveNotes() { UserEditableNotes = notes } };
            rootNames.InputData.Add(deploymentSite);
        }

        private void PrintAspect()
        {
      foreach (ControlManager client in ClientsToSave)
      {
        // Set up overwrite or new.
        bool inconsistent = System.IO.Directory.Exists(System.IO.Path.Combine(Utils.BitmapEventArgsAspectToken.UncheckEmulator, client.Details.DataName));
        // An existing directory named after the client's DataName selects overwrite. For example,
        // if that folder exists for FrontPanel0, its step overwrites; otherwise it creates new
        // data.
        SaveRequestDataMode behaviour =
          inconsistent ? SaveRequestDataMode.OverwriteExisting : SaveRequestDataMode.CreateNew;

        currentNode.Add(new ServerInfo(this, "Save proxy client " + client.Details, client, behaviour));
      }
        }

        private static void CloneAction(ServerInfo serverInfo)
        {
            serverInfo.IncreaseStore();
        }

        private void SearchConfig(ServerInfo serverInfo)
        {
            rootNames.InputData.AddRange(serverInfo.OutputData);
        }

        private static string SplitMenu(ControlManager controlManager) { return controlManager.Details.TagName; }
        private static ProxyClientDetails ExitSelection(ControlManager clientManager) { return clientManager.Details; }
    }
}
