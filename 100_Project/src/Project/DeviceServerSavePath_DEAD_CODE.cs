/*
 * Loads saved project data into proxy clients, reads per-client item files from a project
 * directory, builds save metadata and copies a temp directory into the server's background store,
 * all as chains of WorkElement objects whose OutputData feeds the next element's InputData. In a
 * load, version checks and a pre-clear run first, then one per-client element per reordered client
 * gets the data-load output. Each per-client element queries item statuses, sends load requests
 * between LoadStart and LoadEnd callbacks and mode switches, then waits on each item. Shared state
 * goes through the Project singleton's Server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Base for a multi-client load over a fixed client list; a subclass must assign DataLoadWork
    /// before calling SaveOptions, because both the version checks and the per-client loads read
    /// its OutputData and would throw NullReferenceException while it is null.
    /// </summary>
    internal abstract class DeviceServiceMethodTree : WorkElement
    {
        // Fields
        private readonly WorkElement preClearWork;
        /// <summary>
        /// Compared by reference in CreateItemResolver to pick the resolver type for every check
        /// and load element.
        /// </summary>
        private readonly FunctionTreeMethodTree loadSource;
        private readonly List<WorkElement> versionCheckWork = new List<WorkElement>();
        /// <summary>
        /// Appended to by SaveOptions and never cleared; each SaveOptions call runs every entry,
        /// including ones added by earlier calls.
        /// </summary>
        private readonly List<WorkElement> loadWork = new List<WorkElement>();
        private WorkElement dataLoadWork;
        private List<ProxyClient> proxyClientsForLoad;

        // Constructors
        protected DeviceServiceMethodTree(int id, string description, List<ProxyClient> clients, FunctionTreeMethodTree source) : base(id, description)
        {
            // Version checks are created here in the caller's list order, before SaveOptions
            // reorders the list.
            ProxyClientsForLoad = clients;
            loadSource = source;
            foreach (var client in ProxyClientsForLoad)
            {
                versionCheckWork.Add(new PluginTableMethodTree(this, "Check data version for " + client.Details.TagName, client, CreateItemResolver(client)));
            }
            // Pre-clear is built with the list as passed in at construction; only clearing client
            // data is requested, without waiting for async tasks.
            preClearWork = new ClearClientsWorkElement(this, "Pre-clear all clients prior to load", ProxyClientsForLoad, ClearWaitBehaviour.DontWaitForAsyncTasks, ClearDataBehaviour.ClearClientDataOnly);
        }

        // Methods
        private VectorManagerMethodTree CreateItemResolver(ProxyClient client)
        {
            // Reference comparison: only that exact shared instance selects
            // StreamResolverMethodTree; any other source, including null, falls through to
            // VectorListMethodTree.
            if (loadSource == FunctionTreeMethodTree.childWrapper)
            {
                return new StreamResolverMethodTree(client.Details);
            }
            return new VectorListMethodTree(client.Details);
        }

        // Properties
        protected WorkElement DataLoadWork
        {
            get
            {
                return this.dataLoadWork;
            }
            set
            {
                this.dataLoadWork = value;
            }
        }

        protected List<ProxyClient> ProxyClientsForLoad
        {
            get
            {
                return this.proxyClientsForLoad;
            }
            set
            {
                this.proxyClientsForLoad = value;
            }
        }

        /// <summary>
        /// Order matters: inputs are attached before the checks run, checks and pre-clear finish
        /// before any load element is created, and clients are flagged in sync only after every
        /// load has run.
        /// </summary>
        protected void SaveOptions()
        {
            // Attaching the data-load output first means each check sees the loaded items when it
            // runs on the next line.
            versionCheckWork.ForEach(AddDataLoadOutput);
            versionCheckWork.ForEach(work => work.Run());
            preClearWork.Run();
            // Reordering here sets both the order loads run in and the order of names in the log
            // entry below.
            ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();
            foreach (var client in ProxyClientsForLoad)
            {
                var clientLoad = new DialogContextMethodTree(this, "Load proxy client " + client.Details, client, CreateItemResolver(client));
                // Every per-client element gets the full data-load output; its resolver picks out
                // the items for that client.
                clientLoad.InputData.AddRange(DataLoadWork.OutputData);
                loadWork.Add(clientLoad);
            }
            loadWork.ForEach(work => work.Run());
            var logData = new ClientModificationLogData
            {
                ModificationType = Modification.Load,DataModificationTime = DateTime.Now,ModifiedClientNames = ProxyClientsForLoad.Select(client => client.Details.TagName).ToList()
            };
            FeedbackData.Add(logData);
            // Reached only if no Run call above threw, so a failed load leaves the flags
            // unchanged.
            ProxyClientsForLoad.ForEach(client => client.InSyncWithLoadedData = true);
        }

        private void AddDataLoadOutput(WorkElement work)
        {
            work.InputData.AddRange(DataLoadWork.OutputData);
        }
    }

    /// <summary>
    /// Copies a source directory into the server's background store and records the resulting
    /// directory as feedback.
    /// </summary>
    internal class StreamMethodTree : WorkElement
    {
        private readonly string sourceDir;
        public StreamMethodTree(WorkElement parent, string description, string directory) : base(parent, description)
        {
            sourceDir = directory;
        }

        // Methods
        protected override void DoTheWork()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.CopyToBackground(sourceDir);
            var lastSavedDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
            // A null result means no saved directory is known, and no feedback entry is added.
            if (lastSavedDir != null)
            {
                FeedbackData.Add(new FileModificationLogData {ModificationType = FileModificationType.CopyToBackgroundDir,FsPath = lastSavedDir.FullName,ModificationTime = lastSavedDir.LastWriteTime, IsDir = true});
            }
        }
    }

    /// <summary>
    /// Loads one proxy client: builds the full request sequence, runs it in order and records each
    /// step's description as feedback.
    /// </summary>
    internal class DialogContextMethodTree : StoreLayoutMethodTree
    {
        private readonly VectorManagerMethodTree itemResolver;

        public DialogContextMethodTree(WorkElement parent, string description, ProxyClient proxy, VectorManagerMethodTree resolver) : base(parent, description, proxy)
        {
            itemResolver = resolver;
        }

        private static readonly SeverityTraceSource log = new SeverityTraceSource("LoadProxyClientWorkElement", System.Diagnostics.SourceLevels.Warning);
       
        /// <summary>
        /// Items run strictly one after another; feedback for an item is added only after its Run
        /// returns.
        /// </summary>
        protected override void DoTheWork()
        {
            foreach (var workItem in BuildWorkItems())
            {
                workItem.Run();
                FeedbackData.Add(new WorkElementStringData {
                    StringData = workItem.Info.UserDescription
                });
            }
        }

        /// <summary>
        /// The list is fully built before anything runs, so the status query inside UpdateToolbar
        /// executes before the LoadStart callback and the switch to load mode.
        /// </summary>
        private IEnumerable<WorkElement> BuildWorkItems()
        {
            var workItems = new List<WorkElement>
            {
                new StreamTreeMethodTree(this, CallbackOpType.LoadStart, Proxy.Details),
                new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.LoadMode)),
                new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName))
            };

            // The same statuses drive both the load requests and the later wait requests, so every
            // item that gets a wait was also offered a load.
            var itemStatuses = UpdateToolbar();
            workItems.AddRange(GenerateLoadRequests(itemStatuses));
            workItems.Add(new StreamTreeMethodTree(this, CallbackOpType.LoadEnd, Proxy.Details));

            // Waits come after LoadEnd; GC latency mode is restored and live mode set only once
            // all waits are queued.
            workItems.AddRange(QuoteTreeNode(itemStatuses));
            workItems.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            workItems.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.LiveMode)));
            return workItems;
        }

        /// <summary>
        /// Produces at least one request per status item. Example: three statuses whose resolver
        /// returns 2, 0 and 1 data pieces give 2 + 1 + 1 = 4 requests.
        /// </summary>
        private IEnumerable<ClientWorkElement> GenerateLoadRequests(IEnumerable<ProjectItemStatusData> itemStatuses)
        {
            var requests = new List<ClientWorkElement>();
            // Materialised once so the filter is not repeated for every status item.
            var binaryData = InputData.OfType<BinaryProjectItemData>().ToList();
            foreach (var item in itemStatuses)
            {
                log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "GenerateLoadRequests: dealing with project item '{0}'", item);
                var itemData = itemResolver.RebuildServer(binaryData, item).ToList();
                // True for an empty result and also when the first element is null.
                if (itemData.FirstOrDefault() == null)
                {
                    // Placeholder uses the item name as the file name, so the client still gets a
                    // load request for an item with no saved data.
                    var emptyData = new LoadableBinaryItemData
                    {
                        ItemName = item.ItemName, ItemFileName = item.ItemName, ClientTagName = Proxy.Details.TagName
                    };
                    var request = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, item.ItemName));
                    log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}", item.ItemName);
                    request.InputData.Add(emptyData);
                    requests.Add(request);
                }
                else
                {
                    foreach (var data in itemData)
                    {
                        // Request names come from each resolved data piece, not from the status
                        // item.
                        var request = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, data.ItemName));
                        log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "LoadProxyClientWorkElement: load data for item {0}", data.ItemName);
                        request.InputData.Add(data);
                        requests.Add(request);
                    }
                }
            }
            return requests;
        }
    }

    /// <summary>
    /// Reads saved data for each proxy client from a per-client subdirectory of DataPath and adds
    /// one binary item per file to OutputData; subclasses decide the directory name and how a file
    /// becomes an item.
    /// </summary>
    internal abstract class PaneInfoMethodTree : WorkElement
    {
        // Fields
        protected static readonly SeverityTraceSource childWrapper = new SeverityTraceSource("ReadClientsDataWorkElement", System.Diagnostics.SourceLevels.Information);
        private ProjectMetadata metadata;
        private string dataPath;
        private List<ProxyClient> proxyClients;
        private IEnumerable<string> savedClientTagNames;

        /// <summary>
        /// Called with the client tag name, the client directory and the file name without
        /// extension, in that order.
        /// </summary>
        protected abstract BinaryProjectItemData SaveIcon(string outputCollection, string childWrapper, string previousLine);

        /// <summary>
        /// Returns the client's directory relative to DataPath.
        /// </summary>
        protected abstract string CheckTreeNode(ProxyClientDetails outputCollection);

        // Constructors
        protected PaneInfoMethodTree(WorkElement parent, string path, List<ProxyClient> clients, ProjectMetadata projectMetadata) : base(parent, "Read all client data from file")
        {
            DataPath = path;
            ProxyClients = clients;
            Metadata = projectMetadata;
            // Deferred LINQ query: it is re-evaluated on every access and reflects later changes
            // to Metadata.SavedClients.
            SavedClientTagNames = Metadata.SavedClients.Select(details => details.TagName);
        }

        protected ProjectMetadata Metadata
        {
            get
            {
                return this.metadata;
            }
            private set
            {
                this.metadata = value;
            }
        }

        protected string DataPath
        {
            get
            {
                return this.dataPath;
            }
            private set
            {
                this.dataPath = value;
            }
        }

        protected List<ProxyClient> ProxyClients
        {
            get
            {
                return proxyClients;
            }
            private set
            {
                proxyClients = value;
            }
        }

        protected IEnumerable<string> SavedClientTagNames
        {
            get
            {
                return savedClientTagNames;
            }
            private set
            {
                savedClientTagNames = value;
            }
        }

        /// <summary>
        /// Fails when the metadata lists no saved clients; otherwise every proxy client is tried,
        /// whether or not its tag appears in the saved list.
        /// </summary>
        protected void AllocateTeltanex()
        {
            childWrapper.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ReadDataForClients called with saved metadata client tags: {0}", SavedClientTagNames.AsString());
            if (SavedClientTagNames.Any())
            {
                foreach (var client in ProxyClients)
                {
                    TryReadDataForClient(client);
                }
            }
            else
            {
                // The user-facing message is set before throwing so callers can show it alongside
                // the exception.
                UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }

        private void TryReadDataForClient(ProxyClient client)
        {
            childWrapper.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "TryReadDataForClient called for {0}", client.Details.TagName);
            var clientDir = CheckTreeNode(client.Details);
            var files = GetDataFileListForClient(clientDir);
            // Every top-level file becomes an item regardless of extension; for example
            // "Scenes.dat" yields item name "Scenes".
            if (files.Count > 0)
            {
                foreach (var file in files)
                {
                    childWrapper.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ReadAllDataForClient reading file \"{0}\" for {1}", file, client.Details.TagName);
                    var itemName = System.IO.Path.GetFileNameWithoutExtension(file);
                    var itemData = SaveIcon(client.Details.TagName, clientDir, itemName);
                    (itemData as IPerformsFileSystemOperations)?.LoadFromFileSystem(DataPath);
                    OutputData.Add(itemData);
                }
            }
            else
            {
                // Missing data is fatal only for clients where ClientIsMainASOrFP is true; any
                // other client just logs and is skipped.
                if (client.Details.ClientIsMainASOrFP())
                {
                    childWrapper.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetDataFileListForClient did not find any loadable data for client {0} in show {1}", client.Details.TagName, Metadata.Name);
                    UserErrorMessage = "No data found for " + client.Details.TagName + " during a showfile load command.";
                    throw new InvalidOperationException("Missing data for local client " + client.Details.TagName);
                }
                var message = "No data found for " + client.Details.MachineName + ":" + client.Details.TagName + " during load command.";
                // The status bar is told only for Local clients, while the trace below is written
                // for every non-fatal case.
                if (client.Details.Type == ComponentType.Local)
                {
                    StatusBar.SendMessage(new StatusMsgEventArgs(message));
                }
                childWrapper.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, message);
            }
        }

        private List<string> GetDataFileListForClient(string clientDir)
        {
            // Path.Combine discards DataPath if clientDir is rooted.
            var fullPath = System.IO.Path.Combine(DataPath, clientDir);
            return SaveMenu(fullPath);
        }

        /// <summary>
        /// Returns top-level files only, or an empty list when the directory is absent, which
        /// TryReadDataForClient treats as missing data.
        /// </summary>
        protected List<string> SaveMenu(string outputCollection)
        {
            if (System.IO.Directory.Exists(outputCollection))
            {
                return System.IO.Directory.EnumerateFiles(outputCollection).ToList();
            }
            return new List<string>();
        }
    }

    /// <summary>
    /// Holds the proxy client for a single-client element and builds the status query and wait
    /// requests shared by its subclasses.
    /// </summary>
    internal abstract class StoreLayoutMethodTree : WorkElement
    {
        private ProxyClient proxy;

        protected ProxyClient Proxy {
            get => proxy;
            set => proxy = value;
        }

        // Constructors
        protected StoreLayoutMethodTree(WorkElement parent, string description, ProxyClient client) : base(parent, description)
        {
            Proxy = client;
        }

        // Methods
        protected IEnumerable<ClientWorkElement> QuoteTreeNode(IEnumerable<ProjectItemStatusData> outputCollection)
        {
            var requests = new List<ClientWorkElement>();
            foreach (var item in outputCollection)
            {
                var request = new WaitForLoadCompletionWorkRequest(item.ItemName, Proxy.Details.TagName);
                requests.Add(new ClientWorkElement(this, Proxy, request));
            }
            return requests;
        }

        /// <summary>
        /// Runs the status query synchronously when called, not when the returned items later run,
        /// and drops Generator items.
        /// </summary>
        protected List<ProjectItemStatusData> UpdateToolbar()
        {
            var statusWork = new ClientWorkElement(this, Proxy, new GetItemsStatusWorkRequest(Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));
            statusWork.Run();
            return statusWork.OutputData.OfType<ProjectItemStatusData>().Where(item => item.ItemType != ProjectItemType.Generator).ToList();
        }
    }
    /// <summary>
    /// Builds version 5.0 project metadata for a save, plus a legacy wrapper, from the given
    /// clients merged with current and temp-directory clients.
    /// </summary>
    internal class TreeNodeFactoryMethodTree : WorkElement
    {
        private readonly string savePath;
        private List<ProxyClientDetails> clientsToSave;
        private ProjectMetadata createdMetadata;

        public TreeNodeFactoryMethodTree(WorkElement parent, string description, string path, List<ProxyClientDetails> clients) : base(parent, description)
        {
            savePath = path;
            // The caller's list is kept by reference and grows during CollectClientsToSave.
            ClientsToSave = clients;
        }

        public List<ProxyClientDetails> ClientsToSave {
            get => clientsToSave;
            private set => clientsToSave = value;
        }

        public ProjectMetadata CreatedMetadata {
            get => createdMetadata;
            private set => createdMetadata = value;
        }

        protected override void DoTheWork()
        {
            // Clients are merged first because the metadata stores the same list object as
            // SavedClients.
            CollectClientsToSave();
            CreateMetadata(savePath);
        }

        private void CreateMetadata(string path)
        {
            var model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            var sampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
            CreatedMetadata = new ProjectMetadata(model, sampleRate)
            {
                MajorVersion = 5,
                MinorVersion = 0,
                FullPathOnDisk = path,
                SavedClients = ClientsToSave,
                LastSavedTime = DateTime.Now,
                SystemSoftwareVersionsStr = ProcessUtil.ExecutableFileVersion
            };
            
            var xmlWrapper = new XmlMetadataWrapper
            {
                Metadata = CreatedMetadata
            };

            var legacyWrapper = new LegacyProjectMetadataWrapper
            {
                Metadata = new ProjectInfo(path)
            };
            // Both wrappers go to OutputData for downstream elements and to FeedbackData for
            // reporting.
            OutputData.Add(xmlWrapper);
            OutputData.Add(legacyWrapper);
            FeedbackData.Add(xmlWrapper);
            FeedbackData.Add(legacyWrapper);
        }

        /// <summary>
        /// Merges by TagName, keeping the first entry seen: caller entries, then current server
        /// clients, then temp-directory saved clients. Example: caller {A}, current {A, B}, temp
        /// {B, C} gives A from the caller, B from current, C from temp.
        /// </summary>
        private void CollectClientsToSave()
        {
            foreach (var current in Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata())
            {
                if (!ClientsToSave.Exists(s => s.TagName == current.TagName))
                {
                    ClientsToSave.Add(current);
                }
            }

            // The temp directory is read only when metadata exists there, so a missing file adds
            // nothing instead of failing.
            if (MetadataUtils.AnyMetadataExistsInDir(SystemFilePaths.ProjectTempDir))
            {
                var tempMetadata = MetadataUtils.LoadMetadataFromDir(SystemFilePaths.ProjectTempDir);
                foreach (var saved in tempMetadata.SavedClients)
                {
                    if (!ClientsToSave.Exists(s => s.TagName == saved.TagName))
                    {
                        ClientsToSave.Add(saved);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the base save, then copies the project temp directory into the background store.
    /// </summary>
    internal class OutlineOptionsMethodTree : DialogTokenMethodTree
    {
        private readonly StreamMethodTree copyToBackgroundWork;
        public OutlineOptionsMethodTree(
            int id, 
            string description, 
            List<ProxyClient> clients, 
            ThreadPriority? priority) : base(id, description, clients, priority)
        {
            copyToBackgroundWork = new StreamMethodTree(this, "Copy to background directory", SystemFilePaths.ProjectTempDir);
        }

        // Methods
        protected override void DoTheWork()
        {
            // Project notes are passed on before the base work runs.
            OrderDomain(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            base.DoTheWork();
            // The copy runs only after the base work returns, and the restore directory is
            // disabled last.
            copyToBackgroundWork.Run();
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.DisableDirectory();
        }
    }
}
