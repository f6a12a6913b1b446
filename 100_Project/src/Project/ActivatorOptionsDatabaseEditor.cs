/*
 * Saves proxy clients' project data into the project temp directory, packs that directory into an
 * archive in the packaging subclass, and runs a clear or close sequence for one proxy. Each class
 * is a WorkElement whose DoTheWork builds or runs child work elements in a fixed order. Their
 * OutputData is handed on as the InputData of the next element. For a save, each client's element
 * brackets its item-save requests between Standby and Normal command modes. Their outputs, then
 * generated metadata, go to an element that writes every input able to save itself into
 * SystemFilePaths.ProjectTempDir, the directory all these classes share.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Base for a save of several proxy clients: one save element per client, one metadata element
    /// and one element that writes everything collected to the temp directory.
    /// </summary>
    abstract class ActivatorOptionsDatabaseEditor : WorkElement
    {
        /// <summary>
        /// Collects InputData from the client saves, the metadata and SplitToolbox, and writes it
        /// to disk last in DoTheWork.
        /// </summary>
        readonly WorkElement saveToFileSystemElement;
        readonly WorkElement metadataElement;
        private List<ProxyClient> clientsToSave;
        /// <summary>
        /// Filled once by the constructor, one entry per client in ClientsToSave at that time.
        /// </summary>
        readonly List<EmulatorCollectionDatabaseEditor> clientSaveElements 
            = new List<EmulatorCollectionDatabaseEditor>();

        /// <summary>
        /// ClientsToSave must be assigned before CreateClientSaveElements, which reads it. The
        /// metadata element gets a list of the clients' Details built at this point.
        /// </summary>
        protected ActivatorOptionsDatabaseEditor(int id, string description, List<ProxyClient> clients, 
            System.Threading.ThreadPriority? priority = null) : base(id, description, priority)
        {
            ClientsToSave = clients;
            CreateClientSaveElements();
            metadataElement = new ControlDesignerDatabaseEditor(this, "Create file metadata for save", 
                SystemFilePaths.ProjectTempDir, ClientsToSave.Select(client => client.Details).ToList());
            saveToFileSystemElement = new NetworkLoaderDatabaseEditor(this, SystemFilePaths.ProjectTempDir, priority);
        }

        /// <summary>
        /// Setting this later does not rebuild clientSaveElements, which the constructor built from
        /// the list given then. It does change the names logged at the end of DoTheWork.
        /// </summary>
        public List<ProxyClient> ClientsToSave
        {
            get { return clientsToSave; }
            set { clientsToSave = value; }
        }

        protected override void DoTheWork()
        {
            // All client saves finish before any output is collected, so the writer receives the
            // outputs grouped client by client in list order.
            clientSaveElements.ForEach(element => element.Run());
            clientSaveElements.ForEach(CollectClientOutput);
            metadataElement.Run();
            // Metadata output is appended after every client's output, so it follows the client
            // data in the writer's input.
            saveToFileSystemElement.InputData.AddRange(metadataElement.OutputData);
            saveToFileSystemElement.Run();
            // Logs one Save entry naming every client in ClientsToSave, built after the writer has
            // finished.
            var clientNameList = ClientsToSave.Select(client => client.Details.TagName).ToList();
            FeedbackData.Add(new ClientModificationLogData
            {
                ModificationType = Modification.Save,
                DataModificationTime = System.DateTime.Now,
                ModifiedClientNames = clientNameList
            });
        }

        /// <summary>
        /// Wraps the given text as user-editable archive notes and queues it for the writer. It
        /// must be called before DoTheWork runs the writer to be included.
        /// </summary>
        protected void SplitToolbox(string notes)
        {
            var notesWrapper = new ArchiveNotesWrapper
            {
                Notes = new ArchiveNotes
                {
                    UserEditableNotes = notes
                }
            };
            saveToFileSystemElement.InputData.Add(notesWrapper);
        }

        void CreateClientSaveElements()
        {
            foreach (ProxyClient client in ClientsToSave)
            {
                // A folder named after the client's TagName in the temp directory means an earlier
                // save exists, so only modified items are requested. For example, TagName "A" with
                // ProjectTempDir/A present gives OnlyModified, and no folder gives SaveAll.
                SaveRequestDataMode saveMode = System.IO.Directory.Exists(
                    System.IO.Path.Combine(SystemFilePaths.ProjectTempDir, client.Details.TagName))
                    ? SaveRequestDataMode.OnlyModified
                    : SaveRequestDataMode.SaveAll;
                clientSaveElements.Add(new EmulatorCollectionDatabaseEditor(
                    this, "Save proxy client " + client.Details, 
                    client, saveMode));
            }
        }

        /// <summary>
        /// Used as the ForEach callback to move one client element's OutputData into the writer's
        /// input.
        /// </summary>
        void CollectClientOutput(EmulatorCollectionDatabaseEditor element)
        {
            saveToFileSystemElement.InputData.AddRange(element.OutputData);
        }
    }

    /// <summary>
    /// Adds project notes, an optional zip comment, legacy folder renaming and zipping of the temp
    /// directory around the base save.
    /// </summary>
    class PackageEventArgsDatabaseEditor : ActivatorOptionsDatabaseEditor
    {
        readonly string archivePath;
        readonly ZipWorkElement zipElement;

        public PackageEventArgsDatabaseEditor(int id, string description, 
            string archivePath , 
            List<ProxyClient> clients)
            : base(id, description, clients)
        {
            this.archivePath = archivePath;
            // Built in the constructor, but it runs only in DoTheWork after the temp directory is
            // fully written.
            zipElement = new ZipWorkElement(
                this, "Zip saved data to archive", this.archivePath, SystemFilePaths.ProjectTempDir, ZipMode.Compress);
        }

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SaveAllClientsZipWorkElement", System.Diagnostics.SourceLevels.Error);

        protected override void DoTheWork()
        {
            // Notes are queued before base.DoTheWork, so they come ahead of the client data in the
            // writer's input.
            SplitToolbox(PRIRORA.UtilsLib.Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);

            // The comment is set only when the live-family option is on, before the zip element
            // runs.
            if (Options.Options.IsLiveFamily)
            {
                zipElement.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
            }

            base.DoTheWork();
            // Renaming happens after the files are written and before zipping, so the archive
            // holds the renamed folders.
            ConvertLegacyDirectoryNames();
            zipElement.Run();
            // Runs only after the zip element has returned.
            PRIRORA.UtilsLib.Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.CloneQueue();
        }

        /// <summary>
        /// Renames each listed folder found in the temp directory by prefixing "Remote", for
        /// example FrontPanel1 becomes RemoteFrontPanel1. Only whether the folder exists is
        /// checked.
        /// </summary>
        void ConvertLegacyDirectoryNames()
        {
            string[] legacyNames = new[] { "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2" };

            // A failed rename is logged and does not stop the save. Folders already moved stay
            // moved, and the rest are still tried.
            foreach (string oldName in legacyNames)
            {
                try
                {
                    string oldPath = System.IO.Path.Combine(SystemFilePaths.ProjectTempDir, oldName);
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Checking for {0}", oldPath);
                    if (System.IO.Directory.Exists(oldPath))
                    {
                        string newPath = System.IO.Path.Combine(SystemFilePaths.ProjectTempDir, string.Concat("Remote", oldName));
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                            "Moving {0} to {1} because no matching proxy was found", oldPath, newPath);
                        // Directory.Move throws if the target already exists. That lands in the
                        // catch below, and the loop goes on with the next name.
                        System.IO.Directory.Move(oldPath, newPath);
                    }
                }
                catch (System.Exception exception)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ConvertLegacyDirectoryNames threw {0}", exception);
                }
            }
        }
    }

    /// <summary>
    /// Writes each input item that implements IPerformsFileSystemOperations into the target
    /// directory, creating the directory first if needed.
    /// </summary>
    class NetworkLoaderDatabaseEditor : WorkElement
    {
        readonly string targetDirectory;

        public NetworkLoaderDatabaseEditor(WorkElement parent, string directory, 
            System.Threading.ThreadPriority? priority = null) : base(parent, "Save all client data to FS", priority)
        {
            this.targetDirectory = directory;
        }

        protected override void DoTheWork()
        {
            if (!System.IO.Directory.Exists(targetDirectory))
            {
                System.IO.Directory.CreateDirectory(targetDirectory);
            }
            // Inputs not implementing the interface are passed over without error or feedback.
            foreach (WorkElementData inputData in InputData)
            {
                var fileOperations = inputData as IPerformsFileSystemOperations;
                if (fileOperations != null)
                {
                    fileOperations.SaveToFileSystem(targetDirectory);
                }
                
            }
        }
    }

    /// <summary>
    /// Saves one proxy client: queries item status, sorts items into save, save-all and delete
    /// lists, then runs the queued requests in order.
    /// </summary>
    class EmulatorCollectionDatabaseEditor : WorkElement
    {
        /// <summary>
        /// Items to save with the element's saveMode.
        /// </summary>
        readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();
        /// <summary>
        /// Items to save with SaveAll whatever saveMode is, because they are new or have no file on
        /// disk.
        /// </summary>
        readonly List<ProjectItemStatusData> itemsToSaveAll = new List<ProjectItemStatusData>();
        /// <summary>
        /// Files whose item has foreign changes and are deleted from the temp directory.
        /// </summary>
        readonly List<ProjectItemFileData> filesToDelete = new List<ProjectItemFileData>();
        readonly List<WorkElement> workElements = new List<WorkElement>();
        readonly ProxyClient client;
        readonly SaveRequestDataMode saveMode;
        readonly string tempDirectory;
        IEnumerable<ProjectItemStatusData> itemStatuses;

        public EmulatorCollectionDatabaseEditor(WorkElement parent, string description, ProxyClient client, SaveRequestDataMode saveMode)
            : base(parent, description)
        {
            this.client = client;
            this.saveMode = saveMode;
            tempDirectory = SystemFilePaths.ProjectTempDir;
        }

        /// <summary>
        /// The queue order is SaveStart callback, Standby, mode saves, save-all saves, SaveEnd
        /// callback, then Normal. The status query in SortItems and the deletions in
        /// DeleteForeignFiles run at once, before any queued element, so both happen before
        /// SaveStart and Standby.
        /// </summary>
        protected override void DoTheWork()
        {
            workElements.Add(new QueueListDatabaseEditor(this, CallbackOpType.SaveStart, client.Details));
            workElements.Add(new ClientWorkElement(this, client, new CommandModeWorkRequest(client.Details.TagName, CommandMode.Standby)));
            SortItems();
            AddSaveElements();
            AddSaveAllElements();
            DeleteForeignFiles();
            workElements.Add(new QueueListDatabaseEditor(this, CallbackOpType.SaveEnd, client.Details));
            workElements.Add(new ClientWorkElement(this, client, new CommandModeWorkRequest(client.Details.TagName, CommandMode.Normal)));

            // Elements run one at a time in queue order. Each one's description is added to
            // feedback after it runs.
            foreach (WorkElement item in workElements)
            {
                item.Run();

                foreach (var outputData in item.OutputData)
                {
                    // Each output item is cast to BinaryProjectItemData before being passed on in
                    // this element's OutputData.
                    var binaryData = outputData as BinaryProjectItemData;
                    OutputData.Add(binaryData);
                }

                FeedbackData.Add(new WorkElementStringData
                {
                    StringData = item.Info.UserDescription
                });
            }
        }

        void AddSaveElements()
        {
            foreach (ProjectItemStatusData item in itemsToSave)
            {
                var saveElement = new ClientWorkElement(this, client,
                    new SaveWorkRequest(item.ItemName, client.Details.TagName, saveMode));
                workElements.Add(saveElement);
            }
        }

        void AddSaveAllElements()
        {
            foreach (ProjectItemStatusData item in itemsToSaveAll)
            {
                var saveElement = new ClientWorkElement(this, client,
                    new SaveWorkRequest(item.ItemName, client.Details.TagName, SaveRequestDataMode.SaveAll));
                workElements.Add(saveElement);
            }
        }

        /// <summary>
        /// Deletes immediately and logs each deletion with the file's full path under the temp
        /// directory.
        /// </summary>
        void DeleteForeignFiles()
        {
            foreach (ProjectItemFileData fileData in filesToDelete)
            {
                fileData.DeleteInFileSystem(tempDirectory);
                var deletionLog = new FileModificationLogData
                {
                    ModificationType = FileModificationType.DeletionInTempDir,
                    ModificationTime = System.DateTime.Now,
                    FsPath = fileData.GetFullPath(tempDirectory)
                };
                FeedbackData.Add(deletionLog);
            }
        }

        /// <summary>
        /// Branch order matters. A ForeignChanges item is deleted unless saveMode is Overwrite.
        /// Otherwise a New item, or one with no file on disk, is saved in full. Anything left goes
        /// through ShouldSave. In Overwrite, a ForeignChanges item whose file exists reaches
        /// ShouldSave, which returns false, so it is neither saved nor deleted.
        /// </summary>
        void SortItems()
        {
            itemStatuses = GetItemsStatus();

            foreach (ProjectItemStatusData item in itemStatuses)
            {
                var fileData = new ProjectItemFileData
                {
                    ClientTagName = client.Details.TagName,
                    ItemFileName = item.ItemName
                };

                bool existsInFileSystem = fileData.ExistsInFileSystem(tempDirectory);
                if (item.ModStatus == ModificationStatus.ForeignChanges &&
                    saveMode != SaveRequestDataMode.Overwrite)
                {
                    filesToDelete.Add(fileData);
                }
                else if (item.ModStatus == ModificationStatus.New || !existsInFileSystem)
                {
                    itemsToSaveAll.Add(item);
                }
                else if (ShouldSave(item))
                {
                    itemsToSave.Add(item);
                }
            }
        }

        IEnumerable<ProjectItemStatusData> GetItemsStatus()
        {
            // Overwrite asks for every item, and other modes ask only for modified and foreign
            // ones. ActivatorOptionsDatabaseEditor passes only OnlyModified or SaveAll.
            ItemsGetMode getMode = (saveMode == SaveRequestDataMode.Overwrite
                ? ItemsGetMode.All
                : ItemsGetMode.ModifiedAndForeign);
            var statusElement = new ClientWorkElement(this, client, new GetItemsStatusWorkRequest(client.Details.TagName, getMode));
            statusElement.Run();

            // Only ProjectItemStatusData outputs are kept. The sequence is enumerated lazily over
            // the status element's OutputData.
            return statusElement.OutputData.OfType<ProjectItemStatusData>();
        }

        /// <summary>
        /// OnlyModified saves only Modified items. Any other mode saves every item except
        /// ForeignChanges. For example, with SaveAll, both Modified and Unchanged-status items
        /// qualify.
        /// </summary>
        bool ShouldSave(ProjectItemStatusData item)
        {
            return saveMode == SaveRequestDataMode.OnlyModified
                ? (item.ModStatus == ModificationStatus.Modified)
                : (item.ModStatus != ModificationStatus.ForeignChanges);
        }
    }

    /// <summary>
    /// Clears or closes every item on one proxy, bracketed by callbacks and command modes chosen by
    /// clearWaitBehaviour.
    /// </summary>
    class GroupQueueDatabaseEditor : ServerFactoryDatabaseEditor
    {
        readonly ClearWaitBehaviour clearWaitBehaviour;

        public GroupQueueDatabaseEditor(WorkElement parent, string description, ProxyClient proxy, ClearWaitBehaviour clearWaitBehaviour)
            : base(parent, description, proxy)
        {
            this.clearWaitBehaviour = clearWaitBehaviour;
        }

        protected override void DoTheWork()
        {
            foreach (var item in CreateWorkElements())
            {
                item.Run();

                FeedbackData.Add(new WorkElementStringData
                {
                    StringData = item.Info.UserDescription
                });
            }
        }

        /// <summary>
        /// The whole queue, including the FreeDevice call, is built before any element runs.
        /// WaitForAsyncTasks uses the ClearAll callbacks and adds GC-mode switches and the
        /// JoinToolbox elements. Any other value uses the CloseAll callbacks without them. Both
        /// orders end by restoring Normal command mode.
        /// </summary>
        IEnumerable<WorkElement> CreateWorkElements()
        {
            List<WorkElement> queue = new List<WorkElement>();
            bool waitForAsyncTasks = clearWaitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks;
            var callbackOp = waitForAsyncTasks ? CallbackOpType.ClearAllStart : CallbackOpType.CloseAllStart;
            queue.Add(new QueueListDatabaseEditor(this, callbackOp, Proxy.Details));
            queue.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Clean)));

            if (waitForAsyncTasks)
            {
                queue.Add(new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName)));
            }

            List<ProjectItemStatusData> items = FreeDevice();
            // List.Reverse works in place, so the items are cleared in reverse of FreeDevice's
            // order, and JoinToolbox later gets the same reversed list.
            items.Reverse();
            queue.AddRange(CreateClearElements(items));
            callbackOp = waitForAsyncTasks ? CallbackOpType.ClearAllEnd : CallbackOpType.CloseAllEnd;
            queue.Add(new QueueListDatabaseEditor(this, callbackOp, Proxy.Details));


            if (waitForAsyncTasks)
            {
                // Added after the end callback, between it and the switch to low-latency GC mode.
                queue.AddRange(JoinToolbox(items));
                queue.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            }

            queue.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Normal)));
            return queue;
        }

        IEnumerable<ClientWorkElement> CreateClearElements(IEnumerable<ProjectItemStatusData> items)
        {
            // ToList builds all clear requests now, in the order of the list passed in.
            return items.Select(CreateClearElement).ToList();
        }

        ClientWorkElement CreateClearElement(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy, new ClearWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }
}
