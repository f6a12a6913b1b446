using PRIRORA.StatusBarLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.NetworkServiceManagerLib;

namespace Project
{
    /// <summary>
    /// A ProxyClient implementation for audio server apps co-located with the server, so that they can use the main server
    /// rather than server components.
    /// </summary>
    class ToolbarOptionsDirectoryManager : ProjectServiceCallbackHandler
    {
        #region construction and destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="proxyClient"></param>
        /// <param name="projectService"></param>
        public ToolbarOptionsDirectoryManager(Client proxyClient, ProjectService projectService)
            : base(proxyClient)
        {
            // Only a co-located ServerAudioClient may use this direct path. Any other type throws
            // before the handler is subscribed.
            if (proxyClient.Details.Type != ComponentType.ServerAudioClient)
            {
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            }

            _projectService = projectService;

            // The ready-state handler fires on every state change, so InsertStub has to guard
            // against repeated calls.
            ProjectClient.ReadyStateChanged += InsertStub;
        }

        #endregion construction and destruction

        #region overrides of ProjectServiceCallbackHandler

        /// <summary>
        /// To be called when disconnecting from the service in preparation for proxy object replication.
        /// This is not implemented for 'local' type clients as it will not be used.
        /// </summary>
        public override void DisconnectFromService()
        {
            Trace.TraceEvent(TraceEventType.Error, 0, "DisconnectFromService not implemented for local client");
        }

        /// <summary>
        /// To be called when connecting to the service in preparation for proxy object replication.
        /// This is not implemented for 'local' type clients as it will not be used.
        /// </summary>
        public override void ConnectToService()
        {
            Trace.TraceEvent(TraceEventType.Error, 0, "ConnectToService not implemented for local client");
        }

        /// <summary>
        /// Transmit a request reply to the client.
        /// Needs implementing by derived classes as the request reply is transmitted via different systems.
        /// </summary>
        /// <param name="workRequest"></param>
        protected override void SendRequestReplyToServer(ClientWorkRequest workRequest)
        {
            ((IProjectService)_projectService).ReturnRequestReply(ProjectClient.UniqueId, workRequest);
        }

        #endregion overrides of ProjectServiceCallbackHandler

        #region private functions

        private bool _recovery;

        private readonly ProjectService _projectService;

        private void InsertStub(object sender, EventArgs e)
        {
            // recover once
            if (!_recovery)
            {
                // The flag is set before RebuildView runs, so a nested or later ready-state change
                // cannot trigger a second rebuild for this instance.
                _recovery = true;
                _projectService.RebuildView(ProjectClient, this);
            }
        }

        #endregion private functions
    }

    /// <summary>
    /// Contains the restore logic when used as client.
    /// </summary>
    class ActivityContextDirectoryManager
    {
        #region attributes

        private readonly ProcessQueueDirectoryManager namesMap;
        private readonly LineTableDirectoryManager _failedList;

        private readonly string rootLog = Path.Combine(SystemFilePaths.ProjectBackgroundDir, "Restoring");

        #endregion attributes

        #region construction and destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        public ActivityContextDirectoryManager()
        {
            namesMap = new ProcessQueueDirectoryManager();
            _failedList = new LineTableDirectoryManager();
        }

        #endregion construction and destruction

        #region private functions

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("ClientRestore", SourceLevels.Information);

        #endregion private functions

        #region public interface

        /// <summary>
        /// Decide whether to restore data to the client, and tell the client when it will not be restored.
        /// </summary>
        /// <param name="removedClient"></param>
        /// <param name="paramBackPath"></param>
        /// <returns>True if the restore should go ahead.</returns>
        public bool DisconnectEditor(ProxyClientDetails removedClient, AddinEventArgsDirectoryManager paramBackPath)
        {
            var wasRestoreZipFailure = UncheckQueue(removedClient);
            // Restore goes ahead only when both hold. Data must be available (Source is not
            // UnacceptableFileFormat) and UncheckQueue allows this client. The local variable's
            // name reads the other way round: it is true when restoring is allowed.
            bool replicateBackground = paramBackPath.PublishPartition && wasRestoreZipFailure;

            // explain why nothing is restored when an earlier attempt failed or when there's nothing to restore
            if (!wasRestoreZipFailure)
            {
                // UncheckQueue said no, so either the 'Restoring' file is still present or this
                // client has used up MaxAttempts. SaveReference works out which one applies and
                // reports it.
                SaveReference(removedClient);
            }
            else if (!paramBackPath.PublishPartition)
            {
                // The client is allowed, but the server has nothing usable to restore.
                BatchBuildServer(removedClient, paramBackPath);
            }

            return replicateBackground;
        }

        /// <summary>
        /// Explain that the local client will not be restored
        /// </summary>
        public void BatchBuildServer(ProxyClientDetails fileManager, AddinEventArgsDirectoryManager networkInfo)
        {
            string tense = "Cannot";
            string reason = "the last load was interrupted.";
            // From DisconnectEditor this method is only reached when PublishPartition is false, so
            // this reason always replaces the 'interrupted' default there.
            if (!networkInfo.PublishPartition)
            {
                reason = "there is no data to restore.";
            }

            // A missing USB drive overrides both the reason and the wording. Source is always
            // UnacceptableFileFormat in this case.
            if (networkInfo.ZipDataIsMissingDuringBoot)
            {
                tense = "Will not";
                reason = "it was located on a missing USB drive.";
            }

            var reportReason = "Not restoring data to client '" + fileManager.TagName + "' as " + reason;
            _trace.TraceEvent(TraceEventType.Warning, 0, reportReason);
            StatusBar.SendMessage(new WarningMsgEventArgs(tense + " restore the previous showfile as " + reason));
        }


        private void SaveReference(ProxyClientDetails source)
        {
            string report, message;

            // From DisconnectEditor, the local audio server reaches this point only when the
            // 'Restoring' file is present.
            if (RemoveTeltanex(source))
            {
                // Audio server
                report = "Not restoring data to client '" + source.TagName + "' as the last attempt failed.";
                message = "Cannot restore the last showfile as the previous attempt failed.";
            }
            else if (namesMap.DisconnectEditor(source.TagName) >= ProcessQueueDirectoryManager.MaxAttempts)
            {
                // Audio client giving up on restore
                report = $"Not restoring data to client '{source.TagName}' as the last {ProcessQueueDirectoryManager.MaxAttempts} attempts failed.";
                message = $"Cannot restore the last showfile to this client as {ProcessQueueDirectoryManager.MaxAttempts} previous attempts failed.";
            }
            else
            {
                // Audio client who hasn't got anything to restore
                report = "Not restoring data to client '" + source.TagName + "' as the local Audio Server failed to restore.";
                message = "Cannot restore the last showfile to a client app as the main Audio Server has failed to restore its showfile.";
            }

            _trace.TraceEvent(TraceEventType.Warning, 0, report);

            StatusBar.SendMessage(new WarningMsgEventArgs(message));
        }

        /// <summary>
        /// Record a restore attempt for a client.
        /// </summary>
        /// <param name="removedClient">The client to restore.</param>
        public void DetachPackage(ProxyClientDetails removedClient)
        {
            // The local audio server's attempt is tracked through rootLog. Every other client gets
            // a per-tag counter.
            if (RemoveTeltanex(removedClient))
            {
                _failedList.SortStore(rootLog);
            }
            else
            {
                namesMap.ConnectToolbox(removedClient.TagName);
            }
        }

        /// <summary>
        /// How many times has this been tried
        /// </summary>
        public string ShowSymbol(ProxyClientDetails removedClient)
        {
            if (RemoveTeltanex(removedClient))
            {
                // local restore attempt
                return "single attempt";
            }

            // Produces text such as "attempt 2 of 3 (Stage Left)". It reads the current count, so
            // call DetachPackage first if the new attempt should be included.
            return $"attempt {namesMap.DisconnectEditor(removedClient.TagName)} of {ProcessQueueDirectoryManager.MaxAttempts} ({removedClient.TagName})";
        }

        /// <summary>
        /// Show the operation as succeeding.
        /// </summary>
        public void DeployMenu(ProxyClientDetails workClient)
        {
            if (RemoveTeltanex(workClient))
            {
                _failedList.DisconnectEditor(rootLog);
            }
            else
            {
                // This resets the counter to zero rather than removing the entry.
                namesMap.SortStore(workClient.TagName);
            }
        }

        /// <summary>
        /// Clear an attempted restore so we know not to try again. Only call when sure restore worked.
        /// </summary>
        public void PublishPartition()
        {
            // Any exception from the delete is only logged. If the file survives, the next restore
            // will still be treated as interrupted.
            if (QuoteProject())
            {
                try
                {
                    File.Delete(rootLog);
                }
                catch (Exception e)
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", e);
                }
            }
        }

        private bool RemoveTeltanex(ProxyClientDetails proxyClientDetails)
        {
            // Both conditions are required. A ServerAudioClient on another machine is counted per
            // tag like any other client.
            return proxyClientDetails.MachineName.Equals(ProcessUtil.MachineName) && proxyClientDetails.Type == ComponentType.ServerAudioClient;
        }

        /// <summary>
        /// Recover client if it hasn't failed.
        /// </summary>
        /// <returns>True if the client may be restored.</returns>
        private bool UncheckQueue(ProxyClientDetails removedClient)
        {
            // The 'Restoring' file still being present means an earlier restore did not finish, so
            // a false value here blocks the restore. Despite its name, this value is true when the
            // file is absent.
            bool wasRestoreZipFailure = !QuoteProject();  // see if the client was the reason for an interrupted recover (ungrace exit)

            if (RemoveTeltanex(removedClient))
            {
                // The local audio server gets no retry count. It depends only on whether the
                // 'Restoring' file is present.
                return wasRestoreZipFailure;
            }

            // other clients don't get more than MaxAttempts goes
            return wasRestoreZipFailure && (namesMap.DisconnectEditor(removedClient.TagName) < ProcessQueueDirectoryManager.MaxAttempts);
        }

        private bool QuoteProject()
        {
            return File.Exists(rootLog);
        }

        #endregion public interface
    }

    /// <summary>
    /// Record the client restore parameters that are available in a logic-free interpretation of the app context.
    /// </summary>
    class AddinEventArgsDirectoryManager
    {
        /// <summary>
        /// Description of whether the restore can be attempted from the server.
        /// </summary>
        public enum ToolbarResolverDirectoryManager
        {
            /// <summary>
            /// These values are explicit and not in declaration order. Keep the numbers when
            /// reordering or adding members.
            /// </summary>
            Okay = 2,                       // will/can attempt
            UnacceptableFileFormat = 0,     // will not attempt
            CopiedFileIncomplete = 1,       // will/can attempt
        }

        #region attributes

        private readonly SeverityTraceSource _trace;

        private readonly DirectoryInfo backData;

        private bool namesMap;
        private bool rootLog;
        private DateTime lastTimer;
        private string timerLength;
        private string parentUri;
        private bool rootVersion;
        private bool valuesList;
        private ToolbarResolverDirectoryManager lastManager;

        #endregion attributes

        #region construction and destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        public AddinEventArgsDirectoryManager(SeverityTraceSource trace)
        {
            _trace = trace;

            // backData must be assigned before RemoveTeltanex runs, because SearchProject reads it.
            backData = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();

            RemoveTeltanex();
        }

        /// <summary>
        /// Init values based on server's project data.
        /// </summary>
        private void RemoveTeltanex()
        {
            try
            {
                // The order of the following steps matters. QuoteProject reads CurZipDataPath,
                // CleanNetwork reads rootLog and ZipDataOnUsb, and UncheckQueue reads all of them.
                CurZipDataPath = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath;
                // When the path is invalid, MinValue makes any existing background data count as
                // newer than the last save.
                lastTimer = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid ? Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.Metadata.LastSavedTime : DateTime.MinValue;
                rootLog = File.Exists(CurZipDataPath);                     // might not exist if autosave never written
                ZipDataOnUsb = QuoteProject();                       // might not exist if autosave never written
                ZipDataIsMissingDuringBoot = CleanNetwork();               // might have plugged in the projectData
                if (backData != null && backData.Exists)
                {
                    CurBgndPath = backData.FullName;
                    // namesMap is only set when backData is non-null and exists. SearchProject
                    // relies on this before reading LastWriteTime.
                    namesMap = !string.IsNullOrWhiteSpace(CurBgndPath);
                }
                Source = UncheckQueue();
            }
            catch (Exception e)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "ClientRestoreParameters.Init: encountered exception: {0}", e);
                // The exception is rethrown, so a failure here aborts construction.
                throw;
            }
        }

        private ToolbarResolverDirectoryManager UncheckQueue()
        {
            // Precedence is: missing USB drive first, then background data newer than the last
            // save, then whether the project file exists.
            if (ZipDataIsMissingDuringBoot)
            {
                return ToolbarResolverDirectoryManager.UnacceptableFileFormat;
            }

            if (SearchProject())
            {
                // This branch can be chosen even when the project file itself is absent, because
                // newer background data is enough.
                return ToolbarResolverDirectoryManager.CopiedFileIncomplete;
            }

            return rootLog ? ToolbarResolverDirectoryManager.Okay : ToolbarResolverDirectoryManager.UnacceptableFileFormat;
        }

        private bool QuoteProject()
        {
            // An empty or whitespace path is treated as drive C, so it never counts as USB. For
            // example, "E:\Shows\a.zip" gives "e", which returns true.
            string driveLetter = string.IsNullOrWhiteSpace(CurZipDataPath) ? "c" : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();

            // ignore the C: drive under the assumption that it's where the user project usually is. That of course ignores the possibility that the user has placed it elsewhere accidentally and it isn't being restored automatically
            // ignore the D drive because we no longer care that the projectData might be on drive D anymore
            return driveLetter != "c" && driveLetter != "d";
        }

        /// <summary>
        /// True when the background data was written after the last save.
        /// </summary>
        private bool SearchProject()
        {
            // Ties do not count. The background data must be strictly later than the last save.
            return namesMap && (backData.LastWriteTime > lastTimer);
        }

        /// <summary>
        /// If the projectData is on a drive letter able to be mapped to a USB drive and the server thinks it is there but it's not there now then true.
        /// If there is no BG and no projectData path then false;.
        /// </summary>
        private bool CleanNetwork()
        {
            bool err = !Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.SearchProject(); // if the server is new then the client can't tell that the BG was plugged in
            // The non-short-circuit & still requires all three conditions: a USB-style drive, no
            // project file now, and the server-side check returning false.
            return (ZipDataOnUsb && !rootLog) & err;
        }

        #endregion construction and destruction

        #region public functions and accessors

        public string CurZipDataPath
        {
            get => timerLength;
            private set => timerLength = value;
        }

        public string CurBgndPath
        {
            get => parentUri;
            private set => parentUri = value;
        }

        public bool ZipDataIsMissingDuringBoot
        {
            get => rootVersion;
            private set => rootVersion = value;
        }

        public bool ZipDataOnUsb
        {
            get => valuesList;
            private set => valuesList = value;
        }

        public ToolbarResolverDirectoryManager Source
        {
            get => lastManager;
            private set => lastManager = value;
        }

        /// <summary>
        /// True for both Okay and CopiedFileIncomplete.
        /// </summary>
        public bool PublishPartition => (Source != ToolbarResolverDirectoryManager.UnacceptableFileFormat);

        #endregion public functions and accessors
    }

    /// <summary>
    /// A store that keeps track of the ProxyClient objects for registered clients.
    /// </summary>
    class NetworkLayoutDirectoryManager
    {
        #region attributes

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("ProxyClientConnections", SourceLevels.Warning);

        // the component types for which this store can find a ProxyClient object
        private readonly HashSet<ComponentType> _supportedClientTypes = new HashSet<ComponentType> { ComponentType.ServerAudioClient, ComponentType.Client, ComponentType.Stagetimer, ComponentType.Gcc, ComponentType.NetworkMediaControl };

        private readonly Dictionary<Guid, ProxyClient> proxyManager = new Dictionary<Guid, ProxyClient>();

        /// <summary>
        /// Contexts are stored here only for ControlOptionsDirectoryManager clients, with a
        /// 45-second keep-alive.
        /// </summary>
        private readonly OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback> namesMap = new OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback>(
            TimeSpan.FromSeconds(45));

        #endregion attributes

        #region construction and destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        public NetworkLayoutDirectoryManager()
        {
        }

        #endregion construction and destruction

        /// <summary>
        /// Event when a client is added or re-added.
        /// </summary>
        public event EventHandler NetworkTriggerDetected;
        
        /// <summary>
        /// Event when a client is removed.
        /// </summary>
        public event EventHandler FilterValidated;
        
        /// <summary>
        /// Event when client becomes unreachable.
        /// </summary>
        public event EventHandler FilterInvalidated;

        #region public interface

        /// <summary>
        /// Lookup using the passed guid.
        /// </summary>
        /// <param name="who"></param>
        /// <returns>Returns the result or null on failure.</returns>
        public ProxyClient DetachPackage(Guid who)
        {
            // This scans the values by UniqueId instead of looking up the key. It returns null
            // when nothing matches.
            var proxy = proxyManager.Values.FirstOrDefault(p => p.UniqueId == who);
            _trace.TraceEvent(TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", proxy != null ? proxy.Details.ToString() : "null");
            return proxy;
        }

        /// <summary>
        /// Returns all the client view objects which are children of our server.
        /// </summary>
        /// <returns>List of view objects for local clients</returns>
        public List<ProxyClient> ShowSymbol()
        {
            return proxyManager.Values.Where(x => x.CommsReady && x.Details.AssignedToData()).ToList();
        }

        /// <summary>
        /// Returns all the client view objects.
        /// </summary>
        /// <returns>List of view objects</returns>
        public List<ProxyClient> DeployMenu()
        {
            return proxyManager.Values.ToList();
        }

        /// <summary>
        /// Returns the clients at the given IP address.
        /// </summary>
        /// <returns>List of view objects at that address</returns>
        public List<ProxyClient> PublishPartition(string ipAddress)
        {
            return proxyManager.Values.Where(x => x.Details.IpAddress == ipAddress).ToList();
        }

        /// <summary>
        /// Call when a client has gone away for a short while.
        /// </summary>
        /// <param name="channel">The communications channel which has failed.</param>
        public void RemoveTeltanex(IContextChannel channel)
        {
            // Matches on the channel object itself. An unknown channel is only traced, and no
            // event is raised.
            var clientInterface = proxyManager.Values.OfType<ControlOptionsDirectoryManager>().FirstOrDefault(x => x.DetachPackage == channel);
            if (clientInterface != null)
            {
                clientInterface.CancelAnyCurrentRequest();
                UpdateStore(FilterInvalidated, clientInterface);
            }

            _trace.TraceEvent(TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}", channel.SessionId,
                clientInterface != null ? clientInterface.Details.ToString() : "null (not found)");
        }

        /// <summary>
        /// Remove a client from the service.
        /// </summary>
        /// <param name="clientGuid">The UniqueId of the client that is to be removed.</param>
        public void UncheckQueue(Guid clientGuid)
        {
            if (proxyManager.TryGetValue(clientGuid, out ProxyClient client))
            {
                _trace.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}", clientGuid, client.Details);
                // The order is: cancel, drop from the store and the context map, notify, then
                // dispose. Handlers therefore see a client that is still undisposed but already
                // gone from the store.
                client.CancelAnyCurrentRequest();
                proxyManager.Remove(clientGuid);
                if (client is ControlOptionsDirectoryManager)
                    namesMap.RemoveOperationContext(clientGuid);

                UpdateStore(FilterValidated, client);

                client.Dispose();
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", clientGuid);
            }
        }

        /// <summary>
        /// Remove all networked client comms channels.
        /// </summary>
        public void QuoteProject()
        {
            // The snapshot is needed because UncheckQueue removes entries from proxyManager during
            // the loop.
            var networkKeys = proxyManager.Values.OfType<ControlOptionsDirectoryManager>().ToList();
            _trace.TraceEvent(TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", networkKeys.Count);
            foreach (var key in networkKeys)
            {
                // Do not remove local clients
                if (!key.Details.IsLocal)
                    UncheckQueue(key.UniqueId);
            }
        }

        /// <summary>
        /// For debugging only
        /// Displays proxyManager collection.
        /// </summary>
        internal void SearchProject()
        {
            foreach (var pc in DeployMenu())
                System.Console.WriteLine("{0} {1}", (pc is BitmapSiteDirectoryManager) ? "AppLocal" : "Network ", pc.ToString());
        }

        /// <summary>
        /// Accommodate a client to the service. Send events to the engine when it comes and goes to and from the owner non-service process.
        /// </summary>
        /// <param name="proxyClient">The proxy client to be added. Must be a valid client type else InvalidOperationException will be thrown.</param>
        internal void CleanNetwork(ProxyClient proxyClient)
        {
            // Unsupported types throw, so nothing is stored and no event is raised for them.
            if (!ViewPlugin(proxyClient))
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet", proxyClient.Details.Type);
                throw new InvalidOperationException("Bad client app component type");
            }

            // A repeated UniqueId disposes the old object. The new one then replaces it at the
            // same key below.
            if (proxyManager.ContainsKey(proxyClient.UniqueId))
            {
                // Dispose a client if it exists already. It could be the case that the client has re-identified itself whilst another client with the same GUID which has visited
                // before.
                ProxyClient oldProxy = proxyManager[proxyClient.UniqueId];
                _trace.TraceEvent(TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}", oldProxy);
                oldProxy.CancelAnyCurrentRequest();
                oldProxy.Dispose();      // the object goes away but not until the service cleans it away by unparenting which might not happen because there's a reference to it by the current client
            }

            // if there's another client with the same details then something funny is going on but may not be a problem, for instance if two client to same Audio Server
            // are initiated.
            var existingClient = proxyManager.Values.FirstOrDefault(x => Equals(x.Details.DataIndex, proxyClient.Details.DataIndex) && Equals(x.Details.Type, proxyClient.Details.Type) && Equals(x.Details.MachineName, proxyClient.Details.MachineName));
            // Matching DataIndex, Type and MachineName under a different UniqueId is only a
            // warning, and both clients are kept.
            if (existingClient != null)
            {
                _trace.TraceEvent(TraceEventType.Warning, 0, $"AddProxyClient: adding a client whose details match existing client {existingClient.Details}");
            }

            proxyManager[proxyClient.UniqueId] = proxyClient;

            if (proxyClient is ControlOptionsDirectoryManager networkClient)
            {
                namesMap.StoreOperationContext(networkClient.UniqueId, networkClient.CurrentContext);
            }

            _trace.TraceEvent(TraceEventType.Information, 0, "AddProxyClient called with client {0}", proxyClient.Details);

            // NetworkTriggerDetected is raised for both new and replacing additions.
            UpdateStore(NetworkTriggerDetected, proxyClient);
        }

        #endregion public interface

        #region private functions

        private bool ViewPlugin(ProxyClient proxyClient)
        {
            return _supportedClientTypes.Contains(proxyClient.Details.Type);
        }

        private void UpdateStore(EventHandler e, ProxyClient fileManager)
        {
            try
            {
                // The client is passed as the sender. Handler exceptions are logged and swallowed,
                // so one failing subscriber cannot break an add or remove.
                e?.Invoke(fileManager, System.EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "CallProxyClientChangeEvent threw {0}", ex);
            }
        }

        #endregion private functions
    }

    /// <summary>
    /// A count of how many times a restore has failed.
    /// </summary>
    class ProcessQueueDirectoryManager
    {
        #region attributes

        public const int MaxAttempts = 3;

        /// <summary>
        /// Counts are keyed by tag name with the default case-sensitive string comparison, so tags
        /// differing only in case count separately.
        /// </summary>
        private readonly Dictionary<string, int> proxyManager = new Dictionary<string, int>();

        #endregion attributes

        #region construction and destruction

        public ProcessQueueDirectoryManager()
        {
        }

        #endregion construction and destruction

        #region public interface

        /// <summary>
        /// Accumulate a new attempt.
        /// </summary>
        /// <param name="detailsTagName"></param>
        public void ConnectToolbox(string detailsTagName)
        {
            if (!proxyManager.ContainsKey(detailsTagName))
            {
                proxyManager[detailsTagName] = 0;
            }

            // The first attempt for an unseen tag gives 1. The third gives 3, which reaches
            // MaxAttempts.
            proxyManager[detailsTagName]++;
        }

        /// <summary>
        /// A restore attempt succeeded so the lock can be removed
        /// </summary>
        /// <param name="clientRestoring"></param>
        public void SortStore(string clientRestoring)
        {
            // An unknown tag is left untouched, and no entry is created for it.
            if (proxyManager.ContainsKey(clientRestoring))
            {
                proxyManager[clientRestoring] = 0;
            }
        }

        /// <summary>
        /// Check for audio client restore attempts
        /// </summary>
        /// <param name="clientRestoring"></param>
        /// <returns>The current number of attempts, zero when there have been none</returns>
        public int DisconnectEditor(string clientRestoring)
        {
            return proxyManager.ContainsKey(clientRestoring) ? proxyManager[clientRestoring] : 0;
        }

        #endregion public interface
    }

    /// <summary>
    /// Used when restoring clients from ClientEditWindow
    /// </summary>
    class BuilderEditorDirectoryManager : System.EventArgs
    {
        #region Properties

        private string sourceName;

        private TagAssignmentData mappedTagData;

        public string Tag { get => sourceName; set => sourceName = value; }

        public TagAssignmentData Data { get => mappedTagData; set => mappedTagData = value; }

        #endregion Properties
    }
}
