/*
 * Loads, restores, copies and tidies project data for proxy clients as a tree of work elements,
 * each started with Run. A load first finds or unzips a data directory. It then reads and
 * validates the project metadata, and picks one of three client loaders by major version: 1 or
 * below, 2 to 4, or above 4. The three loaders differ in how they name client directories, wrap
 * item data and clean up afterwards. Other elements run callbacks, shut down a client's items last
 * first, copy one client's data to another, and delete temp directories. Elements pass results
 * through their InputData, OutputData and FeedbackData lists, which callers read after Run
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ModelCompatibility;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;
using File = System.IO.File;


namespace Project
{
    /// <summary>
    /// Reads project metadata from one folder and checks it against the console. On success it adds
    /// a single XmlMetadataWrapper to both OutputData and FeedbackData, and GetMetadata reads that
    /// wrapper after Run.
    /// </summary>
    class ReadMetadataWorkElement : WorkElement
    {
        /// <summary>
        /// Highest accepted major version: a project at 6 or above fails CheckMajorVersion, so 5 is
        /// the only version that reaches the memory-dictionary loader.
        /// </summary>
        private const int MaxMajorVersion = 5;

        readonly string m_folder;

        public ReadMetadataWorkElement(WorkElement parent, string folder)
            : base(parent, "Read client metadata")
        {
            m_folder = folder;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ReadMetadataWorkElement", SourceLevels.Information);

        /// <summary>
        /// Reading and every check come before anything is published, so a rejected project throws
        /// without adding a wrapper to either list.
        /// </summary>
        protected override void DoTheWork()
        {
            ProjectMetadata metadata = ReadTheMetadata();

            TestDataCompatibility(metadata);

            // The same wrapper object goes to both lists, so consumers of OutputData and
            // FeedbackData share one instance built from the metadata that was read.
            var metaWrapper = new XmlMetadataWrapper {Metadata = new ProjectMetadata(metadata)};
            OutputData.Add(metaWrapper);
            FeedbackData.Add(metaWrapper);

            trace.TraceEvent(TraceEventType.Information, 0, "Showfile metadata:");
            trace.TraceEvent(TraceEventType.Information, 0, metadata.ToLogString());
        }

        /// <summary>
        /// Each failure path sets UserErrorMessage before throwing, so the user gets a short
        /// readable message while the exception and trace carry the detail.
        /// </summary>
        private ProjectMetadata ReadTheMetadata()
        {
            if (!Directory.Exists(m_folder))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Cannot find directory \"{0}\"", m_folder);
                UserErrorMessage = "Missing data path for showfile metadata.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            ProjectMetadata metadata;
            try
            {
                metadata = MetadataUtils.LoadMetadataFromDir(m_folder);
                // A null result is turned into an exception inside the try, so it gets the same
                // trace entry and user message as a deserialization failure.
                if (metadata == null)
                    throw new NullReferenceException("Null metadata!");
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", e);
                UserErrorMessage = "Bad or incompatible data during load.";
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }

            return metadata;
        }

        /// <summary>
        /// The checks run in this order and each throws on failure, so only the first mismatch is
        /// reported; a project with both a bad model and a too-new version reports only the model.
        /// </summary>
        private void TestDataCompatibility(ProjectMetadata metadata)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "TestDataCompatibility: got metadata {0}", metadata.ToDiagString());

            CheckModel(metadata);

            CheckMajorVersion(metadata);

            CheckSampleRate(metadata);
        }

        private void CheckModel(ProjectMetadata metadata)
        {
            // The project's model must appear in ModelsToLoadFrom; the console's current model is
            // read only to build the messages.
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(metadata.SystemModel))
            {
                var projectModel = metadata.SystemModel;
                var consoleModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                trace.TraceEvent(TraceEventType.Error, 0, "Cannot load a project from {0} on {1}.", projectModel, consoleModel);
                UserErrorMessage = string.Format("Cannot load a project from {0} on {1}.", projectModel, consoleModel);
                // The exception text names the console model first, while the user message names
                // the project model first.
                throw new InvalidDataException(string.Format("Incompatible project data model. Us {0}, data {1}.", consoleModel, projectModel));
            }
        }

        private void CheckMajorVersion(ProjectMetadata metadata)
        {
            // For example, MajorVersion 5 passes, while 6 throws and the user sees "Version too
            // new (v6)".
            if (metadata.MajorVersion > MaxMajorVersion)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}", MaxMajorVersion, metadata.MajorVersion);
                UserErrorMessage = string.Format("Cannot load this show. Version too new (v{0}).", metadata.MajorVersion);
                throw new InvalidDataException(string.Format("Incompatible project data major version. Us {0}, data {1}", MaxMajorVersion, metadata.MajorVersion));
            }
        }

        private void CheckSampleRate(ProjectMetadata metadata)
        {
            // The check is skipped entirely when interop mode is supported or processing does not
            // depend on sample rate; otherwise the rates must match exactly.
            if (!Options.Options.SupportsInteropMode
                && !Options.Options.HasSampleRateAgnosticProcessingCapabilities)
            {
                // The current sample rate setting is read through the generic enum viewer so it
                // can be compared with the metadata's SampleRate value.
                var currentHardwareSampleRate = ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue();
                if (metadata.SystemSampleRate != currentHardwareSampleRate)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Incompatible sample rate. Us {0}, data {1}", currentHardwareSampleRate, metadata.SystemSampleRate);
                    UserErrorMessage = string.Format("Cannot load a show with {0} sample rate on console set to {1} sample rate.", metadata.SystemSampleRate.ToDescription(), currentHardwareSampleRate.ToDescription());
                    throw new InvalidDataException(string.Format("Incompatible sample rate. Us {0}, data {1}", currentHardwareSampleRate, metadata.SystemSampleRate));
                }
            }
        }
    }

    /// <summary>
    /// Loader for projects at major version 0 or 1. It replaces the saved client list with two
    /// fixed local clients, runs the join, and then deletes the files listed for the two type-based
    /// folders.
    /// </summary>
    class LoadClientData1WorkElement : ClientManagerActivityService
    {
        public LoadClientData1WorkElement(WorkElement parent, string dataPath, List<ProxyClient> clients, ProjectMetadata projectData) :
            base(parent, dataPath, clients, projectData)
        {
        }

        /// <summary>
        /// Load level 0 configuration data for Client 1 (including all local clients)
        /// </summary>
        protected override void DoTheWork()
        {
            // The saved client list is rebuilt before the join, and the folder files are deleted
            // only after the join has read them.
            LoadAllVersion1ClientData();
            JoinDockingPane();

            // These are the type-based folders the join read (type + "0"). The files listed
            // for each folder are deleted after the join.
            ClearVersion1ClientFiles(ComponentType.LocalAudioServer.ToString() + "0");
            ClearVersion1ClientFiles(ComponentType.LocalFrontPanel.ToString() + "0");
        }

        private void LoadAllVersion1ClientData()
        {
            containerInstance.TraceEvent(TraceEventType.Information, 0, "LoadAllVersion1ClientData called for {0}", Metadata.FullPathOnDisk);
            
            // Clearing discards whatever clients the metadata listed, so the list holds exactly
            // these two local entries at network index 1, tagged LocalAudioServer1 and
            // LocalFrontPanel1.
            Metadata.SavedClients.Clear();

            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalAudioServer, "localhost", "dummy", 1), "127.0.0.1", true) { TagName = "LocalAudioServer1" });
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalFrontPanel, "localhost", "dummy", 1), "127.0.0.1", true) { TagName = "LocalFrontPanel1" });
        }

        private void ClearVersion1ClientFiles(string action)
        {
            // The argument is a folder name under DataPath, not an operation; every file name
            // DeployBookmark returns for that folder is deleted.
            containerInstance.TraceEvent(TraceEventType.Information, 0, "ClearVersion1ClientFiles called for {0}", action);

            var messagelog = DeployBookmark(Path.Combine(DataPath, action));
            foreach (string filename in messagelog)
            {
                // A delete that throws ends the loop and leaves DoTheWork with the remaining files
                // still in place.
                File.Delete(filename);
            }
        }

        /// <summary>
        /// Each item is wrapped as legacy data together with a fresh memory stream and an LZ4
        /// compressing stream that writes into it, so both streams travel with the item.
        /// </summary>
        protected override BinaryProjectItemData SaveView(string directoryName, string type, string rawData)
        {
            var stream = new MemoryStream();
            var conpression = new LZ4.LZ4Stream(stream, System.IO.Compression.CompressionMode.Compress, false, 1048576);

            return new LegacyProjectItemData(directoryName, type, rawData) { MemStream = stream, CompressionStream = conpression };
        }

        protected override string RegisterAssembly(ProxyClientDetails proxyDetails)
        {
            // Only the local client at network index 1 gets a real directory name, type plus "0":
            // LocalAudioServer gives "LocalAudioServer0", which matches the folders cleared in
            // DoTheWork. Every other client maps to "dummy".
            if (proxyDetails.IsLocal && proxyDetails.NetworkIndex == 1)
            {
                // this is the first local client. Generate it's name
                return string.Format("{0}{1}", proxyDetails.Type.ToString(), 0);
            }
            else
            {
                return "dummy";
            }
        }
    }

    /// <summary>
    /// Loader for projects at major versions 2 to 4. It names each client's directory by type and
    /// index, joins, and then deletes those directories.
    /// </summary>
    class LoadClientPathInfoWorkElement : ClientManagerActivityService
    {
        public LoadClientPathInfoWorkElement(WorkElement parent, string dataPath, List<ProxyClient> clients, ProjectMetadata projectData) :
            base(parent, dataPath, clients, projectData)
        {
        }

        protected override void DoTheWork()
        {
            // Deletion runs after the join so the client directories are read before they are
            // removed.
            JoinDockingPane();
            DeleteLegacyDirectoryNames();
        }

        protected override BinaryProjectItemData SaveView(string directoryName, string type, string rawData)
        {
            return new LoadableBinaryItemData(directoryName, type, rawData);
        }

        protected override string RegisterAssembly(ProxyClientDetails proxyDetails)
        {
            // A local client always uses index 0 and a remote client uses its NetworkIndex. For
            // example, a remote client of type T at index 3 maps to "T3", and a local one maps to
            // "T0".
            uint index = proxyDetails.IsLocal ? 0 : proxyDetails.NetworkIndex;
            return string.Format("{0}{1}", proxyDetails.Type.ToString(), index);
        }

        private void DeleteLegacyDirectoryNames()
        {
            // Any failure while deleting is logged and swallowed, so the load still succeeds. A
            // failure partway through leaves the later directories in place.
            try
            {
                // Deleting legacy (pre v5) data dir for client
                foreach (var clientName in ProxyClients.Select(client => RegisterAssembly(client.Details)))
                {
                    string dirName = Path.Combine(DataPath, clientName);
                    if (Directory.Exists(dirName))
                    {
                        containerInstance.TraceEvent(TraceEventType.Information, 0, "Deleting {0} because proxy will save an new v5 dir name", dirName);
                        // Recursive delete removes the whole directory tree; a name whose
                        // directory does not exist is skipped.
                        Directory.Delete(dirName, true);
                    }
                }
            }
            catch (Exception e)
            {
                containerInstance.TraceEvent(TraceEventType.Error, 0, "DeleteLegacyDirectoryNames threw {0}", e);
            }
        }

        private bool IsClientDirectoryName(string dirName)
        {
            // Exact string comparison against the name RegisterAssembly gives for each proxy
            // client; true if any client matches.
            return ProxyClients.Any((client) => RegisterAssembly(client.Details).Equals(dirName));
        }
    }

    /// <summary>
    /// Loader for projects at major version 5. Client directories are named by TagName, and it only
    /// joins, deleting nothing.
    /// </summary>
    class LoadClientMemoryDictionaryWorkElement : ClientManagerActivityService
    {
        public LoadClientMemoryDictionaryWorkElement(WorkElement parent, string dataPath, List<ProxyClient> clients, ProjectMetadata projectData) :
            base(parent, dataPath, clients, projectData)
        {
        }

        protected override void DoTheWork()
        {
            JoinDockingPane();
        }

        protected override BinaryProjectItemData SaveView(string directoryName, string type, string rawData)
        {
            return new LoadableBinaryItemData(directoryName, type, rawData);
        }

        protected override string RegisterAssembly(ProxyClientDetails proxyDetails)
        {
            return proxyDetails.TagName;
        }
    }

    /// <summary>
    /// Collects the data header of each of one client's project items, except upgrader modules, and
    /// sends them all to a single version-check request for that client.
    /// </summary>
    class LoadClientInfoWorkElement : ResourceTypeActivityService
    {
        private readonly ClientWorkElement m_checkVersionWork;
        private readonly DirectoryTableActivityService m_itemSource;

        public LoadClientInfoWorkElement(WorkElement parent, string name, ProxyClient client, DirectoryTableActivityService itemSource) :
            base(parent, name, client)
        {
            // The version-check element is built once here with an empty input list; DoTheWork
            // fills the list and runs it.
            m_checkVersionWork = new ClientWorkElement(this, client, new CheckDataVersionWorkRequest(client.Details.TagName));
            m_itemSource = itemSource;
        }

        protected override void DoTheWork()
        {
            IEnumerable<ProjectItemStatusData> xmlList = from projectItem in RebuildMenuItem()
                                                       where projectItem.ItemType != ProjectItemType.UpgraderModule
                                                       select projectItem;
            foreach (var xmlItem in xmlList)
            {
                // The matching item is looked up among this element's binary inputs and the first
                // match is used; an item with no match is skipped without error.
                var projectItem = m_itemSource.LoadActivity(InputData.OfType<BinaryProjectItemData>(), xmlItem).FirstOrDefault();
                if (projectItem != null)
                {
                    // Only the header extracted from the item's data is forwarded, tagged with the
                    // checking proxy's tag name, together with the item's names.
                    m_checkVersionWork.InputData.Add(new BinaryProjectItemData { ClientTagName = m_checkVersionWork.Proxy.Details.TagName, Data = ClientDataHeader.ExtractDataheader(projectItem.Data), ItemName = projectItem.ItemName, ItemFileName = projectItem.ItemFileName });
                }
            }

            // Runs once after every item has been queued; if nothing matched, it runs with an
            // empty input list.
            m_checkVersionWork.Run();
        }
    }

    /// <summary>
    /// Deletes a temp request dir
    /// </summary>
    class QuashClientDirWorkElement : WorkElement
    {
        private readonly ProxyClient m_proxyClient;

        public QuashClientDirWorkElement(WorkElement parent, string name, ProxyClient client)
            : base(parent, name)
        {
            m_proxyClient = client;
        }

        protected override void DoTheWork()
        {
            // The temp directory is named by the client's tag name under the project temp dir; it
            // is deleted recursively, and a missing directory is not an error.
            var dirName = Path.Combine(SystemFilePaths.ProjectTempDir, m_proxyClient.Details.TagName);
            if (Directory.Exists(dirName))
            {
                Directory.Delete(dirName, true);
            }
        }
    }

    /// <summary>
    /// Invoke a user's callback for a given task type
    /// </summary>
    class CommandCallbackWorkElement : WorkElement
    {
        private readonly CallbackOpType m_callbackType;
        private readonly ProxyClientDetails m_proxyDetails;

        public CommandCallbackWorkElement(WorkElement parent, CallbackOpType callbackType, ProxyClientDetails proxyDetails, ThreadPriority? priority = null)
            :
                base(parent, callbackType + " Callbacks for " + proxyDetails.TagName, priority)
        {
            m_callbackType = callbackType;
            m_proxyDetails = proxyDetails;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CommandCallbackWorkElement");

        protected override void DoTheWork()
        {
            // Fetches the callbacks registered for this operation type on the project server.
            List<IProjectCallback> list = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks.LoadActivity(m_callbackType);
            trace.TraceEvent(TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", m_proxyDetails.TagName, m_callbackType);

            // Callbacks run in list order on this thread, and a callback that throws stops the
            // ones after it.
            list.ForEach(callback => callback.DoCallback(m_proxyDetails, m_callbackType));
        }
    }

    /// <summary>
    /// Requests a safe shutdown of each project item of a client, last item first
    /// </summary>
    class SafeShutdownClientWorkElement : ResourceTypeActivityService
    {
        public SafeShutdownClientWorkElement(WorkElement parent, string name, ProxyClient client)
            : base(parent, name, client)
        {
        }

        protected override void DoTheWork()
        {
            // Each shutdown request runs to completion before the next starts, and its description
            // goes to FeedbackData afterwards, so feedback order matches shutdown order. A request
            // that throws stops the rest.
            foreach (WorkElement work in GetShutdownWork())
            {
                work.Run();
                FeedbackData.Add(new WorkElementStringData { StringData = work.Info.UserDescription });
            }
        }

        private IEnumerable<WorkElement> GetShutdownWork()
        {
            var works = new List<WorkElement>();
            List<ProjectItemStatusData> items = RebuildMenuItem();
            // Reversing the list makes the last item shut down first: items A, B, C shut down as
            // C, B, A.
            items.Reverse();
            works.AddRange(CreateShutdownElements(items));
            return works;
        }

        private IEnumerable<ClientWorkElement> CreateShutdownElements(IEnumerable<ProjectItemStatusData> items)
        {
            // ToList builds every shutdown element up front, in the reversed order.
            return items.Select(item => CreateShutdownElement(item)).ToList();
        }

        private ClientWorkElement CreateShutdownElement(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy, new SafeShutdownWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }

    /// <summary>
    /// Copies one client's data to another client and saves it to the background dir
    /// </summary>
    class CopyProxyClientWorkElement : ImageFactoryActivityService
    {
        private readonly WorkElement m_saveWork;
        private readonly WorkElement m_metadataWork;
        private readonly GroupLoaderActivityService m_backgroundCopy;
        private readonly ProxyClientDetails m_targetDetails;

        public CopyProxyClientWorkElement(int id, string name, ProxyClient source, ProxyClient target)
            : base(id, name, new List<ProxyClient> { target }, XmlFileOptionsActivityService.categoryHeader)
        {
            m_targetDetails = target.Details;
            // The data load reads the source client in copy mode, and its output is the data saved
            // for the target.
            DataLoadWork = new SolutionSettingsActivityService(this, "Copy proxy client " + source.Details, source, SaveRequestDataMode.Copy);
            m_saveWork = new BookmarkListActivityService(this, SystemFilePaths.ProjectTempDir, null);
            m_metadataWork = new PluginScopeActivityService(this, "Create file metadata after sync", SystemFilePaths.ProjectTempDir, new List<ProxyClientDetails> { m_targetDetails });
            m_backgroundCopy = new GroupLoaderActivityService(this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            // Order matters: load, retag, queue the data, run metadata and queue its output, add
            // the XML file, then save. Everything the save needs must be in its InputData before
            // it runs, and the background copy runs last so it sees the saved files.
            DataLoadWork.Run();
            foreach (var itemData in DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                // Retagging makes the saved items belong to the target client rather than the
                // source.
                itemData.ClientTagName = m_targetDetails.TagName;
            }

            m_saveWork.InputData.AddRange(DataLoadWork.OutputData);
            m_metadataWork.Run();
            m_saveWork.InputData.AddRange(m_metadataWork.OutputData);
            AddXmlFile();
            m_saveWork.Run();
            m_backgroundCopy.Run();
        }
    }

    /// <summary>
    /// Loads a project from a zip archive: it unpacks PathToZip into the project temp dir, runs the
    /// version-dependent load from there, then adds the XML file. PathToZip must be set before Run.
    /// </summary>
    internal class UnzipProjectWorkElement : ProjectTypeActivityService
    {
        public UnzipProjectWorkElement(int id, string name, List<ProxyClient> clients)
            : base(id, name, clients)
        {
            DataDirectoryPath = SystemFilePaths.ProjectTempDir;
        }

        public string PathToZip { get; set; }

        protected override void DoTheWork()
        {
            // unzip the archive into the temp dir
            var zipWorker = new ZipWorkElement(this, "UnZip data archive", PathToZip, DataDirectoryPath, ZipMode.Uncompress);

            zipWorker.Run();
            PrintMethod();
            AddXmlFile();
        }
    }

    /// <summary>
    /// Shared base for project loads. It holds the client list, which must not be empty, and the
    /// data directory; subclasses set DataDirectoryPath before calling PrintMethod.
    /// </summary>
    internal abstract class ProjectTypeActivityService : ImageFactoryActivityService
    {
        private ReadMetadataWorkElement m_metadataLoad;
        private readonly List<ProxyClient> m_clients;
        string m_dataDirectoryPath;

        protected ProjectTypeActivityService(int id, string name, List<ProxyClient> clients)
            : base(id, name, clients, XmlFileOptionsActivityService.containerInstance)
        {
            this.m_clients = clients;
            // An empty client list fails in the constructor, with the user message set before the
            // throw.
            if (!m_clients.Any())
            {
                UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException("No clients for load!");
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LoadClientsFromFileWorkElement", SourceLevels.Information);

        /// <summary>
        /// Both the metadata read and the chosen loader use this path, so it must point at the
        /// unpacked data before PrintMethod runs.
        /// </summary>
        protected string DataDirectoryPath
        {
            get { return m_dataDirectoryPath; }
            set { m_dataDirectoryPath = value; }
        }

        /// <summary>
        /// Launch a metadata reader and decide which reader will load the data
        /// </summary>
        protected void PrintMethod()
        {
            var projectData = GetMetadata();

            // Examples: version 0 or 1 uses the version-1 loader, 3 uses the path-info loader, and
            // 5 uses the memory-dictionary loader. Versions above 5 do not get here, because the
            // metadata check throws first.
            if (projectData.MajorVersion <= 1)
            {
                DataLoadWork = new LoadClientData1WorkElement(this, DataDirectoryPath, m_clients, projectData);
            }
            else if (projectData.MajorVersion <= 4)
            {
                DataLoadWork = new LoadClientPathInfoWorkElement(this, DataDirectoryPath, m_clients, projectData);
            }
            else
            {
                DataLoadWork = new LoadClientMemoryDictionaryWorkElement(this, DataDirectoryPath, m_clients, projectData);
            }

            // The chosen loader replaces any previous DataLoadWork and runs synchronously.
            DataLoadWork.Run();
        }

        /// <summary>
        /// run a metdata worker to evaluate the type of metadata being read
        /// </summary>
        /// <returns></returns>
        private ProjectMetadata GetMetadata()
        {
            // Run a metadataload to determine the project version.
            m_metadataLoad = new ReadMetadataWorkElement(this, DataDirectoryPath);
            // A fresh metadata reader is created on every call and runs against the current
            // DataDirectoryPath.
            m_metadataLoad.Run();
            XmlMetadataWrapper metaWrapper = m_metadataLoad.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();
            // This guards against a run that produced no wrapper, or a wrapper without metadata;
            // both end the load with a user message.
            if (metaWrapper == null || metaWrapper.Metadata == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Null metadata generated!");
                UserErrorMessage = "No valid metadata found in archive.";
                throw new NullReferenceException("Null metadata");
            }
            return metaWrapper.Metadata;
        }
    }

    /// <summary>
    /// Restores the latest saved data for one client when restore information exists; otherwise it
    /// clears the project data and the clients.
    /// </summary>
    internal class LoadClientsFromLatestWorkElement : ProjectTypeActivityService
    {
        private readonly ProxyClientDetails m_lastDetails;
        private readonly ToolboxScopeActivityService m_restoreInfo;

        public LoadClientsFromLatestWorkElement(int id, string name, ProxyClient client)
            : base(id, name, new List<ProxyClient> { client })
        {
            m_lastDetails = client.Details;
            // Restore information comes from the project server's client list and is used for the
            // lookup, the logging and both follow-up calls.
            m_restoreInfo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LoadClientFromLatestWorkElement", SourceLevels.Information);

        protected override void DoTheWork()
        {
            try
            {
                var path = new NetworkAttributeActivityService(trace);

                // The call fills in path; true means path names a usable restore source, and false
                // falls back to clearing.
                if (m_restoreInfo.IncreaseAction(m_lastDetails, path))
                {
                    m_restoreInfo.DeployDockingPane(m_lastDetails);

                    LoadFromRestorePath(path);
                }
                else
                {
                    // problem or no restore data. just clear the clients
                    RestoreData();
                }

                // Runs after either branch completes, but not when loading or clearing throws.
                m_restoreInfo.InsertTeltanex(m_lastDetails);
            }
            catch (Exception exception)
            {
                // Any failure is logged here and rethrown unchanged to the caller.
                trace.TraceEvent(TraceEventType.Error, 0, "DoTheWork: encountered exception: {0}", exception);
                throw;
            }
        }

        // no user or factory data found.
        // just clear clients and leave for loads
        private void RestoreData()
        {
            // Project state is cleared first, then a clear of the load clients waits for async
            // tasks and removes both client and file-system data.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ClearProjectData();

            var init = new ClearClientsWorkElement(this, "Fail-safe client clear during restore", ProxyClientsForLoad, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
            init.Run();
        }

        private void LoadFromRestorePath(NetworkAttributeActivityService path)
        {
            // The source is logged before any directory is set or data is unpacked.
            LogRestoreSource(path);

            // For this source the data is an archive, unpacked into the temp dir that becomes the
            // data directory; any other source uses the background path directly, without
            // unpacking.
            if (path.Source == NetworkAttributeActivityService.ActivityConverterActivityService.logCount)
            {
                DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                CopyData(path.CurZipDataPath);
            }
            else
            {
                DataDirectoryPath = path.CurBgndPath;
            }

            // DataDirectoryPath is set on both branches before this call, which reads metadata and
            // loads from it.
            PrintMethod();

            AddXmlFile();
        }

        void LogRestoreSource(NetworkAttributeActivityService path)
        {
            string showType;
            string bestData;

            // Affects only the log text: the background form shows both the background path and
            // the archive path, and the other form shows only the archive path.
            if (path.Source == NetworkAttributeActivityService.ActivityConverterActivityService.containerInstance)
            {
                showType = "background";
                bestData = string.Format(@"{0} ""{1}""", path.CurBgndPath, path.CurZipDataPath);
            }
            else
            {
                // normal user data restore
                showType = "user";
                bestData = path.CurZipDataPath;
            }

            // The value from IncreaseWindow appears in the parentheses at the end of the message.
            var outMsg = string.Format("Restoring last {0} data to {1} from {2} ({4})", showType, m_lastDetails.TagName, bestData, path.CurZipDataPath, m_restoreInfo.IncreaseWindow(m_lastDetails));
            trace.TraceEvent(TraceEventType.Information, 0, outMsg);
        }

        private void CopyData(string dataArchivePath)
        {
            // unzip the archive into the data directory
            var unzipper = new ZipWorkElement(this, "UnZip data archive", dataArchivePath, DataDirectoryPath, ZipMode.Uncompress);
            unzipper.Run();
        }
    }
}
