using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using LZ4;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Base class for work that reads the saved data for clients from disk.
    /// </summary>
    internal abstract class ActivityEventArgsServerLayout : ProjectTreeServerLayout
    {
        protected static readonly PRIRORA.Severity.SeverityTraceSource syncObjectCache = new PRIRORA.Severity.SeverityTraceSource("ReadClientsDataWorkElement", SourceLevels.Error, true, false);

        private ProjectMetadata metadata;
        private string dataPath;
        private List<WindowDictionaryServerLayout> proxyClients;
        private IEnumerable<string> savedClientTagNames;

        protected ActivityEventArgsServerLayout(ProjectTreeServerLayout parent, string dataPath, List<WindowDictionaryServerLayout> proxyClients, ProjectMetadata metadata)
            : base(parent, "read all client data from FS")
        {
            DataPath = dataPath;
            ProxyClients = proxyClients;
            Metadata = metadata;
            // This is a lazy Select over Metadata.SavedClients, so it is re-evaluated on every
            // enumeration. Later changes to SavedClients, such as the reset in
            // LoadAllVersion1ClientData, therefore show up in AllocateView.
            SavedClientTagNames = Metadata.SavedClients.Select(GetTagName);
        }

        /// <summary>
        /// The metadata of the show being loaded.
        /// </summary>
        protected ProjectMetadata Metadata
        {
            get { return metadata; }
            private set { metadata = value; }
        }

        /// <summary>
        /// The directory holding the saved client data.
        /// </summary>
        protected string DataPath
        {
            get { return dataPath; }
            private set { dataPath = value; }
        }

        /// <summary>
        /// The proxies to read data for.
        /// </summary>
        protected List<WindowDictionaryServerLayout> ProxyClients
        {
            get { return proxyClients; }
            private set { proxyClients = value; }
        }

        /// <summary>
        /// The tag names of the clients saved in the metadata.
        /// </summary>
        protected IEnumerable<string> SavedClientTagNames
        {
            get { return savedClientTagNames; }
            private set { savedClientTagNames = value; }
        }

        /// <summary>
        /// Build the binary project item for a saved data file.
        /// </summary>
        protected abstract BinaryProjectItemData AttachOptions(string clientTagName, string clientDataDir, string itemName);

        /// <summary>
        /// Compose the relative path to the saved data for the given client.
        /// </summary>
        protected abstract string OrderPackage(ProxyClientDetails client);

        /// <summary>
        /// Read the saved data of every proxy client.
        /// </summary>
        protected void AllocateView()
        {
            syncObjectCache.TraceEvent(TraceEventType.Information, 0,
                "ReadDataForClients called with saved metadata client tags: {0}",
                Utils.ToolboxOptionsServerLayout.SearchPartition(SavedClientTagNames, false, true));

            // An empty SavedClients list is fatal for the whole load. The user message is set
            // before the throw so the caller can show it.
            if (!SavedClientTagNames.Any())
            {
                UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }

            // Clients are read one at a time in list order. An exception for a local client stops
            // the loop, and later clients are not read.
            foreach (WindowDictionaryServerLayout proxyClient in ProxyClients)
            {
                TryReadDataForClient(proxyClient);
            }
        }

        private void TryReadDataForClient(WindowDictionaryServerLayout proxyClient)
        {
            syncObjectCache.TraceEvent(TraceEventType.Information, 0,
                "TryReadDataForClient called for {0}", proxyClient.Details.TagName);

            string clientDataDir = OrderPackage(proxyClient.Details);
            List<string> dataFiles = GetDataFileListForClient(clientDataDir);

            // If the client directory holds any files, every file becomes one item, and the
            // missing-data handling below is skipped.
            if (dataFiles.Any())
            {
                foreach (string dataFile in dataFiles)
                {
                    syncObjectCache.TraceEvent(TraceEventType.Information, 0,
                        "ReadAllDataForClient reading file \"{0}\" for {1}", dataFile, proxyClient.Details.TagName);

                    // The item name is the file name with its extension removed, so "Mixer.bin"
                    // gives "Mixer". Two files that differ only by extension give the same item
                    // name.
                    string itemName = Path.GetFileNameWithoutExtension(dataFile);
                    BinaryProjectItemData item = AttachOptions(proxyClient.Details.TagName, clientDataDir, itemName);
                    ((object)item as OptionsListServerLayout).BatchBuildIcon(DataPath);
                    OutputData.Add(item);
                }
                return;
            }

            // For clients that pass this check, missing data aborts the load. Every other client
            // only gets a status message and a warning, and the load goes on.
            if (MemorySetServerLayout.SearchPartition(proxyClient.Details))
            {
                syncObjectCache.TraceEvent(TraceEventType.Error, 0,
                    "GetDataFileListForClient did not find any loadable data for client {0} in show {1}",
                    proxyClient.Details.TagName, Metadata.Name);
                UserErrorMessage = string.Format("No data found for {0} during a showfile load command.", proxyClient.Details.TagName);
                throw new InvalidOperationException("Missing data for local client " + proxyClient.Details.TagName);
            }

            StatusBar.ToolboxScopeServerLayout.QuoteReference(
                new StatusMsgEventArgs(string.Format("No data found for {0}:{1} during load command.",
                                                     proxyClient.Details.MachineName, proxyClient.Details.TagName), 15));
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                "No data found for client {0}:{1} during load command.",
                proxyClient.Details.MachineName, proxyClient.Details.TagName);
        }

        private List<string> GetDataFileListForClient(string clientDataDir)
        {
            string clientDataPath = Path.Combine(DataPath, clientDataDir);
            return PublishSymbol(clientDataPath);
        }

        /// <summary>
        /// List the files in the given directory, or none if it does not exist.
        /// </summary>
        protected List<string> PublishSymbol(string directory)
        {
            // A missing directory gives an empty list rather than an exception. The returned
            // entries are the paths from EnumerateFiles, not bare file names.
            if (Directory.Exists(directory))
            {
                return Directory.EnumerateFiles(directory).ToList();
            }
            return new List<string>();
        }

        private static string GetTagName(ProxyClientDetails client)
        {
            return client.TagName;
        }
    }

    /// <summary>
    /// Loads the data for clients from disk.
    /// </summary>
    internal class DeviceEditorServerLayout : ActivityEventArgsServerLayout
    {
        public DeviceEditorServerLayout(ProjectTreeServerLayout parent, string dataPath, List<WindowDictionaryServerLayout> proxyClients, ProjectMetadata metadata)
            : base(parent, dataPath, proxyClients, metadata)
        {
        }

        /// <summary>Execute the work</summary>
        protected override void FindVector()
        {
            // This must run before AllocateView. It replaces the saved clients that the lazy
            // SavedClientTagNames reads, so the empty-tags check sees the two fixed local clients.
            LoadAllVersion1ClientData();

            AllocateView();

            // The files are cleared only after AllocateView has read them, so this layout is read
            // once and then emptied. Only files are removed; the directories and any
            // subdirectories stay.
            ClearVersion1ClientFiles(ComponentType.AudioServer.ToString() + "0");
            ClearVersion1ClientFiles(ComponentType.FrontPanel.ToString() + "0");
        }

        private void LoadAllVersion1ClientData()
        {
            syncObjectCache.TraceEvent(TraceEventType.Information, (int) 0,
                "LoadAllVersion1ClientData called for {0}", Metadata.FullPathOnDisk);

            // The saved client list is thrown away and replaced by exactly two fixed local
            // clients.
            Metadata.SavedClients.Clear();

            Metadata.SavedClients.Add(
                new ProxyClientDetails(new ClientDetails(ComponentType.AudioServer, "localhost", "dummy", 1), "127.0.0.1", true)
                    {
                        TagName = "LocalAudioServer1"
                    });
            Metadata.SavedClients.Add(
                new ProxyClientDetails(new ClientDetails(ComponentType.FrontPanel, "localhost", "dummy", 1), "127.0.0.1", true)
                    {
                        TagName = "LocalFrontPanel1"
                    });
        }

        /// <summary>
        /// Remove all the files from the given client's data directory.
        /// </summary>
        private void ClearVersion1ClientFiles(string clientDataDir)
        {
            syncObjectCache.TraceEvent(TraceEventType.Information, (int)0,
                "ClearVersion1ClientFiles called for {0}", clientDataDir);

            List<string> fileList = PublishSymbol(Path.Combine(DataPath, clientDataDir));

            foreach (string f in fileList)
            {
                File.Delete(f);
            }
        }

        protected override BinaryProjectItemData AttachOptions(string clientTagName, string clientDataDir, string itemName)
        {
            var ms = new MemoryStream();
            // The true/false argument leaves LZ4 high compression off. The last argument is the
            // block size, 1048576 bytes, which is 1 MiB. The stream wraps the memory stream and is
            // handed to the item, which owns both.
            var lz   = new LZ4Stream(ms,
                                     CompressionMode.Compress,
                                     false,
                                     1048576);
            return new LegacyProjectItemData(clientTagName, clientDataDir, itemName)
                    {
                        MemStream = ms,
                        CompressionStream = lz
                    };
        }


        /// <summary>
        /// The local audio server's data lives in a different directory on disk.
        /// </summary>
        protected override string OrderPackage(ProxyClientDetails client)
        {
            // Only a local client with NetworkIndex 1 maps to a real directory, the type name
            // followed by 0 (a local AudioServer gives "AudioServer0"). Every other client maps to
            // "dummy".
            return client.IsLocal && client.NetworkIndex == 1
                       ? string.Format("{0}{1}", client.Type, 0)
                       : "dummy";  // This is not a magic number, it's a useful marker!  ANY non-local AudioServer will cause the local clear to do nothing.  The local server does not do a manual save.
        }
    }

    /// <summary>
    /// Loads the data for clients from disk.
    /// </summary>
    internal class OutlineEditorServerLayout : ActivityEventArgsServerLayout
    {
        public OutlineEditorServerLayout(ProjectTreeServerLayout parent, string dataPath, List<WindowDictionaryServerLayout> proxyClients, ProjectMetadata metadata)
            : base(parent, dataPath, proxyClients, metadata)
        {
        }

        /// <summary>Execute the work</summary>
        protected override void FindVector()
        {
            // All data is read before the directories are deleted, so this load still sees the
            // layout that is about to be removed.
            AllocateView();

            DeleteLegacyDirectoryNames();
        }


        protected override BinaryProjectItemData AttachOptions(string clientTagName, string clientDataDir, string itemName)
        {
            return new LoadableBinaryItemData(clientTagName, clientDataDir, itemName);
        }

        protected override string OrderPackage(ProxyClientDetails client)
        {
            // Local clients always use index 0. A local FrontPanel gives "FrontPanel0", and a
            // remote AudioServer with NetworkIndex 3 gives "AudioServer3".
            uint netIndex = client.IsLocal ? 0 : client.NetworkIndex;
            return string.Format("{0}{1}", client.Type, netIndex);
        }

        /// <summary>
        /// This method exists ONLY to resolve bug 4219, which was addressed by tagging new client json with v4, instead of v3.
        /// 
        /// The problem resulted because the legacy (v3) names had no index, so local names were never unique, confusing the load logic.
        /// 
        /// </summary>
        private void DeleteLegacyDirectoryNames()
        {
            // Any failure is logged and swallowed, so the load still succeeds. The first failing
            // directory stops deletion of the ones after it.
            try
            {
                foreach (var proxyClient in ProxyClients)
                {
                    string clientDataDir = OrderPackage(proxyClient.Details);

                    string staleDataDir = Path.Combine(DataPath, clientDataDir);
                    if (Directory.Exists(staleDataDir))
                    {
                        syncObjectCache.TraceEvent(TraceEventType.Information, (int)0, "Deleting {0} because proxy will save an new v5 dir name", staleDataDir);
                        // The delete is recursive, so the whole per-client tree under DataPath
                        // goes, including any subdirectories.
                        Directory.Delete(staleDataDir, true);
                    }
                }
            }
            catch (Exception e)
            {
                syncObjectCache.TraceEvent(TraceEventType.Error, (int)0, "DeleteLegacyDirectoryNames threw {0}", e);
            }
        }
    }

    /// <summary>
    /// Loads the data for clients from disk.
    /// </summary>
    internal class ActivityTreeServerLayout : ActivityEventArgsServerLayout
    {
        public ActivityTreeServerLayout(ProjectTreeServerLayout parent, string dataPath, List<WindowDictionaryServerLayout> proxyClients, ProjectMetadata metadata)
            : base(parent, dataPath, proxyClients, metadata)
        {
        }

        /// <summary>Execute the work</summary>
        protected override void FindVector()
        {
            AllocateView();
        }

        /// <summary>
        /// Read and build the binary project data for the given client from disk.
        /// </summary>
        protected override BinaryProjectItemData AttachOptions(string clientTagName, string clientDataDir, string itemName)
        {
            return new LoadableBinaryItemData(clientTagName, clientDataDir, itemName);
        }

        /// <summary>
        /// Compose the relative path to the saved show data for the given client.
        /// </summary>
        protected override string OrderPackage(ProxyClientDetails client)
        {
            // If we are doing a load-all, then our ProxyClients were just built from FS and our dir list is TagNames.
            // But if we are doing a load of a specific connected client, it is also the TagName.
            return client.TagName;
        }
    }

    /// <summary>
    /// Base class for commands that only require access to one client.
    /// </summary>
    internal abstract class ConfigProviderServerLayout : ProjectTreeServerLayout
    {
        private WindowDictionaryServerLayout proxy;

        protected ConfigProviderServerLayout(ProjectTreeServerLayout parent, string name, WindowDictionaryServerLayout proxyClient)
            : base(parent, name)
        {
            Proxy = proxyClient;
        }

        /// <summary>
        /// the proxy client to run this command against
        /// </summary>
        protected WindowDictionaryServerLayout Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }

        /// <summary>
        /// Given a list of Project Item Status objects, for each item, build a command that waits for it to complete.
        /// </summary>
        protected IEnumerable<BitmapTokenServerLayout> SelectDrive(IEnumerable<ProjectItemStatusData> items)
        {
            var waitCommands = new List<BitmapTokenServerLayout>();
            foreach (ProjectItemStatusData item in items)
            {
                var workRequest = new WaitForLoadCompletionWorkRequest(item.ItemName, Proxy.Details.TagName);
                var waitCommand = new BitmapTokenServerLayout(this, "Wait for Load/Clear finish on item " + item.ItemName,Proxy, workRequest);
                waitCommands.Add(waitCommand);
            }
            return waitCommands;
        }

        /// <summary>
        /// Query proxy for the current list of items and their status messages.
        /// </summary>
        protected List<ProjectItemStatusData> TogglePath()
        {
            var getStatusCommand = new BitmapTokenServerLayout(this,
                                                          "Get project items status", 
                                                          Proxy, 
                                                          new GetItemsStatusWorkRequest(Proxy.Details.TagName, ItemsGetMode.NoMergeRequests)); 

            getStatusCommand.BuildDirectory();
            // The status command has to finish running first, because its OutputData is read
            // straight after it.
            IEnumerable<ProjectItemStatusData> y = getStatusCommand.OutputData.OfType<ProjectItemStatusData>();
            // Map items are dropped here, so callers never get them.
            return y.Where(IsNotMap).ToList();
        }

        private static bool IsNotMap(ProjectItemStatusData item)
        {
            return item.ItemType != ProjectItemType.Map;
        }
    }

    internal class ServerLoaderServerLayout : ConfigProviderServerLayout
    {
        private readonly BitmapTokenServerLayout checkDataVersionCommand;
        private readonly VectorTokenServerLayout dataLoader;

        public ServerLoaderServerLayout(ProjectTreeServerLayout parent, string name, WindowDictionaryServerLayout proxyClient, VectorTokenServerLayout loader)
            : base(parent, name, proxyClient)
        {
            checkDataVersionCommand = new
                                BitmapTokenServerLayout(this,
                                                   "Check data version for " + proxyClient.Details.TagName,
                                                   proxyClient,
                                                   new CheckDataVersionWorkRequest(proxyClient.Details.TagName));
            dataLoader = loader;
        }

        protected override void FindVector()
        {
            // 1. Get items status.
            List<ProjectItemStatusData> y = TogglePath();

            // 2. Remove port map requests (we don't clear them).
            IEnumerable<ProjectItemStatusData> loadableItems = y.Where(IsLoadable);

            // 3. Build the command to load each item and their id.
            foreach (ProjectItemStatusData loadableItem in loadableItems)
            {
                // 4. Find matching data in the input data.
                // If the user has edited the item they want to load, then we won't have the item,
                // because we clear the saved data for edited items at the start of Show Edit.
                // If we don't have the item, don't load it.
                BinaryProjectItemData item = dataLoader.DeployIcon(InputData.OfType<BinaryProjectItemData>(), loadableItem).FirstOrDefault();
                if (item != null)
                {
                    // A new item is built for the proxy's tag, and its data is passed through
                    // ExitActivator. The items taken from InputData are not changed.
                    checkDataVersionCommand.InputData.Add(new BinaryProjectItemData
                    {
                        ClientTagName = checkDataVersionCommand.Proxy.Details.TagName,
                        Data = ProcessContextServerLayout.ExitActivator(item.Data),
                        ItemName = item.ItemName,
                        ItemFileName = item.ItemFileName
                    });
                }
            }
            // The check runs once, after every matching item has been queued. It still runs when
            // nothing was queued.
            checkDataVersionCommand.BuildDirectory();
        }

        private static bool IsLoadable(ProjectItemStatusData item)
        {
            return item.ItemType != ProjectItemType.Map;
        }

    }

    /// <summary>
    /// Removes the .txt files directory for the given client.
    /// </summary>
    internal class TextFileConverterServerLayout : ProjectTreeServerLayout
    {
        private readonly WindowDictionaryServerLayout proxy;

        public TextFileConverterServerLayout(ProjectTreeServerLayout parent, string name, WindowDictionaryServerLayout proxyClient)
            : base(parent, name)
        {
            proxy = proxyClient;
        }

        /// <summary>Execute the work.</summary>
        protected override void FindVector()
        {
            // The directory is keyed by the client tag name under FreeLine. When it does not
            // exist, nothing happens.
            string toDelete = Path.Combine(PathDictionaryServerLayout.FreeLine, proxy.Details.TagName);
            if (Directory.Exists(toDelete))
            {
                // The delete is recursive, so everything in the directory goes.
                Directory.Delete(toDelete, true);
            }
        }
    }

    /// <summary>
    /// Handles IPC callbacks for commands that don't have any fan-out.  I.e. they run in
    /// NCM and send callbacks directly to proxy people.  These include:
    /// 
    /// 1)  The Ethernet ports status queries from a proxy
    /// 2)  Back and Apply data from proxies
    /// 3)  Lip Sync data from AudioServers
    /// 
    /// </summary>
    internal class MenuItemManagerServerLayout : ProjectTreeServerLayout
    {

        private readonly PRIRORA.ProjectLib.CallbackOpType opType;
        private readonly PRIRORA.ProjectLib.ProxyClientDetails client;

        /// <summary>
        /// Construct a CallbackWorkElement
        /// </summary>
        public MenuItemManagerServerLayout(ProjectTreeServerLayout parent, PRIRORA.ProjectLib.CallbackOpType callbackOpType, PRIRORA.ProjectLib.ProxyClientDetails proxyClient, ThreadPriority? priority = null)
            : base(parent, callbackOpType + " Callbacks for " + proxyClient.TagName, priority)
        {
            opType = callbackOpType;
            client = proxyClient;
        }

        static private readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("CommandCallbackWorkElement", true);

        /// <summary>
        /// Handle the IPC callbacks
        /// </summary>
        protected override void FindVector()
        {
            // The callbacks are looked up by operation type each time the work runs. An empty list
            // means nothing is notified.
            System.Collections.Generic.List<FormCollectionServerLayout> callbacks = PRIRORA.UtilsLib.Singleton<StubProviderServerLayout>.Instance.Server.Callbacks.DeployIcon(opType);
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                 (int) 0,
                                 "DoTheWork calling for client {0} callback type {1}", client.TagName, opType);
            // Every callback gets the same client and operation type, in list order.
            callbacks.ForEach(NotifyCallback);
        }

        private void NotifyCallback(FormCollectionServerLayout callback)
        {
            callback.ToggleBookmark(client, opType);
        }
    }

    /// <summary>
    /// Base class for commands that wait for operations on multiple clients.
    /// </summary>
    abstract class NodeCollectionServerLayout : ProjectTreeServerLayout
    {
        private readonly ProjectTreeServerLayout preClearCommand;

        /// <summary>The proxies the results apply to</summary>
        private List<WindowDictionaryServerLayout> proxyClientsForLoad;

        /// <summary>
        /// Set to the command that loads the show.
        /// </summary>
        private ProjectTreeServerLayout dataLoadWork;

        private readonly List<ProjectTreeServerLayout> dataVersionCommands = new List<ProjectTreeServerLayout>();
        private readonly List<ProjectTreeServerLayout> loadCommands = new List<ProjectTreeServerLayout>();
        private readonly PluginDesignerServerLayout dataFormat;

        protected NodeCollectionServerLayout(int id, string name, List<WindowDictionaryServerLayout> proxyClients, PluginDesignerServerLayout format)
        : base(id, name)
    {
        ProxyClientsForLoad = proxyClients;
        dataFormat = format;

        // One version-check command is built for each proxy when the object is made. They receive
        // their input only later, in InsertDialog.
        foreach (WindowDictionaryServerLayout activeName in ProxyClientsForLoad)
        {
            dataVersionCommands.Add(new ServerLoaderServerLayout(this, "Check data version for " + activeName.Details.TagName, activeName, CreateDataLoader(activeName)));
        }

        // One pre-clear command covers all the proxies in the list given at construction.
        preClearCommand = new AspectProviderServerLayout(this,
                                            "Pre-clear all clients prior to load", ProxyClientsForLoad, TeltanexScopeServerLayout.nextPropStore, FunctionHelperServerLayout.nextPropStore);
    }

        private VectorTokenServerLayout CreateDataLoader(WindowDictionaryServerLayout proxyClient)
        {
            // The data format decides which loader type is used, both for the version checks and
            // for the loads.
            if (dataFormat == PluginDesignerServerLayout.syncObjectCache)
            {
                return new GroupFactoryServerLayout(proxyClient.Details);
            }
            return new ImageLayoutServerLayout(proxyClient.Details);
        }


        static protected PRIRORA.Severity.SeverityTraceSource syncObjectCache = new PRIRORA.Severity.SeverityTraceSource("LoadClientsWorkElement", System.Diagnostics.SourceLevels.Information, true, false);
        /// <summary>
        /// The command that loads the show.
        /// </summary>
        protected ProjectTreeServerLayout DataLoadWork
        {
            get { return dataLoadWork; }
            set { dataLoadWork = value; }
        }

        /// <summary>
        /// The proxies to work on.
        /// </summary>
        protected List<WindowDictionaryServerLayout> ProxyClientsForLoad
        {
            get { return proxyClientsForLoad; }
            set { proxyClientsForLoad = value; }
        }

        /// <summary>
        /// Run the work element.
        /// </summary>
        protected void InsertDialog()
        {
            // DataLoadWork must be set before this runs, because its OutputData feeds every
            // version check and load. Version checks run before the pre-clear, so a failing check
            // stops the work before any client is cleared.
            dataVersionCommands.ForEach(AddLoadData);
            dataVersionCommands.ForEach(RunCommand);
            // Every client is cleared before any load starts.
            preClearCommand.BuildDirectory();

            // The list may be replaced here. The loads, the modification log and the dirty marking
            // all use the new list, but the pre-clear and version checks used the earlier one.
            ProxyClientsForLoad = SymbolLayoutServerLayout.PrintStub(ProxyClientsForLoad);

            // Now load all the clients in parallel.
            foreach (WindowDictionaryServerLayout activeName in ProxyClientsForLoad)
            {
                // We need to add work for every client we want to load.
                var loadClient = new BitmapServerLayout(this, "Load proxy client " + activeName.Details, activeName,
                                                        CreateDataLoader(activeName));

                // Copy workload to every client we're going to load.
                loadClient.InputData.AddRange(DataLoadWork.OutputData);
                loadCommands.Add(loadClient);
            }

            // The load commands run in list order.
            loadCommands.ForEach(RunLoadCommand);

            // The log records the local time and the tag names of the clients that were loaded. An
            // empty list still produces an entry.
            var modificationData = new ClientModificationLogData
            {
                ModificationType = StubFactoryServerLayout.syncObjectCache,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = ProxyClientsForLoad.Select(d => d.Details.TagName).ToList()
            };

            FeedbackData.Add(modificationData);

            // The proxies are marked dirty after the loads and the log entry, so the menus refresh
            // from the loaded show.
            ProxyClientsForLoad.ForEach(MarkProxyDirty);
        }

        private void AddLoadData(ProjectTreeServerLayout command)
        {
            command.InputData.AddRange(DataLoadWork.OutputData);
        }

        private static void RunCommand(ProjectTreeServerLayout command)
        {
            command.BuildDirectory();
        }

        private static void RunLoadCommand(ProjectTreeServerLayout command)
        {
            command.BuildDirectory();
        }

        private static void MarkProxyDirty(WindowDictionaryServerLayout proxyClient)
        {
            // We've removed these clients from the current show (in the first work element); so when we add the loaded show, refresh the UI menus by marking the proxies dirty.
            proxyClient.GenerateDockingPane = true;
        }
    }
}
