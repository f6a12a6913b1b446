/*
 * Builds a tree of work elements that saves proxy clients' data into the folder at
 * Utils.PaneTokenStubLoader.DetachDrive, optionally followed by a background copy or a zip
 * archive. FileDesignerRegistryTree first calls OrderIcon on one ProjectSetRegistryTree per
 * client. Each of those asks its client for item statuses and then sends save, add and stop
 * requests through ImageSettingsRegistryTree. Their OutputData, followed by the metadata built by
 * WindowEventArgsRegistryTree, is pooled as input for a TemplateProviderRegistryTree, which writes
 * the file items to disk. Subclasses queue notes before the base run and copy or zip after it, and
 * the last two classes assemble main and recovery elements for checking and clearing clients.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Completes the client list for a save and produces the folder's metadata as two output items,
    /// which are also reported as feedback.
    /// </summary>
    class WindowEventArgsRegistryTree : MenuItemQueueRegistryTree
    {
        #region Private Members

        /// <summary>
        /// Folder the metadata describes; it goes into FullPathOnDisk and into the ProjectInfo of
        /// the second output item.
        /// </summary>
        private readonly string savePath;
        /// <summary>
        /// The caller's list is held by reference, so CollectClients grows that same list object
        /// and any other holder of it sees the added clients.
        /// </summary>
        private List<ProxyClientDetails> clientsToSave;
        /// <summary>
        /// Stays null until UncheckReference has run CreateMetadata.
        /// </summary>
        private ProjectMetadata createdMetadata;

        #endregion

        public WindowEventArgsRegistryTree(MenuItemQueueRegistryTree parent, string description, string path, List<ProxyClientDetails> clients)
            : base(parent, description)
        {
            savePath = path;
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
        /// Clients are collected first so the list is complete when the metadata and its output
        /// items are built from it.
        /// </summary>
        protected override void UncheckReference()
        {
            CollectClients();
            CreateMetadata(savePath);
        }

        private void CreateMetadata(string path)
        {
            //
            // Create metadata for the save folder.
            //
            Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            // Model and sample rate are read from the live system state when the element runs, not
            // when it is constructed.
            SampleRate sampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();

            // SavedClients refers to the same list as ClientsToSave, and LastSavedTime is local
            // time from DateTime.Now.
            CreatedMetadata = new ProjectMetadata(model, sampleRate)
            {
                MajorVersion = 5,
                MinorVersion = 0,
                FullPathOnDisk = path,
                SavedClients = ClientsToSave,
                LastSavedTime = DateTime.Now,
                SystemSoftwareVersionsStr = Singleton<NodeRegistryTree>.Instance.SoftwareVersion
            };

            //
            // Create the work elements and merge the results
            //
            SolutionFactoryRegistryTree fileWithRequestedFormat = new SolutionFactoryRegistryTree
            {
                Metadata = CreatedMetadata
            };

            ServerHelperRegistryTree finalShowFileInfoWorkElement = new ServerHelperRegistryTree
            {
                Metadata = new ProjectInfo(path)
            };

            // Both items go to OutputData, which the parent FileDesignerRegistryTree appends to
            // the file-system element's input, and also to FeedbackData.
            OutputData.Add(fileWithRequestedFormat);
            OutputData.Add(finalShowFileInfoWorkElement);

            FeedbackData.Add(fileWithRequestedFormat);
            FeedbackData.Add(finalShowFileInfoWorkElement);
        }

        /// <summary>
        /// Merges clients from the server state and from the open show's metadata into
        /// ClientsToSave, matching by TagName. Entries already in the list win, so a client the
        /// caller passed in is never replaced by a later copy with the same tag.
        /// </summary>
        private void CollectClients()
        {
            //
            // First, add the known good clients to the list of clients to be saved because they aren't in
            // the list yet.
            //
            List<ProxyClientDetails> currentLocalClients = Singleton<NodeRegistryTree>.Instance.Server.State.CheckMenuItem();

            foreach (ProxyClientDetails client in currentLocalClients)
            {
                // The check runs against the growing list, so if the source holds two entries
                // tagged A, only the first is added.
                if (!ClientsToSave.Exists(saved => saved.TagName == client.TagName))
                {
                    ClientsToSave.Add(client);
                }
            }

            //
            // Also bring over clients from the currently open show if Project doesn't know about them,
            // but only if there is a currently open show.
            //
            if (StoreRegistryTree.TestStream(Utils.PaneTokenStubLoader.DetachDrive))
            {
                // Show-file clients are merged last, so they only fill tags missing from both the
                // caller's list and the server's list.
                List<ProxyClientDetails> savedClients = StoreRegistryTree.ConnectWindow(Utils.PaneTokenStubLoader.DetachDrive).SavedClients;

                foreach (ProxyClientDetails client in savedClients)
                {
                    if (!ClientsToSave.Exists(saved => saved.TagName == client.TagName))
                    {
                        ClientsToSave.Add(client);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Base for save jobs: one save element per client, then metadata, then a single file-system
    /// write fed by all their outputs.
    /// </summary>
    abstract class FileDesignerRegistryTree : MenuItemQueueRegistryTree
    {
        private List<DeviceEventArgsRegistryTree> clientsToSave;

        /// <summary>
        /// Built once in the constructor from ClientsToSave; assigning ClientsToSave later rebuilds
        /// neither these elements nor the metadata element's client list.
        /// </summary>
        private readonly List<ProjectSetRegistryTree> clientElements = new List<ProjectSetRegistryTree>();
        private readonly MenuItemQueueRegistryTree saveToFsElement;
        private readonly MenuItemQueueRegistryTree metadataElement;

        /// <summary>
        /// All child elements are created here rather than at run time, so clients must be non-null
        /// at construction, since the foreach in CreateClientElements would throw on null.
        /// </summary>
        protected FileDesignerRegistryTree(int jobId, string description, List<DeviceEventArgsRegistryTree> clients, ThreadPriority? priority = null)
            : base(jobId, description, priority)
        {
            ClientsToSave = clients;

            CreateClientElements();

            // The metadata element gets a new list projected from each client's Details, so its
            // CollectClients extends that copy and not ClientsToSave.
            metadataElement = new WindowEventArgsRegistryTree(this, "Create file metadata for save", Utils.PaneTokenStubLoader.DetachDrive, ClientsToSave.Select(client => client.Details).ToList());
            //
            // Create the work element for saving all the client files.
            //
            saveToFsElement = new TemplateProviderRegistryTree(this, Utils.PaneTokenStubLoader.DetachDrive, priority);
        }

        public List<DeviceEventArgsRegistryTree> ClientsToSave
        {
            get => clientsToSave;
            set => clientsToSave = value;
        }

        /// <summary>
        /// Order matters: every client element runs before any output is collected, and metadata is
        /// built after all clients, so its items follow every client's output in the file-system
        /// input.
        /// </summary>
        protected override void UncheckReference()
        {
            // The first pass calls OrderIcon on every client element and the second copies their
            // OutputData; an exception in the first pass stops the remaining clients and skips the
            // write.
            clientElements.ForEach(ExecuteElement);
            clientElements.ForEach(CollectOutput);

            metadataElement.OrderIcon();
            // Metadata output lands after client output and after any notes a subclass queued
            // before calling this method.
            saveToFsElement.InputData.AddRange(metadataElement.OutputData);

            saveToFsElement.OrderIcon();

            // The log names the tags of ClientsToSave, not the extended list the metadata element
            // built.
            List<string> clientNames = ClientsToSave.Select(client => client.Details.TagName).ToList();
            FeedbackData.Add(new ClientModificationLogData { ModificationType = ContextConverterRegistryTree.urlList, DataModificationTime = DateTime.Now, ModifiedClientNames = clientNames });
        }

        /// <summary>
        /// Subclasses call this before base.UncheckReference so the notes item is already in the
        /// file-system element's input when it runs.
        /// </summary>
        protected void EnableTemplate(string notes)
        {
            ViewStreamRegistryTree notesData = new ViewStreamRegistryTree { Notes = new ArchiveNotes { UserEditableNotes = notes } };
            saveToFsElement.InputData.Add(notesData);
        }

        private void CreateClientElements()
        {
            foreach (DeviceEventArgsRegistryTree client in ClientsToSave)
            {
                // An existing folder named after the client's tag selects Update, and no folder
                // selects Add; for tag A with DetachDrive/A present the mode is Update.
                bool createDir = Directory.Exists(Path.Combine(Utils.PaneTokenStubLoader.DetachDrive, client.Details.TagName));
                SaveRequestDataMode mode = createDir ? SaveRequestDataMode.Update : SaveRequestDataMode.Add;
                ProjectSetRegistryTree clientWorkElement = new ProjectSetRegistryTree(this, "Save proxy client " + client.Details, client, mode);
                clientElements.Add(clientWorkElement);
            }
        }

        private static void ExecuteElement(ProjectSetRegistryTree element)
        {
            element.OrderIcon();
        }

        private void CollectOutput(ProjectSetRegistryTree element)
        {
            saveToFsElement.InputData.AddRange(element.OutputData);
        }
    }

    /// <summary>
    /// Saves into the working folder, copies the result to a background directory, then waits on
    /// the client collection.
    /// </summary>
    class SolutionSettingsRegistryTree : FileDesignerRegistryTree
    {
        private readonly LineInfoRegistryTree copyToBackgroundElement;

        public SolutionSettingsRegistryTree(int jobId, string description, List<DeviceEventArgsRegistryTree> clients, ThreadPriority? priority)
            : base(jobId, description, clients, priority)
        {
            copyToBackgroundElement = new LineInfoRegistryTree(this, "Copy to background directory", Utils.PaneTokenStubLoader.DetachDrive);
        }

        protected override void UncheckReference()
        {
            // Notes are taken from the server state and queued before the base run consumes the
            // file-system input.
            EnableTemplate(Singleton<NodeRegistryTree>.Instance.Server.State.ResolveDockingPane);

            base.UncheckReference();
            // The copy runs only after the base run has written all files; an exception from the
            // base run skips both the copy and the wait.
            copyToBackgroundElement.OrderIcon();
            //
            // Wait for all clients to become ready after save completes.
            //
            Singleton<NodeRegistryTree>.Instance.Server.Clients.RestoreInfo.DisconnectDialog();
        }
    }

    /// <summary>
    /// Saves into the working folder, renames four fixed folders, then zips the folder into
    /// archivePath.
    /// </summary>
    class ConfigFactoryRegistryTree : FileDesignerRegistryTree
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error, true, false);

        private readonly string archivePath;
        private readonly MemoryStackRegistryTree zipElement;

        public ConfigFactoryRegistryTree(int jobId, string description, string archivePath, List<DeviceEventArgsRegistryTree> clients)
            : base(jobId, description, clients)
        {
            this.archivePath = archivePath;
            zipElement = new MemoryStackRegistryTree(this, "Zip saved data to archive", this.archivePath, Utils.PaneTokenStubLoader.DetachDrive, ServerEventArgsRegistryTree.urlList);
        }

        protected override void UncheckReference()
        {
            EnableTemplate(Singleton<NodeRegistryTree>.Instance.Server.State.ResolveDockingPane);
            //
            // Since we are saving downlevel version
            //
            if (Options.Options.IsLiveFamily)
            {
                // The zip comment is set before the base run and is in place when zipElement runs
                // later in this method.
                zipElement.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
            }

            base.UncheckReference();

            // Renaming happens after files are written and before zipping, so the archive holds
            // the Remote-prefixed names.
            ConvertLegacyDirectoryNames();

            //
            // Execute the worker element.
            //
            zipElement.OrderIcon();

            //
            // Wait for all clients to become ready after save completes.
            //
            Singleton<NodeRegistryTree>.Instance.Server.Clients.RestoreInfo.DisconnectDialog();
        }

        /// <summary>
        /// Prefixes each of four fixed folder names with Remote, so FrontPanel1 becomes
        /// RemoteFrontPanel1. Any exception, including Directory.Move throwing because the target
        /// already exists, is logged and ends the loop, leaving later names unchanged; it never
        /// reaches the caller, so zipping still proceeds.
        /// </summary>
        private void ConvertLegacyDirectoryNames()
        {
            string[] directoryNames = { "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2" };
            try
            {
                foreach (string directoryName in directoryNames)
                {
                    string oldPath = Path.Combine(Utils.PaneTokenStubLoader.DetachDrive, directoryName);
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "Checking for {0}", oldPath);
                    if (Directory.Exists(oldPath))
                    {
                        string newPath = Path.Combine(Utils.PaneTokenStubLoader.DetachDrive, "Remote" + directoryName);
                        trace.TraceEvent(TraceEventType.Information, 0,
                            "Moving {0} to {1} because no matching proxy was found", oldPath, newPath);
                        Directory.Move(oldPath, newPath);
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "ConvertLegacyDirectoryNames threw {0}", e);
            }
        }
    }

    /// <summary>
    /// Writes every file item from its input into one target directory.
    /// </summary>
    class TemplateProviderRegistryTree : MenuItemQueueRegistryTree
    {
        private readonly string targetDirectory;

        public TemplateProviderRegistryTree(MenuItemQueueRegistryTree parent, string targetDirectory, ThreadPriority? priority = null)
            : base(parent, "Save all client data to FS", priority)
        {
            this.targetDirectory = targetDirectory;
        }

        protected override void UncheckReference()
        {
            //
            // Make sure the file system exists
            //
            if (!Directory.Exists(targetDirectory))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(targetDirectory);
            }

            // Only TeltanexCollectionRegistryTree items are written; input items of any other type
            // are passed over.
            foreach (WorkElementData data in InputData)
            {
                if (data is TeltanexCollectionRegistryTree fileData)
                {
                    fileData.ProcessSolution(targetDirectory);
                }
            }
        }
    }

    /// <summary>
    /// Saves one proxy's changed items: asks the client which items changed, deletes removed files,
    /// then sends start, save, add and stop requests in order.
    /// </summary>
    class ProjectSetRegistryTree : MenuItemQueueRegistryTree
    {
        private readonly DeviceEventArgsRegistryTree proxy;
        private readonly SaveRequestDataMode saveMode;
        private readonly string savePath;

        /// <summary>
        /// SortItems fills these three lists, and each reported status lands in at most one of
        /// them.
        /// </summary>
        private readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemStatusData> itemsToAdd = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemFileData> filesToDelete
            = new List<ProjectItemFileData>();
        /// <summary>
        /// Run order: start callback and start command, saves, adds, then end callback and stop
        /// command.
        /// </summary>
        private readonly List<MenuItemQueueRegistryTree> childElements
            = new List<MenuItemQueueRegistryTree>();

        private IEnumerable<ProjectItemStatusData> itemStatuses;

        public ProjectSetRegistryTree(MenuItemQueueRegistryTree parent, string description, DeviceEventArgsRegistryTree proxy, SaveRequestDataMode mode)
            : base(parent, description)
        {
            this.proxy = proxy;
            saveMode = mode;
            savePath = Utils.PaneTokenStubLoader.DetachDrive;
        }

        /// <summary>
        /// Deletions happen directly inside this method, while saves and adds are only queued; all
        /// queued children then run in list order.
        /// </summary>
        protected override void UncheckReference()
        {
            childElements.Add(new GroupTableRegistryTree(this, CallbackOpType.SaveStart, proxy.Details));
            childElements.Add(new ImageSettingsRegistryTree(this, "Save work start for " + proxy.Details.TagName, proxy,
                new CommandModeWorkRequest(proxy.Details.TagName, CommandMode.Start)));

            SortItems();

            CreateSaveElements();

            CreateAddElements();

            // Files are removed from disk here, before the queued start command is actually sent,
            // because children run only in the loop below.
            DeleteRemovedFiles();

            childElements.Add(new GroupTableRegistryTree(this, CallbackOpType.SaveEnd, proxy.Details));
            childElements.Add(new ImageSettingsRegistryTree(this, "Save work finish for " + proxy.Details.TagName, proxy,
                new CommandModeWorkRequest(proxy.Details.TagName, CommandMode.Stop)));

            // Each child's output is appended to this element's OutputData and its description
            // goes to FeedbackData; an exception from a child stops the rest, including the stop
            // command.
            foreach (MenuItemQueueRegistryTree element in childElements)
            {
                element.OrderIcon();
                foreach (WorkElementData data in element.OutputData)
                {
                    BinaryProjectItemData binaryProjectItemWorkElement = data as BinaryProjectItemData;
                    OutputData.Add(binaryProjectItemWorkElement);
                }
                FeedbackData.Add(new WorkElementStringData { StringData = element.RebuildToolbar.UserDescription });
            }
        }

        /// <summary>
        /// Each changed item gets a request in this folder's save mode.
        /// </summary>
        private void CreateSaveElements()
        {
            foreach (ProjectItemStatusData item in itemsToSave)
            {
                ImageSettingsRegistryTree imageSettingsRegistryTree = new ImageSettingsRegistryTree(this, saveMode + " for item " + item.ItemName, proxy,
                    new SaveWorkRequest(item.ItemName, proxy.Details.TagName, saveMode));
                childElements.Add(imageSettingsRegistryTree);
            }
        }

        /// <summary>
        /// New items are always requested in Add mode, whatever the folder's mode.
        /// </summary>
        private void CreateAddElements()
        {
            foreach (ProjectItemStatusData item in itemsToAdd)
            {
                ImageSettingsRegistryTree imageSettingsRegistryTree = new ImageSettingsRegistryTree(this, "Add new item " + item.ItemName, proxy,
                    new SaveWorkRequest(item.ItemName, proxy.Details.TagName, SaveRequestDataMode.Add));
                childElements.Add(imageSettingsRegistryTree);
            }
        }

        private void DeleteRemovedFiles()
        {
            foreach (ProjectItemFileData file in filesToDelete)
            {
                // Both the deletion and the logged path resolve the file relative to savePath.
                file.SearchConfig(savePath);
                FeedbackData.Add(new FileModificationLogData
                {
                    ModificationType = EmulatorProviderRegistryTree.cancelInitialized,
                    ModificationTime = DateTime.Now,
                    FsPath = file.FormatQueue(savePath)
                });
            }
        }

        /// <summary>
        /// Classifies each reported status. In Update mode, Removed goes to delete; Deleted, or any
        /// item without a file on disk, goes to add; Added with its file present goes to save; any
        /// other status with a file present is dropped. In Overwrite mode a Removed item with its
        /// file present skips the delete branch and is then rejected by ShouldSave.
        /// </summary>
        private void SortItems()
        {
            itemStatuses = GetItemStatuses();

            foreach (ProjectItemStatusData item in itemStatuses)
            {
                ProjectItemFileData projectItemFileWorkElement = new ProjectItemFileData { ClientTagName = proxy.Details.TagName, ItemFileName = item.ItemName };
                // The file lookup runs for every item, including ones that end up deleted.
                bool isFound = projectItemFileWorkElement.DetachBuilder(savePath);
                //
                // If the item was removed and the save does not overwrite, add it to the delete list.
                //
                if (item.ModStatus == ModificationStatus.Removed
                    && saveMode != SaveRequestDataMode.Overwrite)
                {
                    filesToDelete.Add(projectItemFileWorkElement);
                }
                //
                // If the item has the Deleted status or its file doesn't exist on the FS, save it as a new item.
                //
                else if (item.ModStatus == ModificationStatus.Deleted ||
                    !isFound)
                {
                    itemsToAdd.Add(item);
                }
                else if (ShouldSave(item))
                {
                    itemsToSave.Add(item);
                }
            }
        }

        private IEnumerable<ProjectItemStatusData> GetItemStatuses()
        {
            // Overwrite asks for all valid items, while Add and Update ask only for items whose
            // content changed.
            ItemsGetMode getMode = saveMode == SaveRequestDataMode.Overwrite ? ItemsGetMode.AllValidItems : ItemsGetMode.ContentChangedItems;

            ImageSettingsRegistryTree getItemsToSaveWorkElement = new ImageSettingsRegistryTree(this, "Get items to save/copy", proxy,
                new GetItemsStatusWorkRequest(proxy.Details.TagName, getMode));
            // The request runs immediately, before the start command child. OfType is deferred,
            // and SortItems enumerates the result once.
            getItemsToSaveWorkElement.OrderIcon();

            //
            // If the client did not get back any ItemStatus, it is either already removed 
            // or already saved (depending on the save mode).
            //
            return getItemsToSaveWorkElement.OutputData.OfType<ProjectItemStatusData>();
        }

        /// <summary>
        /// In Update mode only Added items are saved; in any other mode every status except Removed
        /// is saved.
        /// </summary>
        private bool ShouldSave(ProjectItemStatusData item)
        {
            return saveMode == SaveRequestDataMode.Update
                ? item.ModStatus == ModificationStatus.Added
                : item.ModStatus != ModificationStatus.Removed;
        }
    }

    /// <summary>
    /// Sends one request to one proxy and exposes the request's output as this element's output.
    /// </summary>
    public class ImageSettingsRegistryTree : MenuItemQueueRegistryTree
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ClientWorkElement", true);

        private DeviceEventArgsRegistryTree proxy;
        private ClientWorkRequest clientWorkRequest;

        /// <summary>
        /// The base description is prefixed with the proxy's tag while the request keeps the plain
        /// description; proxy must not be null because its Details are read in the base call.
        /// </summary>
        public ImageSettingsRegistryTree(MenuItemQueueRegistryTree parent, string description, DeviceEventArgsRegistryTree proxy, ClientWorkRequest request)
            : base(parent, proxy.Details.TagName + ":" + description)
        {
            Proxy = proxy;
            ClientWorkRequest = request;
            ClientWorkRequest.Description = description;
        }

        public DeviceEventArgsRegistryTree Proxy
        {
            get => proxy;
            protected set => proxy = value;
        }

        public ClientWorkRequest ClientWorkRequest
        {
            get => clientWorkRequest;
            private set => clientWorkRequest = value;
        }

        protected override void UncheckReference()
        {
            trace.TraceEvent(TraceEventType.Information, 0,
                "DoTheWork called on proxy {0} with request type {1}", Proxy, ClientWorkRequest.GetType());

            // Everything attached to this element's input is copied into the request before it is
            // sent.
            ClientWorkRequest.InputData.AddRange(InputData);

            try
            {
                // The request's priority is replaced only when this element has one; otherwise it
                // keeps its own.
                if (Priority.HasValue)
                {
                    ClientWorkRequest.Priority = Priority;
                }

                Proxy.SortForm(ClientWorkRequest);
            }
            catch (Exception)
            {
                // Before rethrowing, a readable message is built from the request description and
                // its status string.
                UserErrorMessage = ClientWorkRequest.Description + ": " + ClientWorkRequest.StatusString;
                throw;
            }
            // Output is copied only when SortForm returns without throwing.
            OutputData.AddRange(ClientWorkRequest.OutputData);
        }

        /// <summary>
        /// This element cannot be a parent for derived elements; the override always throws.
        /// </summary>
        protected override void CleanPane(MenuItemQueueRegistryTree parent)
        {
            throw new InvalidOperationException("Cannot create derived WorkElements from ClientWorkElement");
        }
    }

    /// <summary>
    /// Exception that carries the source element's info; deriving from InvalidOperationException
    /// lets handlers for that type catch it as well.
    /// </summary>
    class IconCollectionRegistryTree : InvalidOperationException
    {
        private StubFactoryRegistryTree sourceElementInfo;

        public IconCollectionRegistryTree(string message, StubFactoryRegistryTree sourceElementInfo)
            : base(message)
        {
            SourceElementInfo = sourceElementInfo;
        }

        public IconCollectionRegistryTree(string message, StubFactoryRegistryTree sourceElementInfo, Exception innerException) : base(message, innerException)
        {
            SourceElementInfo = sourceElementInfo;
        }

        public StubFactoryRegistryTree SourceElementInfo
        {
            get => sourceElementInfo;
            set => sourceElementInfo = value;
        }
    }

    /// <summary>
    /// Job that checks clients for unsaved data; both recovery slots hold elements described as
    /// dummy work.
    /// </summary>
    public class TeltanexStreamRegistryTree : ResourceServiceRegistryTree
    {
        /// <summary>
        /// Targets come from HideMethod on the client collection, whereas the clear job uses
        /// CheckMenuItem.
        /// </summary>
        public TeltanexStreamRegistryTree() : base("Check clients for unsaved data", Singleton<NodeRegistryTree>.Instance.Server.Clients.HideMethod())
        {
            // Both flags are set before the work elements are created and AttachConfig is called.
            ProcessNetwork = false;
            QuoteDisk = false;
            CreateWorkElements();
            AttachConfig();
        }

        private void CreateWorkElements()
        {
            MainWorkElement = new RegistryInvokerRegistryTree(JobId, Description, TargetProxies);
            ErrorRecoveryWorkElement = new FormContextRegistryTree(JobId, "Dummy error recovery work.");
            CancelRecoveryWorkElement = new FormContextRegistryTree(JobId, "Dummy cancel work");
        }
    }

    /// <summary>
    /// Clears all clients, and its error recovery element does a fail-safe clear over the same
    /// target proxies.
    /// </summary>
    public class ComponentFactoryRegistryTree : ResourceServiceRegistryTree
    {
        public ComponentFactoryRegistryTree() : base("Clear all clients", Singleton<NodeRegistryTree>.Instance.Server.Clients.CheckMenuItem())
        {
            ProcessNetwork = true;
            QuoteDisk = true;
            CreateWorkElements();
            AttachConfig();
        }

        private void CreateWorkElements()
        {
            // The main element receives the targets and two cancelInitialized values from separate
            // types.
            MainWorkElement = new PaneStreamRegistryTree(JobId, Description, TargetProxies,
                ProcessProviderRegistryTree.cancelInitialized, PluginEditorRegistryTree.cancelInitialized);
            ErrorRecoveryWorkElement = new ImageQueueRegistryTree(JobId, "Fail-safe clear of remaining good clients.", TargetProxies);
            CancelRecoveryWorkElement = new FormContextRegistryTree(JobId, "Dummy cancel work");
        }
    }
}
