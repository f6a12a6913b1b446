/*
 * Saves the project data of a set of proxy clients into the project temp directory, optionally
 * zips it into an archive, and runs the ordered steps that clear a client's items. The base saver
 * builds one per-client saver, a metadata step and a file-system writer at construction; its run
 * executes every client saver, feeds their output and the metadata output into the writer, writes,
 * then logs the saved client names. Each per-client saver asks the client for item statuses and
 * sorts them into deletions, forced saves and ordinary saves, between start/end callbacks and
 * command-mode switches. The archive subclass adds project notes before the base run, renames
 * legacy directories after it, then zips the temp directory.
 */
using Project;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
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
    /// Super class for save operations. Directory manager does some required saving and then tells the super class to do
    /// its thing. The super class removes redundant files from the temp dir.
    /// </summary>
    abstract class StreamContextDirectoryManager : WorkElement
    {
        /// <summary>
        /// Builds file metadata for the clients given to the constructor; its output is appended to
        /// the writer's input after all client savers have run.
        /// </summary>
        private readonly WorkElement metadataManager;

        private readonly List<ViewServiceDirectoryManager> clientSaveManagers = new List<ViewServiceDirectoryManager>();

        /// <summary>
        /// Runs last and receives every piece of data to write: client saver output, metadata
        /// output and any published notes.
        /// </summary>
        private readonly WorkElement fileSystemManager;
        private List<ProxyClient> clientsToSave;

        protected StreamContextDirectoryManager(int id, string description, List<ProxyClient> clients, ThreadPriority? priority = null)
            : base(id, description, priority)
        {
            // Assigned first because both the per-client savers and the metadata step read
            // ClientsToSave; a null list would fail there.
            ClientsToSave = clients;
            CreateClientSaveManagers();
            metadataManager = new TemplateSerializerDirectoryManager(this, "Create file metadata for save",
                SystemFilePaths.ProjectTempDir, ClientsToSave.Select(client => client.Details).ToList());
            fileSystemManager = new DatabaseSerializerDirectoryManager(this, SystemFilePaths.ProjectTempDir,
                priority);
        }

        /// <summary>
        ///     Clients to save data for.
        /// </summary>
        public List<ProxyClient> ClientsToSave
        {
            get => clientsToSave;

            // Assigning after construction does not rebuild the per-client savers or the metadata
            // client list, which came from the constructor's list; only the names logged at the
            // end of DoTheWork read the new value.
            set => clientsToSave = value;
        }

        protected override void DoTheWork()
        {
            // Every client saver finishes before any output is collected, so the writer receives
            // all client data in client order, followed by the metadata.
            clientSaveManagers.ForEach(manager => manager.Run());
            clientSaveManagers.ForEach(CollectOutput);
            metadataManager.Run();
            fileSystemManager.InputData.AddRange(metadataManager.OutputData);
            // The writer runs only after both inputs are added; anything added to its InputData
            // later in this run is not written.
            fileSystemManager.Run();

            var names = ClientsToSave.Select(client => client.Details.TagName).ToList();
            FeedbackData.Add(new ClientModificationLogData
            {
                ModificationType = Modification.Save,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = names
            });
        }

        /// <summary>
        ///     Passes 'notes' as a WorkElementData to the first sub manager that needs data anyway. Used to put a
        ///     comment into a zip archive or notes into a single project file.
        /// </summary>
        /// <param name="notes">The data to be attached to the show.</param>
        protected void PublishBookmark(string notes)
        {
            var wrapper = new ArchiveNotesWrapper { Notes = new ArchiveNotes { UserEditableNotes = notes } };
            // Must be called before base.DoTheWork, because the writer consumes its InputData only
            // once during that run.
            fileSystemManager.InputData.Add(wrapper);
        }

        private void CreateClientSaveManagers()
        {
            foreach (var client in ClientsToSave)
            {
                // A client that already has a directory in the temp dir gets SaveNewAndModified,
                // otherwise SaveModified. Example: with temp/ClientA present, ClientA's ordinary
                // saves include only items whose status is NewInSave.
                var saveMode = Directory.Exists(Path.Combine(SystemFilePaths.ProjectTempDir, client.Details.TagName))
                    ? SaveRequestDataMode.SaveNewAndModified
                    : SaveRequestDataMode.SaveModified;
                clientSaveManagers.Add(new ViewServiceDirectoryManager(this, "Save proxy client " + client.Details,
                    client, saveMode));
            }
        }

        private void CollectOutput(ViewServiceDirectoryManager manager)
        {
            fileSystemManager.InputData.AddRange(manager.OutputData);
        }
    }

    class TreeNodeTokenDirectoryManager : StreamContextDirectoryManager
    {
        /// <summary>
        /// With the switch at Error, only the caught exceptions below are emitted; the Information
        /// events are filtered out.
        /// </summary>
        static readonly SeverityTraceSource
        Trace = new SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error);

        private readonly string archivePath;
        private readonly ZipWorkElement zipElement;

        public TreeNodeTokenDirectoryManager(int id, string description, string archivePath,
            List<ProxyClient> clients)
            : base(id, description, clients)
        {
            this.archivePath = archivePath;
            zipElement = new ZipWorkElement(this, "Zip saved data to archive", this.archivePath,
                SystemFilePaths.ProjectTempDir, ZipMode.Compress);
        }

        protected override void DoTheWork()
        {
            PublishBookmark(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);

            // The archive comment is set only for the Live family; otherwise the zip step gets no
            // comment from here.
            if (Options.Options.IsLiveFamily)
            {
                zipElement.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
            }

            base.DoTheWork();
            // Renaming happens after the data is written and before zipping, so the archive holds
            // the new directory names.
            ConvertLegacyDirectoryNames();

            zipElement.Run();

            // Runs only after the zip step has completed.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.PublishPartition();
        }

        private void ConvertLegacyDirectoryNames()
        {
            // Each existing directory is renamed by adding the prefix "Remote", for example
            // FrontPanel1 becomes RemoteFrontPanel1.
            string[] legacyNames = { "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2" };

            foreach (var path in legacyNames)
            {
                try
                {
                    var oldPath = Path.Combine(SystemFilePaths.ProjectTempDir, path);
                    Trace.TraceEvent(TraceEventType.Information, 0, "Checking for {0}", oldPath);
                    if (Directory.Exists(oldPath))
                    {
                        var newPath = Path.Combine(SystemFilePaths.ProjectTempDir, "Remote" + path);
                        Trace.TraceEvent(TraceEventType.Information, 0, "Moving {0} to {1} because no matching proxy was found",
                            oldPath, newPath);
                        // Directory.Move throws if the target already exists; that lands in the
                        // catch below and the remaining renames go on.
                        Directory.Move(oldPath, newPath);
                    }
                }
                catch (Exception exception)
                {
                    // Failures are logged per name and do not stop the remaining names or the zip
                    // that follows.
                    Trace.TraceEvent(TraceEventType.Error, 0, "ConvertLegacyDirectoryNames threw {0}",
                        exception);
                }
            }
        }
    }

    /// <summary>
    /// Writes its input data into one directory, creating the directory first if it is missing.
    /// </summary>
    class DatabaseSerializerDirectoryManager : WorkElement
    {
        private readonly string directory;

        public DatabaseSerializerDirectoryManager(WorkElement parent, string directory, ThreadPriority? priority = null) : base(
            parent, "Save all client data to FS", priority)
        {
            this.directory = directory;
        }

        protected override void DoTheWork()
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Only items that implement IPerformsFileSystemOperations write anything; other and
            // null items are skipped without error.
            foreach (var data in InputData)
            {
                (data as IPerformsFileSystemOperations)?.SaveToFileSystem(directory);
            }
        }
    }

    class ViewServiceDirectoryManager : WorkElement
    {
        private readonly ProxyClient client;
        private readonly SaveRequestDataMode saveMode;
        /// <summary>
        /// Items that are saved with the manager's own saveMode.
        /// </summary>
        private readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();
        /// <summary>
        /// Items that are always saved with SaveModified, whatever the manager's mode.
        /// </summary>
        private readonly List<ProjectItemStatusData> itemsToForceSave = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemFileData> filesToDelete = new List<ProjectItemFileData>();

        private readonly List<WorkElement> workElements = new List<WorkElement>();
        private readonly string tempDirectory;
        private IEnumerable<ProjectItemStatusData> itemStatuses;

        public ViewServiceDirectoryManager(WorkElement parent, string description, ProxyClient client,
            SaveRequestDataMode saveMode) : base(parent, description)
        {
            this.client = client;
            this.saveMode = saveMode;

            tempDirectory = SystemFilePaths.ProjectTempDir;
        }

        /// <summary>
        /// SortItems queries the client, and DeleteObsoleteFiles deletes files, immediately while
        /// the list is being built, so both happen before the queued SaveStart callback and
        /// command-mode switch run.
        /// </summary>
        protected override void DoTheWork()
        {
            workElements.Add(new EditorHelperDirectoryManager(this, CallbackOpType.SaveStart, client.Details));
            workElements.Add(new ClientWorkElement(
                this, client,
                new CommandModeWorkRequest(client.Details.TagName, CommandMode.SavingClientData)));

            SortItems();
            AddSaveRequests();
            AddForcedSaveRequests();
            DeleteObsoleteFiles();

            workElements.Add(new EditorHelperDirectoryManager(this, CallbackOpType.SaveEnd, client.Details));
            workElements.Add(new ClientWorkElement(this, client, new CommandModeWorkRequest(client.Details.TagName,
                CommandMode.ServicingCommands)));

            // Elements run strictly in list order: start callback, SavingClientData mode, saves,
            // forced saves, end callback, then back to ServicingCommands.
            foreach (var workElement in workElements)
            {
                workElement.Run();
                foreach (var workElementData in workElement.OutputData)
                {
                    var binaryProjectItemData = workElementData as BinaryProjectItemData;
                    // Each output item is added as the result of the BinaryProjectItemData cast;
                    // the parent collects this OutputData into its writer.
                    OutputData.Add(binaryProjectItemData);
                }

                FeedbackData.Add(new WorkElementStringData { StringData = workElement.Info.UserDescription });
            }
        }

        private void AddSaveRequests()
        {
            foreach (var target in itemsToSave)
            {
                var saveWorkElement = new ClientWorkElement(
                    this,
                    client,
                    new SaveWorkRequest(target.ItemName, client.Details.TagName, saveMode));
                workElements.Add(saveWorkElement);
            }
        }

        private void AddForcedSaveRequests()
        {
            foreach (var target in itemsToForceSave)
            {
                var saveWorkElement = new ClientWorkElement(
                    this,
                    client,
                    new SaveWorkRequest(target.ItemName, client.Details.TagName, SaveRequestDataMode.SaveModified));
                workElements.Add(saveWorkElement);
            }
        }

        private void DeleteObsoleteFiles()
        {
            foreach (var file in filesToDelete)
            {
                file.DeleteInFileSystem(tempDirectory);
                FeedbackData.Add(new FileModificationLogData
                {
                    ModificationType = FileModificationType.DeletionInTempDir,
                    ModificationTime = DateTime.Now,
                    FsPath = file.GetFullPath(tempDirectory)
                });
            }
        }

        /// <summary>
        /// Each status lands in at most one list, tested in order. Example: an InClient item in a
        /// mode other than SaveAll has its temp file deleted; a SessionOnly item, or any remaining
        /// item with no temp file, is force-saved; otherwise NeedsSaving decides.
        /// </summary>
        private void SortItems()
        {
            itemStatuses = GetItemStatuses();

            foreach (var target in itemStatuses)
            {
                var localPath = new ProjectItemFileData
                {
                    ClientTagName = client.Details.TagName,
                    ItemFileName = target.ItemName
                };
                var fileOnDisk = localPath.ExistsInFileSystem(tempDirectory);

                // In SaveAll mode an InClient item skips deletion and goes on to the forced-save
                // and NeedsSaving tests.
                if (target.ModStatus == ModificationStatus.InClient && saveMode != SaveRequestDataMode.SaveAll)
                {
                    // Remove file from temp directory if this item is unique in the client
                    filesToDelete.Add(localPath);
                }
                else if (target.ModStatus == ModificationStatus.SessionOnly || !fileOnDisk)
                {
                    // Session only objects will always get saved
                    itemsToForceSave.Add(target);
                }
                else if (NeedsSaving(target))
                {
                    itemsToSave.Add(target);
                }
            }
        }

        private IEnumerable<ProjectItemStatusData> GetItemStatuses()
        {
            // SaveAll requests AllItems from the client; every other mode requests
            // OnlyInClientItems.
            var getMode = saveMode == SaveRequestDataMode.SaveAll
                ? ItemsGetMode.AllItems
                : ItemsGetMode.OnlyInClientItems;
            var statusElement =
                new ClientWorkElement(this, client, new GetItemsStatusWorkRequest(client.Details.TagName, getMode));
            statusElement.Run();
            // The result is filtered from the status element's output and enumerated once by
            // SortItems.
            return statusElement.OutputData.OfType<ProjectItemStatusData>();
        }

        private bool NeedsSaving(ProjectItemStatusData item)
        {
            // In SaveNewAndModified only NewInSave items qualify; in any other mode every status
            // except InClient does. Example: a NewInSave item qualifies in both modes, whereas an
            // InClient item in SaveAll mode qualifies in neither.
            return saveMode == SaveRequestDataMode.SaveNewAndModified ? item.ModStatus == ModificationStatus.NewInSave : item.ModStatus != ModificationStatus.InClient;
        }
    }

    class BookmarkLoaderDirectoryManager : XmlFileAttributeDirectoryManager
    {
        private readonly ClearWaitBehaviour waitBehaviour;

        public BookmarkLoaderDirectoryManager(WorkElement parent, string description, ProxyClient proxy,
            ClearWaitBehaviour waitBehaviour) : base(
            parent, description, proxy)
        {
            this.waitBehaviour = waitBehaviour;
        }

        protected override void DoTheWork()
        {
            // Runs the steps in the order CreateWorkElements returns them and records each step's
            // description as feedback.
            foreach (var element in CreateWorkElements())
            {
                element.Run();
                FeedbackData.Add(new WorkElementStringData { StringData = element.Info.UserDescription });
            }
        }

        private IEnumerable<WorkElement> CreateWorkElements()
        {
            var elements = new List<WorkElement>();
            // WaitForAsyncTasks selects the Load callbacks and the GC mode switches; any other
            // value uses the Other callbacks and leaves the GC mode alone.
            var waitForTasks = waitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks;
            var opType = waitForTasks ? CallbackOpType.LoadStart : CallbackOpType.OtherStart;

            elements.Add(new EditorHelperDirectoryManager(this, opType, Proxy.Details));
            elements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.LoadingClientData)));

            if (waitForTasks)
            {
                // The interactive GC mode is set before the clears, and the low-latency mode is
                // restored only after the end callback and the detach steps.
                elements.Add(new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName)));
            }

            var items = FindFile();
            items.Reverse();
            elements.AddRange(CreateClearElements(items));
            opType = waitForTasks ? CallbackOpType.LoadEnd : CallbackOpType.OtherEnd;
            elements.Add(new EditorHelperDirectoryManager(this, opType, Proxy.Details));

            if (waitForTasks)
            {
                // The same items that were cleared are passed to DetachFile, which runs after the
                // end callback.
                elements.AddRange(DetachFile(items));
                elements.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            }

            // The client is always returned to ServicingCommands as the final step, in both wait
            // modes.
            elements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.ServicingCommands)));

            return elements;
        }

        private IEnumerable<ClientWorkElement> CreateClearElements(IEnumerable<ProjectItemStatusData> items)
        {
            // ToList creates every clear element at once, in item order, before any of them runs.
            return items.Select(CreateClearElement).ToList();
        }

        private ClientWorkElement CreateClearElement(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy,
                new ClearWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }
}
