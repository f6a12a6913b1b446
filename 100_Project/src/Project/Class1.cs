/*
 * Saves a project's clients into the project temp directory and then either copies that directory
 * to a background location or zips it into an archive. SaveAllClientsWorkElement builds one
 * SaveProxyClientWorkElement per client and runs them all. It passes their OutputData, plus the
 * metadata from CreateMetadataWorkElement, into the InputData of a SaveToFileSystemWorkElement,
 * which writes each item to disk. Each per-client save sorts the client's items into delete,
 * full-save and save lists by modification status, then wraps the item requests in start/end
 * callbacks and command-mode changes. ClearClientWorkElement builds a similar bracketed sequence
 * that clears a client's items, with extra steps when it waits for async tasks.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Project
{
    /// <summary>
    /// Builds the project metadata for a save and emits it as an XML wrapper and a legacy wrapper,
    /// both in OutputData and in FeedbackData.
    /// </summary>
    internal class CreateMetadataWorkElement : WorkElement
    {
        private readonly string targetDirectory;

        /// <summary>
        /// This is the list handed to the constructor; AddMissingClients appends to it in place, so
        /// the caller's list grows too.
        /// </summary>
        private List<ProxyClientDetails> clientsToSave;

        private ProjectMetadata createdMetadata;
        public CreateMetadataWorkElement(WorkElement parent, string description,
            string targetDirectory, List<ProxyClientDetails> clients) :
            base(parent, description)
        {
            this.targetDirectory = targetDirectory;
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

        /// <summary>
        /// Merging must come first, so that SavedClients in the metadata holds the merged list.
        /// </summary>
        protected override void DoTheWork()
        {
            AddMissingClients();
            CreateMetadata(targetDirectory);
        }

        /// <summary>
        /// The model and sample rate are read from the global viewers when the work runs, not at
        /// construction. Both wrappers go to OutputData, which the parent copies into the
        /// file-system save's InputData.
        /// </summary>
        private void CreateMetadata(string directory)
        {
            var model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            var sampleRate = ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue();
            CreatedMetadata = new ProjectMetadata(model, sampleRate)
            {
                MajorVersion = 5,
                MinorVersion = 0,
                FullPathOnDisk = directory,
                SavedClients = ClientsToSave,
                LastSavedTime = DateTime.Now,
                SystemSoftwareVersionsStr = ProcessUtil.ExecutableFileVersion
            };
            var xmlMetadataWrapper = new XmlMetadataWrapper { Metadata = CreatedMetadata };
            var legacyProjectMetadataWrapper = new LegacyProjectMetadataWrapper
            {
                Metadata = new ProjectInfo(directory)
            };
            OutputData.Add(xmlMetadataWrapper);
            OutputData.Add(legacyProjectMetadataWrapper);
            FeedbackData.Add(xmlMetadataWrapper);
            FeedbackData.Add(legacyProjectMetadataWrapper);
        }
        /// <summary>
        /// Merges clients by TagName, and the first entry wins. Example: passed A,B; the server
        /// reports B,C; temp-dir metadata holds A,D; the result is A,B,C,D. Clients already in the
        /// list are never replaced by the server or temp-dir copies.
        /// </summary>
        private void AddMissingClients()
        {
            foreach (var clientMetadataData in Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata())
            {
                if (!ClientsToSave.Exists(client => client.TagName == clientMetadataData.TagName))
                {
                    ClientsToSave.Add(clientMetadataData);
                }
            }

            // Checking first avoids calling LoadMetadataFromDir on a temp directory that holds no
            // metadata, such as before the first save.
            if (MetadataUtils.AnyMetadataExistsInDir(SystemFilePaths.ProjectTempDir))
            {
                foreach (var clientDetails in MetadataUtils.LoadMetadataFromDir(SystemFilePaths.ProjectTempDir).SavedClients)
                {
                    if (!ClientsToSave.Exists(client => client.TagName == clientDetails.TagName))
                    {
                        ClientsToSave.Add(clientDetails);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Saves all clients into the temp directory, then runs a copy of that directory to the
    /// background location.
    /// </summary>
    internal class SaveAllClientsToBackgroundWorkElement : SaveAllClientsWorkElement
    {
        private readonly TextFileCollectionEditorSerializer copyToBackgroundElement;

        public SaveAllClientsToBackgroundWorkElement(int id, string description,
            List<ProxyClient> clients, ThreadPriority? priority) 
            : base(id, description, clients, priority)
        {
            // Built once in the constructor and bound to this element as its parent, like the
            // other child elements.
            copyToBackgroundElement = new TextFileCollectionEditorSerializer(this, "Copy to background directory", SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            // Notes must be queued before base.DoTheWork, because that is where the file-system
            // save consumes its InputData.
            AddProjectNotes(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            base.DoTheWork();
            // The copy runs only after the base has written every client file and the metadata
            // into the temp directory.
            copyToBackgroundElement.Run();
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.OrderTreeNode();
        }
    }

    /// <summary>
    /// Shared save pipeline. Child elements are created in the constructor, so the per-client save
    /// modes are fixed at construction time. Assigning ClientsToSave later does not rebuild them.
    /// </summary>
    internal abstract class SaveAllClientsWorkElement : WorkElement
    {
        private readonly List<SaveProxyClientWorkElement> clientSaveElements = new List<SaveProxyClientWorkElement>();

        private readonly WorkElement saveToFileSystemElement;

        private readonly WorkElement createMetadataElement;
        private List<ProxyClient> clientsToSave;

        protected SaveAllClientsWorkElement(int id, string description,
            List<ProxyClient> clients, ThreadPriority? priority = null) :
            base(id, description, priority)
        {
            ClientsToSave = clients;
            CreateClientSaveElements();
            // The metadata element gets a new list of Details built by ToList. Its merging of
            // extra clients therefore does not change the ProxyClient list here.
            createMetadataElement = new CreateMetadataWorkElement(this, "Create file metadata for save", SystemFilePaths.ProjectTempDir, ClientsToSave.Select(client => client.Details).ToList());
            saveToFileSystemElement = new SaveToFileSystemWorkElement(this, SystemFilePaths.ProjectTempDir, priority);
        }
        public List<ProxyClient> ClientsToSave
        {
            get => clientsToSave;
            set => clientsToSave = value;
        }
        /// <summary>
        /// Order matters: every client save runs before any output is collected, and the metadata
        /// is created before the file-system save. Anything that subclasses add to
        /// saveToFileSystemElement.InputData must be added before this runs.
        /// </summary>
        protected override void DoTheWork()
        {
            clientSaveElements.ForEach(element => element.Run());
            clientSaveElements.ForEach(CollectOutput);
            createMetadataElement.Run();
            saveToFileSystemElement.InputData.AddRange(createMetadataElement.OutputData);
            saveToFileSystemElement.Run();
            // Names come from ClientsToSave only, so clients merged into the metadata from server
            // state or the temp directory are not logged as modified.
            var modifiedClientNames = ClientsToSave.Select(client => client.Details.TagName).ToList();
            FeedbackData.Add(new ClientModificationLogData
            {
                ModificationType = Modification.Save,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = modifiedClientNames
            });
            
        }

        /// <summary>
        /// Wraps the notes in archive wrappers and queues them for the file-system save; it has an
        /// effect only if called before DoTheWork runs that save.
        /// </summary>
        protected void AddProjectNotes(string notes)
        {
            var archiveNotesWrapper = new ArchiveNotesWrapper
            {
                Notes = new ArchiveNotes { UserEditableNotes = notes }
            };
            saveToFileSystemElement.InputData.Add(archiveNotesWrapper);
        }

        /// <summary>
        /// Chooses the mode per client from the temp directory. Example: a client tagged "Mixer1"
        /// gets BlindSave when ProjectTempDir/Mixer1 exists, and FullSave otherwise.
        /// </summary>
        private void CreateClientSaveElements()
        {
            foreach (var proxyClient in ClientsToSave)
            {
                var createMode = Directory.Exists(Path.Combine(SystemFilePaths.ProjectTempDir, proxyClient.Details.TagName)) ? SaveRequestDataMode.BlindSave : SaveRequestDataMode.FullSave;
                clientSaveElements.Add(new SaveProxyClientWorkElement(this, "Save proxy client " + proxyClient.Details, proxyClient, createMode));
            }
        }

        private void CollectOutput(SaveProxyClientWorkElement element)
        {
            saveToFileSystemElement.InputData.AddRange(element.OutputData);
        }
    }
    /// <summary>
    /// Saves all clients into the temp directory and compresses that directory into the archive at
    /// archivePath.
    /// </summary>
    internal class SaveAllClientsZipWorkElement : SaveAllClientsWorkElement
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error);
        private readonly string archivePath;
        private readonly ZipWorkElement zipElement;

        public SaveAllClientsZipWorkElement(int id, string description,
            string archivePath, List<ProxyClient> clients) 
            : base(id, description, clients)
        {
            this.archivePath = archivePath;
            zipElement = new ZipWorkElement(
                this, "Zip saved data to archive",
                this.archivePath, SystemFilePaths.ProjectTempDir,
                ZipMode.Compress);
        }

        /// <summary>
        /// The zip comment is set only when IsLiveFamily is true; otherwise the archive is written
        /// without one.
        /// </summary>
        protected override void DoTheWork()
        {
            AddProjectNotes(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            if (Options.Options.IsLiveFamily)
            {
                zipElement.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
            }
            base.DoTheWork();
            // Runs after the temp directory is filled and before zipping, so the archive contains
            // the renamed directories.
            ConvertLegacyDirectoryNames();
            zipElement.Run();
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.OrderTreeNode();
        }
        /// <summary>
        /// Each of the four fixed directory names that exists directly under the temp directory is
        /// moved to the same name prefixed with "Remote". Example: FrontPanel1 becomes
        /// RemoteFrontPanel1. A failure on one name is logged at Error level and does not stop the
        /// others or the zip.
        /// </summary>
        private void ConvertLegacyDirectoryNames()
        {
            var directoryNames = new List<string> { "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2" };
            foreach (var directoryName in directoryNames)
            {
                try
                {
                    var legacyFullPath = Path.Combine(SystemFilePaths.ProjectTempDir, directoryName);
                    ((TraceSource)traceSource).TraceEvent(TraceEventType.Information, 0, "Checking for {0}", legacyFullPath);
                    if (Directory.Exists(legacyFullPath))
                    {
                        var newFullPath = Path.Combine(SystemFilePaths.ProjectTempDir, "Remote" + directoryName);
                        ((TraceSource)traceSource).TraceEvent(TraceEventType.Information, 0,
                            "Moving {0} to {1} because no matching proxy was found",
                            legacyFullPath, newFullPath);
                        Directory.Move(legacyFullPath, newFullPath);
                    }
                }
                catch (Exception ex)
                {
                    ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, "ConvertLegacyDirectoryNames threw {0}", ex);
                }
            }
        }
    }
    /// <summary>
    /// Writes every input item that implements IPerformsFileSystemOperations into the target
    /// directory.
    /// </summary>
    internal class SaveToFileSystemWorkElement : WorkElement
    {
        private readonly string targetDirectory;

        public SaveToFileSystemWorkElement(WorkElement parent, string targetDirectory,
            ThreadPriority? priority = null) :
            base(parent, "Save all client data to FS",
                priority)
        {
            this.targetDirectory = targetDirectory;
        }
        protected override void DoTheWork()
        {
            // Creates the directory first, so items can write into it on a first save or after the
            // temp directory was removed.
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            // Null entries and entries of other types fall through the as-cast and are skipped
            // without error.
            foreach (var workElementData in InputData)
            {
                (workElementData as IPerformsFileSystemOperations)?.SaveToFileSystem(targetDirectory);
            }
        }
    }

    /// <summary>
    /// Saves one client by sorting its items by modification status and running a bracketed
    /// sequence of client requests.
    /// </summary>
    internal class SaveProxyClientWorkElement : WorkElement
    {
        /// <summary>
        /// Items that are sent with the element's own saveMode.
        /// </summary>
        private readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();

        /// <summary>
        /// Items that are always sent with FullSave, whatever the element's mode.
        /// </summary>
        private readonly List<ProjectItemStatusData> itemsToFullSave = new List<ProjectItemStatusData>();

        /// <summary>
        /// Item files removed from the temp directory before any queued request runs.
        /// </summary>
        private readonly List<ProjectItemFileData> filesToDelete = new List<ProjectItemFileData>();

        private readonly List<WorkElement> workElements = new List<WorkElement>();

        private readonly ProxyClient proxyClient;

        private readonly SaveRequestDataMode saveMode;
        private readonly string tempDirectory;

        private IEnumerable<ProjectItemStatusData> itemStatuses;

        public SaveProxyClientWorkElement(WorkElement parent, string description,
            ProxyClient proxyClient, SaveRequestDataMode saveMode) :
            base(parent, description)
        {
            this.proxyClient = proxyClient;
            this.saveMode = saveMode;
            tempDirectory = SystemFilePaths.ProjectTempDir;
        }
        /// <summary>
        /// Request order: SaveStart callback, StartModifying, normal saves, full saves, SaveEnd
        /// callback, Shutdown. SortItems runs its status query immediately, and DeleteRemovedFiles
        /// deletes immediately. Both happen while the list is being built, so before the SaveStart
        /// callback runs.
        /// </summary>
        protected override void DoTheWork()
        {
            workElements.Add(new DomainSerializerEditorSerializer(this, CallbackOpType.SaveStart, proxyClient.Details));
            workElements.Add(new ClientWorkElement(this, proxyClient, new CommandModeWorkRequest(proxyClient.Details.TagName, CommandMode.StartModifying)));
            SortItems();
            AddSaveElements();
            AddFullSaveElements();
            DeleteRemovedFiles();
            workElements.Add(new DomainSerializerEditorSerializer(this, CallbackOpType.SaveEnd, proxyClient.Details));
            workElements.Add(new ClientWorkElement(this, proxyClient, new CommandModeWorkRequest(proxyClient.Details.TagName, CommandMode.Shutdown)));

            foreach (var workElement in workElements)
            {
                workElement.Run();
                // Every output of every child, including the command and callback elements, is
                // passed through the as-cast into OutputData. Only BinaryProjectItemData is
                // expected to be written later.
                foreach (var workElementData in workElement.OutputData)
                {
                    var binaryProjectItemData = workElementData as BinaryProjectItemData;
                    OutputData.Add(binaryProjectItemData);
                }
                // Each child's user description is logged in the order the children ran.
                FeedbackData.Add(new WorkElementStringData { StringData = workElement.Info.UserDescription });
            }
        }
        private void AddSaveElements()
        {
            foreach (var projectItemStatusData in itemsToSave)
            {
                var clientWorkElement = new ClientWorkElement(this, proxyClient, new SaveWorkRequest(projectItemStatusData.ItemName, proxyClient.Details.TagName, saveMode));
                workElements.Add(clientWorkElement);
            }
        }

        private void AddFullSaveElements()
        {
            foreach (var projectItemStatusData in itemsToFullSave)
            {
                var clientWorkElement = new ClientWorkElement(this, proxyClient, new SaveWorkRequest(projectItemStatusData.ItemName, proxyClient.Details.TagName, SaveRequestDataMode.FullSave));
                workElements.Add(clientWorkElement);
            }
        }
        /// <summary>
        /// Each deletion is logged with the full path it had in the temp directory.
        /// </summary>
        private void DeleteRemovedFiles()
        {
            foreach (var projectItemFileData in filesToDelete)
            {
                projectItemFileData.DeleteInFileSystem(tempDirectory);
                FeedbackData.Add(new FileModificationLogData
                {
                    ModificationType = FileModificationType.DeletionInTempDir,
                    ModificationTime = DateTime.Now,
                    FsPath = projectItemFileData.GetFullPath(tempDirectory)
                });
            }
        }

        /// <summary>
        /// The checks run in order. Deleted items are removed unless the mode is LoadedSave.
        /// Modified items, and items with no file in the temp directory, get a full save. Anything
        /// left goes to itemsToSave only if NeedsSave allows it. Example: under LoadedSave, a
        /// deleted item already in the temp directory reaches NeedsSave, which returns false, so it
        /// is left alone. If that item's file is missing, it is fully saved instead.
        /// </summary>
        private void SortItems()
        {
            itemStatuses = GetItemStatuses();

            foreach (var projectItemStatusData in itemStatuses)
            {
                var projectItemFileData = new ProjectItemFileData
                {
                    ClientTagName = proxyClient.Details.TagName,
                    ItemFileName = projectItemStatusData.ItemName
                };
                var existsInBackupDir = projectItemFileData.ExistsInFileSystem(tempDirectory);
                if (projectItemStatusData.ModStatus == ModificationStatus.ItemDeleted && saveMode != SaveRequestDataMode.LoadedSave)
                {
                    filesToDelete.Add(projectItemFileData);
                    continue;
                }
                if (projectItemStatusData.ModStatus == ModificationStatus.ItemModified || !existsInBackupDir)
                {
                    itemsToFullSave.Add(projectItemStatusData);
                    continue;
                }
                if (NeedsSave(projectItemStatusData))
                {
                    itemsToSave.Add(projectItemStatusData);
                }
            }
        }

        /// <summary>
        /// LoadedSave asks the client only for associated files, and the other modes ask for all
        /// items. The request runs at once, and OfType drops outputs that are not status records.
        /// </summary>
        private IEnumerable<ProjectItemStatusData> GetItemStatuses()
        {
            var itemsGetMode = saveMode == SaveRequestDataMode.LoadedSave ? ItemsGetMode.AssociatedFiles : ItemsGetMode.AllItems;
            var clientWorkElement = new ClientWorkElement(this, proxyClient, new GetItemsStatusWorkRequest(proxyClient.Details.TagName, itemsGetMode));
            clientWorkElement.Run();
            return clientWorkElement.OutputData.OfType<ProjectItemStatusData>();
        }

        /// <summary>
        /// In BlindSave, an unchanged item whose file already exists is re-saved only when its
        /// status is ItemOriginalToProxy. In the other modes, any item that is not deleted is
        /// saved.
        /// </summary>
        private bool NeedsSave(ProjectItemStatusData itemStatus)
        {
            if (saveMode == SaveRequestDataMode.BlindSave)
            {
                return itemStatus.ModStatus == ModificationStatus.ItemOriginalToProxy;
            }

            return itemStatus.ModStatus != ModificationStatus.ItemDeleted;
        }
    }
    /// <summary>
    /// Clears all items of one client, either as a backup-style clear that waits for async tasks or
    /// as a plain delete-all.
    /// </summary>
    internal class ClearClientWorkElement : ToolboxFactoryEditorSerializer
    {
        private readonly ClearWaitBehaviour waitBehaviour;

        public ClearClientWorkElement(WorkElement parent, string description,
            ProxyClient proxyClient, ClearWaitBehaviour waitBehaviour) :
            base(parent, description, proxyClient)
        {
            this.waitBehaviour = waitBehaviour;
        }
        /// <summary>
        /// All elements are built before any runs, so the item statuses come from ReduceQueue
        /// before the Startup command executes.
        /// </summary>
        protected override void DoTheWork()
        {
            foreach (var workElement in CreateWorkElements())
            {
                workElement.Run();
                FeedbackData.Add(new WorkElementStringData { StringData = workElement.Info.UserDescription });
            }
        }
        /// <summary>
        /// Sequence: start callback, Startup, one clear request per status, end callback, Shutdown.
        /// When waiting for async tasks, interactive GC mode is set right after Startup. After the
        /// end callback come the AllocateContext elements and a switch to low-latency GC mode, both
        /// before Shutdown.
        /// </summary>
        private IEnumerable<WorkElement> CreateWorkElements()
        {
            var workElements = new List<WorkElement>();

            var isBackup = waitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks;
            var callbackOp = isBackup ? CallbackOpType.BackupStart : CallbackOpType.DeleteAllStart;
            workElements.Add(new DomainSerializerEditorSerializer(this, callbackOp, Proxy.Details));
            workElements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Startup)));
            if (isBackup)
            {
                workElements.Add(new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName)));
            }
            var itemStatuses = ReduceQueue();
            itemStatuses.Reverse();
            workElements.AddRange(CreateClearElements(itemStatuses));
            callbackOp = isBackup ? CallbackOpType.BackupEnd : CallbackOpType.DeleteAllEnd;
            workElements.Add(new DomainSerializerEditorSerializer(this, callbackOp, Proxy.Details));
            if (isBackup)
            {
                workElements.AddRange(AllocateContext(itemStatuses));
                workElements.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            }
            workElements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName,
                CommandMode.Shutdown)));
            return workElements;
        }

        /// <summary>
        /// ToList makes sure each clear element is created once, in the order of the statuses
        /// passed in.
        /// </summary>
        private IEnumerable<ClientWorkElement> CreateClearElements(IEnumerable<ProjectItemStatusData> itemStatuses)
        {
            return itemStatuses.Select(CreateClearElement).ToList();
        }

        private ClientWorkElement CreateClearElement(ProjectItemStatusData itemStatus)
        {
            return new ClientWorkElement(this, Proxy, new ClearWorkRequest(itemStatus.ItemName, Proxy.Details.TagName));
        }
    }
}
