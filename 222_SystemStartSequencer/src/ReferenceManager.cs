using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using ConnectionHandler;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
	/// <summary>
	/// This class implements the System Start Sequencer's service contract.
	/// An instantiation of this class is hosted within the SystemStartSequencerService.
	/// Internally it builds a GuiEntry for each application to hold the state
	/// of that application.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
	public class ReferenceManager : ISystemStartSequencer
	{
        public const int colorEnabled = 20000;

        public event PathEventArgs nextValues;

        public event DirectoryInvoker currentFilter;

        private static readonly SeverityTraceSource filterMap =
            new SeverityTraceSource("SystemStartSequencer", SourceLevels.Information, true, false);

        /// <summary>
        /// Service calls are serialised by ConcurrencyMode.Single, but event handlers, console
        /// commands and background tasks reach both dictionaries from other threads. Every access
        /// therefore takes that dictionary's own lock.
        /// </summary>
        private readonly Dictionary<string, ResourceList> handlerMap = new Dictionary<string, ResourceList>();
        private readonly Dictionary<string, ISystemStartSequencerCallback> childCategory =
            new Dictionary<string, ISystemStartSequencerCallback>();
        private bool firstLog;
        string valuesHeader;

        /// <summary>
		/// Constructor. Subscribes to the name pelberia events which this class is interested in
        /// </summary>
		protected ReferenceManager()
		{
            Singleton<SystemStartSequencerPelberia>.Instance.InitService();
            Singleton<SystemStartSequencerPelberia>.Instance.Delegate.ExitRequested += DetachIcon;
            Singleton<SystemStartSequencerPelberia>.Instance.Delegate.StackDumpRequested += LoadQueue;
            // The handler is attached before discovery starts so an early delivery of local
            // endpoints is not missed.
            NetworkDatabase.Instance.DeliverLocalEndpoints += CloseDevice;
            NetworkDatabase.Instance.StartLocalDiscovery();

            // This registers the StartSequencer console commands.
            RebuildClient();
        }

        public void Edit()
        {
            firstLog = true;
        }

        /*
         * Callbacks from SystemStartSequencerPelberiaManager
         */
        private void DetachIcon(object colorEnabled, ExitRequestedEventArgs handlerMap)
	    {
	        filterMap.TraceEvent(TraceEventType.Information, 0, "Shutdown Request Received");
            Utils.ServerDesigner.LoadQueue();
            
	        // The Shutdown flag selects exit-and-shutdown instead of a plain exit. Both are marked
	        // remote because the request came through the pelberia.
	        if (handlerMap.Shutdown)
	        {
	            RequestExitAndShutdown(true);
	        }
	        else
	        {
	            RequestExit(true);
	        }
	    }

        private void LoadQueue(object colorEnabled, EventArgs handlerMap)
        {
            filterMap.TraceEvent(TraceEventType.Information, 0, "StackDump Request Received");
            RequestCompleteStackDump();
        }

	    /// <summary>
	    /// Returns a list of resouce names (band-Ids) for those GuiEntries that have applications
	    /// which are communicating with us via the service contract. This list is destined
	    /// to be passed onwards to the NetworkDatabase via the InformLocalEndpoints() method
	    /// of the NetworkDatabase's service contract.
	    /// </summary>
	    /// <returns>list of band-Ids.</returns>
	    private List<string> EnableDatabase() {
            var list = SearchImage();
            // Only endpoints with non-blank text are kept, and valuesHeader is appended last if
            // set. For example, entries with "E1", null and "E2" plus valuesHeader "E3" give E1,
            // E2, E3.
            var endpoints = list.Where(ce => !string.IsNullOrWhiteSpace(ce.LocalInformationEndpoint)).Select(ce => ce.LocalInformationEndpoint).ToList();
            if (!string.IsNullOrWhiteSpace(valuesHeader))
            {
                endpoints.Add(valuesHeader);
            }
            return endpoints;
        }

        /// <summary>
        /// Method to allow maintenance tools, such as RemoteTool, to ask the local applications
        /// about the localInformationEndpoints, which may have been built since the last
        /// xml file was parsed.
        /// </summary>
        /// <param name="appId">The unique Id for the application</param>
        public void RequestLocalEndpoints(string appId)
        {
            // Failures are logged and not returned to the caller.
            try
            {
                // Once Edit() has set firstLog, endpoint requests are ignored.
                if (!firstLog) {
                    // The caller's callback channel is registered first so that the lookup in the
                    // task can find it when the request arrived over WCF.
                    ChangeTemplate(appId);
                    // The endpoint list is built here, before the task starts, so it reflects the
                    // state at request time.
                    var localInformationEndpoints = EnableDatabase();
                    if (localInformationEndpoints.Any())
                    {
                        // The callback is sent from a background task so this operation returns to
                        // the caller before the application is contacted.
                        Task.Factory.StartNew(() => {
                            try
                            {
                                Utils.ProjectResolver.ExitProject("RequestLocalEndpoints");

                                ISystemStartSequencerCallback callback;

                                lock (childCategory)
                                {
                                    childCategory.TryGetValue(appId, out callback);
                                }
                                if (callback != null)
                                {
                                    callback.InformLocalEndpoints(localInformationEndpoints);
                                }
                                else
                                {
                                    filterMap.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: failed to find app with App ID \"{0}\"", appId);
                                }
                            }
                            catch (Exception ex)
                            {
                                filterMap.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed calling client: {0}", ex);
                            }
                            finally
                            {
                                // This runs in finally so it is paired with ExitProject above even
                                // when the callback throws.
                                Utils.ProjectResolver.ChangeFile();
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                filterMap.TraceEvent(TraceEventType.Error, 0,
                    "RequestLocalEndpoints: Failed with: {0}", ex);
            }
        }

		/// <summary>
		/// Method to inform the NetworkDatabase about a changed list of local band-Ids which have
        /// applications communicating with the SystemStartSequencer. This also allows the 
        /// panel Applications to pass its list through to the database via the SSS.
		/// </summary>
		/// <param name="colorEnabled">Event sender</param>
		/// <param name="handlerMap">Empty event arguments</param>
        private void CloseDevice(object colorEnabled, EventArgs handlerMap)
        {
            // Each time the NetworkDatabase asks, the current endpoint list is rebuilt and sent,
            // including valuesHeader.
            NetworkDatabase.Instance.InformLocalEndpoints(EnableDatabase());
        }

        /// <summary>
        /// Stores an additional local information endpoint in the variable valuesHeader,
        /// which gets added on to the list of endpoints passed to the NetworkDatabase.
        /// </summary>
        public void BuildSelection(string colorEnabled) {
            valuesHeader = colorEnabled;
        }

        /*
         * Service Contract methods
         */
        /// <summary>
        /// This is an override-able method
		/// </summary>
		/// <param name="appId"></param>
        public virtual void RequestGcDump(string appId)
        {
            // A GC dump is only honoured when one of these ProcessUtil flags is set. Otherwise the
            // request is logged and dropped.
            if (!ProcessUtil.ChangeTemplate && !ProcessUtil.SearchWindow)
            {
                filterMap.TraceEvent(TraceEventType.Information, 0,
                    "RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.", appId);
                return;
            }

            // Only an existing entry is used here, so an unknown id is logged rather than creating
            // an entry.
            var guiEntry = DisconnectReference(appId);
            if (guiEntry != null)
            {
                filterMap.TraceEvent(TraceEventType.Information, 0,
                    "RequestGcDump: GC dump request for app with ID \"{0}\" received.", appId);
                guiEntry.GcDumpRequested = true;
                MenuItemTree.CloneDirectory.CloseDevice(appId);
            }
            else
            {
                filterMap.TraceEvent(TraceEventType.Error, 0,
                    "RequestGcDump: no application with ID \"{0}\" was found.", appId);
            }
        }

        /// <summary>
        /// This is an override-able method
        /// </summary>
        /// <param name="colorEnabled"></param>
		public virtual void IncreaseCondition(string colorEnabled)
		{
            ConnectSymbol(colorEnabled);
        }

		/// <summary>
		/// This is an override-able method
		/// </summary>
		public virtual void RequestCompleteStackDump()
		{
			// The handlerMap lock is held while IncreaseCondition takes the childCategory lock, so
			// the lock order here is handlerMap then childCategory. No shown path takes them in
			// the reverse order.
			lock (handlerMap)
			{
				foreach (var guiEntry in handlerMap.Values)
				{
					// Stack dumps are requested only from applications that count towards
					// progress.
					if (guiEntry.IncludeInProgress)
					{
                        IncreaseCondition(guiEntry.Id);
                    }
                }
            }

            // Local applications are asked first, then the other sequencers.
            Singleton<SystemStartSequencerPelberia>.Instance.RequestStackDumpOfOtherSystemStartSequencers();
        }

		/// <summary>
		/// This is an override-able method
		/// </summary>
		/// <param name="isRemote"></param>
		public virtual void RequestExit(bool isRemote)
		{
            filterMap.TraceEvent(TraceEventType.Information, 0, "RequestExit: isRemote {0}", isRemote);
        }

		/// <summary>
		/// This is an override-able method
		/// </summary>
		/// <param name="isRemote"></param>
		public virtual void RequestExitAndShutdown(bool isRemote)
		{
            filterMap.TraceEvent(TraceEventType.Information, 0, "RequestExitAndShutdown: isRemote {0}", isRemote);
		}

        /// <summary>
        /// Asks for the application with the given ID to be restarted.
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="reason"></param>
        public void RequestRestart(string appId, string reason)
        {
            // An unknown id is only logged. No entry is created and no restart is flagged.
            var guiEntry = DisconnectReference(appId);
            if (guiEntry != null)
            {
                filterMap.TraceEvent(TraceEventType.Information, 0,
                    "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.", appId, reason);
                guiEntry.RestartRequested = true;
                MenuItemTree.CloneDirectory.CloseDevice(appId);
            }
            else
            {
                filterMap.TraceEvent(TraceEventType.Error, 0,
                    "RequestRestart: no application with ID \"{0}\" was found.", appId);
            }
        }

        /// <summary>
		/// We use the id to get the GuiEntry for this particular application
        /// or create a new one if it's the first contact from this id.
		/// </summary>
		/// <param name="colorEnabled">This is the unique id for any given application</param>
        /// <returns>link to the application state</returns>
		public NodeLayout ReplaceOptions(string colorEnabled)
        {
            return UncheckQueue(colorEnabled);
        }

        /// <summary>
        /// Returns a copy of the current set of GuiEntries.
        /// 
        /// This allows us to trawl over the returned set without blocking the main dictionary.
        /// </summary>
        private List<ResourceList> SearchImage()
        { 
            // The copy is taken under the lock so callers can iterate and call into entries
            // without holding handlerMap.
            var guiEntries = new List<ResourceList>();
            lock (handlerMap)
            {
                guiEntries.AddRange(handlerMap.Values);
            }
            return guiEntries;     
        }

        /// <summary>
        /// Updates all the GuiEntries for this class.
        /// </summary>
        public void ChangeTreeNode() {
            foreach (var guiEntry in SearchImage())
            {
                guiEntry.LoadQueue();
            }
        }

        /// <summary>
        /// Iterate over all the GuiEntries and dump their state to the console.
        /// </summary>
        public void TestDomain() {
            foreach (var guiEntry in SearchImage())
            {
                guiEntry.ConnectSymbol();
            }
        }

        /// <summary>
        /// This method is the remotely accessible method for asking an application to
        /// tell us what it's currently doing.
        /// </summary>
        /// <param name="appId">The stringified process id of the process we want to tell us what it's doing</param>
        public void ConnectSymbol(string appId)
        {
            filterMap.TraceEvent(TraceEventType.Information, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.", appId);
            ISystemStartSequencerCallback callback;

            lock (childCategory)
            {
                childCategory.TryGetValue(appId, out callback);
            }
            // A missing callback is only logged, so the request for an app that never registered
            // is dropped.
            if (callback != null)
            {
                callback.PrintStacktraceToLogfile();
            }
            else
            {
                filterMap.TraceEvent(TraceEventType.Error, 0,
                    "AskAppToDumpStack: failed to find app with App ID {0}", appId);
            }
        }

        /// <summary>
        /// This method is the remotely accessible method for asking an application to
        /// perform a garbage collection.
        /// </summary>
        /// <param name="appId">The stringified process id of the process we want to collect garbage</param>
        public void ProcessDrive(string appId)
        {
            filterMap.TraceEvent(TraceEventType.Information, 0, "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.", appId);
            ISystemStartSequencerCallback callback;

            lock (childCategory)
            {
                childCategory.TryGetValue(appId, out callback);
            }
            if (callback != null)
            {
                callback.ForceGarbageCollection();
            }
            else
            {
                filterMap.TraceEvent(TraceEventType.Error, 0,
                    "AskAppToGarbageCollect: failed to find app with App ID {0}", appId);
            }
        }

	    private ResourceList UncheckQueue(string colorEnabled)
	    {
	        ResourceList guiEntry;
	        // Lookup and insert happen under one lock so two first contacts with the same id end
	        // up sharing a single entry.
	        lock (handlerMap)
	        {
	            if (handlerMap.TryGetValue(colorEnabled, out guiEntry))
	                return guiEntry;

	            guiEntry = new ResourceList(colorEnabled);
	            handlerMap.Add(colorEnabled, guiEntry);
	        }

	        return guiEntry;
	    }

	    private ResourceList DisconnectReference(string colorEnabled)
	    {
	        ResourceList guiEntry;
	        lock (handlerMap)
	        {
	            handlerMap.TryGetValue(colorEnabled, out guiEntry);
	        }

	        return guiEntry;
	    }

	    private void ChangeTemplate(string colorEnabled)
	    {
	        lock (childCategory)
	        {
	            // Outside a WCF operation there is no OperationContext, and nothing is registered.
	            if (OperationContext.Current == null)
	                return;

	            var callback = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();
	            if (callback == null)
	                return;

	            // A newer callback channel for the same app id replaces the earlier one.
	            if (childCategory.ContainsKey(colorEnabled))
	                childCategory[colorEnabled] = callback;
	            else
	                childCategory.Add(colorEnabled, callback);
	        }
	    }

        /// <summary>
        /// This method is part of the service contract, and is called by remote
        /// applications each time a new instance starts. It allows us to report
        /// back to them that we've heard about them and can do things on their
        /// behalf if required.
        /// </summary>
        /// <param name="appId">The stringified process id of the process we want to tell us what it's doing</param>
		/// <param name="is64BitProcess"></param>
        public void Ping(string appId, bool is64BitProcess) {
			ChangeTemplate(appId);
			var guiEntry = UncheckQueue(appId);
            // Every ping overwrites the recorded bitness.
            guiEntry.ProcessBitness = is64BitProcess ? ComponentAttribute.Bit64 : ComponentAttribute.Bit32;
            guiEntry.Edit();
        }

	    /// <summary>
        /// This method is part of the service contract, and is called by remote
        /// applications each time a new instance starts. It allows us to report
        /// back to them that we've heard about them and can do things on their
        /// behalf if required.
        /// </summary>
        /// <param name="appId">The stringified process id of the process we want to tell us what it's doing</param>
        public void PingGui(string appId)
        {
		    ChangeTemplate(appId);
            UncheckQueue(appId).DetachIcon();
        }

        /// <summary>
        /// This method is part of the service contract, and is called by remote
        /// applications each time they wish to say how far they are through
        /// their start up sequence. This method is part of System Start Sequencing, while CloseProgress is
        /// part of system close sequencing.
        /// </summary>
        /// <param name="appId">The stringified process id of the process we want to tell us what it's doing</param>
        /// <param name="is64BitProcess"></param>
        /// <param name="percent"></param>
        public void StartProgress(string appId, bool is64BitProcess, int percent)
        {
            UncheckQueue(appId);
            ChangeTemplate(appId);
            SearchWindow(appId, is64BitProcess ? ComponentAttribute.Bit64 : ComponentAttribute.Bit32, percent);
        }

        public void FlagError(string appId, string ex) {
            // The entry is created if this id has not been seen before, so an error can be flagged
            // on first contact.
            UncheckQueue(appId).Faulted = true;
            ChangeTemplate(appId);

            filterMap.TraceEvent(TraceEventType.Error, 0,
                "Critical Error in application {0}: {1}", appId, ex);

            // Out-of-memory is detected only by this text appearing in the reported error.
            if (ex.Contains("System.OutOfMemoryException"))
            {
                Task.Factory.StartNew(() => {
                    try
                    {
                        Utils.ProjectResolver.ExitProject("FlagError.GC2");

                        var list = SearchImage();
                        if (list != null)
                        {
                            foreach (var guiEntry in list)
                            {
                                // Every other known application is asked to collect garbage. The
                                // one that reported the error is skipped.
                                if (guiEntry.Id != appId)
                                {
                                    filterMap.TraceEvent(TraceEventType.Error, 0,
                                        "FlagError: send garbage collection request for app with ID \"{0}\"",
                                        guiEntry.Id);
                                    guiEntry.GarbageCollectionRequested = true;
                                    MenuItemTree.CloneDirectory.CloseDevice(guiEntry.Id);
                                }
                            }
                        }
                        else
                        {
                            filterMap.TraceEvent(TraceEventType.Error, 0, "FlagError: no applications found.");
                        }
                    }
                    catch (Exception ex2)
                    {
                        filterMap.TraceEvent(TraceEventType.Warning, 0,
                            "Failed to ask apps to perform GC2 because {0}", ex2);
                    }
                    finally
                    {
                        Utils.ProjectResolver.ChangeFile();
                    }
                });
            }
        }

        internal void SearchWindow(string colorEnabled, ComponentAttribute handlerMap, int childCategory)
	    {
	        var guiEntry = UncheckQueue(colorEnabled);
	        guiEntry.PercentStarted = childCategory;

	        filterMap.TraceEvent(TraceEventType.Information, 0,
	            "Application {0} reports {1}% started{2}", colorEnabled, childCategory, guiEntry.IncludeInProgress ? "" : " (but is excluded from progress)");

	        // Unknown bitness leaves any previously recorded bitness unchanged.
	        if (handlerMap != ComponentAttribute.Unknown)
	            guiEntry.ProcessBitness = handlerMap;

	        var resultantGuiEntries =
	            SearchImage().Where(ce => ce.IncludeInProgress).ToList();

	        // This is an integer average over entries included in progress and it truncates. For
	        // example, entries at 100, 50 and 25 give 175 / 3 = 58.
	        var percentStarted = resultantGuiEntries.Count == 0
	            ? 0
	            : resultantGuiEntries.Sum(ce => ce.PercentStarted)/resultantGuiEntries.Count;

	        // The local start event fires only when the reporting entry counts towards progress.
	        // The broadcast below always goes to every registered application.
	        if (nextValues != null && guiEntry.IncludeInProgress)
	            nextValues(percentStarted);
            
	        AllocateCommand(percentStarted);
	    }

	    private void AllocateCommand(int resultantGuiEntries)
	    {
	        lock (childCategory)
	        {
	            // Every registered application receives the same overall percentage, including the
	            // one that reported.
	            foreach (var pair in childCategory)
	            {
	                try
	                {
	                    pair.Value.TotalStartupProgress(resultantGuiEntries);
	                }
	                catch (Exception ex)
	                {
	                    filterMap.TraceEvent(TraceEventType.Warning, 0,
	                        "TotalStartupProgress: failed calling app with App ID {0}: {1}", pair.Key, ex);
	                }
	            }
	        }
	    }

        /// <summary>
        /// This method is part of the service contract, and is called by remote
        /// applications each time they wish to say how far they are through
        /// their close down sequence. This method is part of System Close Down Sequencing,
        /// StartProgress is part of system start progress.
        /// </summary>
        /// <param name="appId">The stringified process id of the process asking us what we're doing</param>
        /// <param name="is64BitProcess"></param>
        /// <param name="percent"></param>
        public void CloseProgress(string appId, bool is64BitProcess, int percent) {
            filterMap.TraceEvent(TraceEventType.Information, 0,
                "Application {0} reports {1}% closed", appId, percent);

            ChangeTemplate(appId);
            var guiEntry = UncheckQueue(appId);
            // Close progress only moves forward. An equal value is accepted, while a lower one is
            // logged and discarded, so PercentClosed never decreases.
            if (percent >= guiEntry.PercentClosed)
            {
                guiEntry.PercentClosed = percent;
            }
            else
            {
                filterMap.TraceEvent(TraceEventType.Warning, 0,
                    "Application {0} sent progress which was less than before.", appId);
            }

            // Closed progress is only aggregated and published after Edit() has set firstLog.
            // Nothing in this class clears it again.
            if (firstLog) {
                var entries = SearchImage();
                // The average covers every entry, including those excluded from start progress.
                // The count is at least one because the entry for appId was created above. For
                // example, 100 and 33 give 133 / 2 = 66.
                var percentClosed = entries.Sum(ce => ce.PercentClosed) / entries.Count;
                Singleton<SystemStartSequencerPelberia>.Instance.Delegate.UpdateExitProgress(percentClosed);
                // The handler is copied to a local so an unsubscribe between the null check and
                // the call cannot leave a null delegate.
                var directory = currentFilter;
                if (directory != null)
                    directory(percentClosed);
            }
        }

        /// <summary>
        /// Part of Service Contract - allows us to store a unique endpoint for each application for
        /// communicating with them directly (for debugging purposes)
        /// </summary>
        /// <param name="appId">The unique Id for the application</param>
        /// <param name="localInformationEndpoint">The unique lease for the application</param>
        public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
        {
            // Errors are logged rather than faulting the calling application.
            try
            {
                filterMap.TraceEvent(TraceEventType.Information, 0,
                    "Application {0} informs local information endpoint \"{1}\"", appId, localInformationEndpoint);
                ChangeTemplate(appId);
                var guiEntry = UncheckQueue(appId);
                guiEntry.LocalInformationEndpoint = localInformationEndpoint;
            }
            catch (Exception ex)
            {
                filterMap.TraceEvent(TraceEventType.Error, 0, 
                    "InformLocalInformationEndpoint: Failed with: {0}", ex);
            }
        }

        /// <summary>
        /// Part of Service Contract - asks the application with the given App ID to close.
        /// </summary>
        public void GenerateSymbol(string colorEnabled) {
            ISystemStartSequencerCallback callback;

            lock (childCategory)
            {
                childCategory.TryGetValue(colorEnabled, out callback);
            }
            // The application is told to close only if its callback was registered. Otherwise the
            // request is logged and dropped.
            if (callback != null)
            {
                callback.Close();
            }
            else
            {
                filterMap.TraceEvent(TraceEventType.Error, 0,
                    "NotifyClose: failed to find app with App ID {0}", colorEnabled);
            }
        }

        public void RemoveAspect(string colorEnabled) {
            ISystemStartSequencerCallback callback;

            lock (childCategory)
            {
                childCategory.TryGetValue(colorEnabled, out callback);
            }
            // BeginClose goes through the same registered callback. An unregistered id is logged
            // and nothing is sent.
            if (callback != null) {
                callback.BeginClose();
            }
            else {
                filterMap.TraceEvent(TraceEventType.Error, 0,
                    "NotifyBeginClose: failed to find app with App ID \"{0}\"", colorEnabled);
            }
        }

        private void RebuildClient()
        {
            DiskOptions.Instance.EditCondition("StartSequencer")
                    .Edit(new AssemblyInfo("SystemStartSequencer", "System Start Sequencer Commands"))
                    .Edit(new EditorAttribute("Callbacks", "List all the App IDs we have callbacks for",
                        NavigateDatabase))
                    .Edit(new EditorAttribute("Metrics", "List the metrics for each App ID",
                        DetachToolbox))
                    .Edit(new EditorAttribute("Dump", "<appId> Ask app to dump its stack to its logfile",
                        HideDrive, new ToolboxQueue("appid", "Application ID")));
        }

        private void NavigateDatabase()
        {
            Console.WriteLine("Callbacks available for the following App ID's:");
            lock (childCategory)
            {
                foreach (var child in childCategory)
                {
                    Console.WriteLine("  App ID {0}", child.Key);
                }
            }
        }

        public void DetachToolbox()
        {
            var guiEntries = SearchImage();
            foreach (var guiEntry in guiEntries)
            {
                // Each entry's metrics are written with a two-space prefix and followed by a blank
                // line.
                guiEntry.IncreaseCondition("  ");
                Console.WriteLine();
            }
        }

        private void HideDrive(ToolbarCollection realPathResolver)
        {
            string appId;
            // The "appid" argument of the Dump console command is passed straight to
            // ConnectSymbol.
            realPathResolver.ResolveActivator("appid", out appId);
            ConnectSymbol(appId);
        }

        public delegate void DirectoryInvoker(int closePercent);
	}
}
