/*
 * Two classes each map a fixed range of controls onto consecutive function indices of a named
 * layer connection, and do the mapping work on a background thread. Assigner event handlers take a
 * layer name and bank index and look up the layer's CommandSettings with
 * CommandManager.FindConnection. They subscribe to that connection's propStoreSet event, write the
 * connection and bank into a shared struct under a lock, and set an AutoResetEvent. The worker
 * thread waits on that event and copies the struct under the same lock. It then walks the controls
 * from firstControl to lastControl, asks the connection through UpdateServer for the function at
 * each bank position, and passes either a control/function pair to PackageQueue.DeleteCommand or
 * only the control id to JoinAction. DiskConverter adds a mute state that sends every control to
 * one mute group; StreamScope instead waits for a missing layer to appear and can fall back to a
 * default function group.
 */
namespace GraphicsAssigner
{
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Threading;
    using AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using Utils;


    /// <summary>
    /// Assigns a bank of tile controls to the functions of a layer connection.
    /// </summary>
    public class DiskConverter
    {
        private const int FunctionGroupOffset = 0;

        protected const int activeFont = 0;

        /// <summary>
        /// Signature of the handler notified when the bank start index changes.
        /// </summary>
        public delegate void EditorOptions(int bankStartIndex);

        /// <summary>
        /// Raised with the new bank index (namesDisposed) only when the bank really changes while
        /// unmuted, either from OnAssignBankToTile or when UnregisterOutline unmutes.
        /// </summary>
        public event EditorOptions cancelCount;

        /// <summary>
        /// Raised through RaiseFunctionsChanged with (0, -1) after the connected layer changes, and
        /// with the connection's own range whenever OnConnectionFunctionsChanged runs while
        /// unmuted.
        /// </summary>
        public event ProcessHelper reasonEnabled;

        /// <summary>
        /// One trace source for all instances, used for unknown-layer warnings and worker-thread
        /// errors; inside the constructor a parameter with the same name hides it, so queryLength
        /// receives the argument, not this field.
        /// </summary>
        public static readonly SeverityTraceSource sessionCache = new SeverityTraceSource("TileBankGroupAssigner", true);

        /// <summary>
        /// Name of the layer whose connection is hooked up; null before the first request and after
        /// a lookup fails.
        /// </summary>
        public string ReduceAssembly
        {
            get { return connectedLayer; }
        }

        /// <summary>
        /// The current connection, which is a SolutionHelper wrapper when spill info is enabled.
        /// </summary>
        public CommandSettings TestDockingPane
        {
            get { return parentFont; }
        }

        /// <summary>
        /// Bank index currently applied; -1 until the first bank request is handled.
        /// </summary>
        public int SaveOptions
        {
            get { return namesDisposed; }
        }

        /// <summary>
        /// Function group name copied into every snapshot; the worker uses it for each
        /// FunctionGroupId built from a connection result.
        /// </summary>
        protected readonly string queryLength;

        #region Private Fields

        private readonly string componentName;
        private readonly AssignerRegularity regularity;
        /// <summary>
        /// Inclusive range of twelve controls derived from the bank number in the constructor.
        /// </summary>
        private readonly int firstControl;
        private readonly int lastControl;
        /// <summary>
        /// Group every control in the range is paired with while muted.
        /// </summary>
        private readonly string muteGroupName;
        /// <summary>
        /// When true, the SpillInfo global is registered and each connection is wrapped in
        /// SolutionHelper so OnSpillInfo can pass selections on.
        /// </summary>
        private readonly bool spillInfoEnabled;

        /// <summary>
        /// The layer and bank most recently requested.
        /// </summary>
        private string requestedLayer;
        /// <summary>
        /// Kept up to date even while muted, so that unmuting can apply the latest request.
        /// </summary>
        private int requestedBankIndex;

        /// <summary>
        /// Changed only by UnregisterOutline; while true, requests are only recorded and connection
        /// changes are ignored.
        /// </summary>
        private bool muted;

        /// <summary>
        /// The layer whose connection is currently hooked up.
        /// </summary>
        private string connectedLayer;

        #endregion

        protected CommandSettings parentFont;
        /// <summary>
        /// Snapshot written by CheckForm and read by the worker thread, always under
        /// propStoreLength.
        /// </summary>
        protected DiskConverter.ConfigType nameHandle;
        protected int namesDisposed = -1;
        /// <summary>
        /// Guards nameHandle between the event handlers and the worker thread.
        /// </summary>
        protected readonly object propStoreLength = new object();
        /// <summary>
        /// Each Set wakes the worker for one pass; several Sets before it waits count as one, which
        /// is enough because the pass reads the latest snapshot.
        /// </summary>
        protected readonly AutoResetEvent currentCaption = new AutoResetEvent(false);

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public DiskConverter(string queryID, AssignerRegularity activeFont, string sessionCache, int uriHandle, string pathCache, bool uriCache = false)
        {
            this.componentName = queryID;
            this.regularity = activeFont;
            // Bank numbers count from 1: uriHandle 1 gives controls 1..12 and uriHandle 3 gives
            // 25..36.
            this.firstControl = (uriHandle - 1) * 12 + 1;
            this.lastControl = this.firstControl + 12 - 1;
            this.queryLength = sessionCache;
            // connectedLayer is still null and namesDisposed still -1 here, so the first real
            // request always counts as a layer and bank change.
            requestedLayer = connectedLayer;
            requestedBankIndex = namesDisposed;
            muteGroupName = pathCache;
            muted = false;
            spillInfoEnabled = uriCache;

            // Background thread, so it does not keep the process alive; WaitOne with no timeout
            // keeps returning true, so the loop runs for the whole life of the object.
            Thread thread = new Thread(AssignBankThread);
            thread.IsBackground = true;
            thread.Name = String.Format("TileBankGroupAssigner {0} {1} Assign Bank Thread", queryID, uriHandle);
            CommandTableAspectToken.ExitXmlFile(thread);
            thread.Start();

            // to the global "Assign Function"
            AutoEventAssignerControl assign = new AutoEventAssignerControl("AssignBankToTileCtl", AssignerRegularity.Component, 0,0);
            // Keyed by this bank number under the bank regularity, so OnAssignBankToTile receives
            // the layer and index chosen for this particular bank.
            assign.DisplayChanged += OnAssignBankToTile;
            Assigner.TheAssigner.AssignByName(assign, "AssignBankToTile", AssignerRegularity.Bank, uriHandle, 0, AssignerFunctionLocation.Global);

            // Only instances built with uriCache true register for the global SpillInfo function.
            if (spillInfoEnabled)
            {
                AutoEventAssignerControl assignSpill = new AutoEventAssignerControl("TileBankGroupAssigner.SpillInfo", AssignerRegularity.Component, 0,0);
                assignSpill.DisplayChanged += OnSpillInfo;
                Assigner.TheAssigner.AssignByName(assignSpill, "SpillInfo", AssignerRegularity.Global, 0, 1, AssignerFunctionLocation.Global);                
            }
        }
        #endregion Constructors

        #region Public Properties/Methods

        /// <summary>
        /// Sets the mute state; a call with the current state returns at once, so repeated calls
        /// never signal the worker again.
        /// </summary>
        public void UnregisterOutline(bool queryID)
        {            
            if (muted == queryID)
            {
                return;
            }

            muted = queryID;

            // Muting signals a pass whose snapshot has the flag set, so the worker pairs every
            // control with muteGroupName.
            if (muted)
            {
                CleanStub();
            }
            else
            {
                // Unmuting applies whatever layer and bank arrived while muted; namesDisposed is
                // updated before CleanStub so that the snapshot carries the new bank.
                bool layerChanged = ConnectToLayer(requestedLayer);
                bool bankChanged = (namesDisposed != requestedBankIndex);
                namesDisposed = requestedBankIndex;

                // Signalled on every unmute, even with no layer or bank change, because the
                // controls still show the mute group.
                CleanStub();

                if (layerChanged)
                {
                    RaiseFunctionsChanged(0, -1);
                }

                if (bankChanged)
                {
                    EditorOptions handler = this.cancelCount;
                    if (handler != null)
                    {
                        handler(namesDisposed);
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Requests are always recorded, but they are applied only while unmuted. For example,
        /// moving to index 24 on the same layer gives layerChanged false and bankChanged true, so
        /// the worker is signalled and cancelCount gets 24, but reasonEnabled is not raised.
        /// </summary>
        private void OnAssignBankToTile(Object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs position = e as LayerPositionValueEventArgs;
            if (position == null)
                return;

            requestedLayer = position.LayerName;
            requestedBankIndex = position.LayerIndex;

            if (!muted)
            {
                bool layerChanged = ConnectToLayer(requestedLayer);
                bool bankChanged = false;
                if (namesDisposed != requestedBankIndex)
                {
                    bankChanged = true;
                    namesDisposed = requestedBankIndex;
                }
                // Skips the worker pass when the request matches what is already applied.
                if (layerChanged || bankChanged)
                {
                    CleanStub();
                }
                if (layerChanged)
                {
                    RaiseFunctionsChanged(0, -1);
                }

                if (bankChanged)
                {
                    EditorOptions handler = this.cancelCount;
                    if (handler != null)
                        handler(namesDisposed);
                }
            }
        }

        /// <summary>
        /// Passes the selected index on only when the event names the layer this instance is
        /// connected to; the connection is a SolutionHelper only when spillInfoEnabled, and
        /// otherwise the cast gives null and nothing happens.
        /// </summary>
        private void OnSpillInfo(Object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs position = e as LayerPositionValueEventArgs;
            if (position == null)
                return;

            // if global is the same as my layer, pass on the select number
            if (connectedLayer == position.LayerName &&
                parentFont != null)
            {
                SolutionHelper connection = parentFont as SolutionHelper;
                if (connection!= null)
                    connection.SearchMenu(position.LayerIndex); 
            }
        }

        private void RaiseFunctionsChanged(int first, int last)
        {
            // Copies the delegate to a local, so a handler removed between the null check and the
            // call cannot cause a null invocation.
            ProcessHelper handler = this.reasonEnabled;
            if (handler != null)
            {
                handler(first, last);
            }
        }

        /// <summary>
        /// While muted, changes are neither applied nor forwarded.
        /// </summary>
        private void OnConnectionFunctionsChanged(int first, int last)
        {
            if (muted)
                return;

            // Checks overlap with namesDisposed..namesDisposed+12, where last -1 means open-ended.
            // With bank 24, a change of 30..40 signals the worker and a change of 50..60 does not;
            // both are still forwarded below.
            if (first <= namesDisposed +12)
            {
                if (last >= namesDisposed || last == -1)
                {                    
                    CleanStub();
                }

            }
            RaiseFunctionsChanged(first, last);
        }

        /// <summary>
        /// Returns false only when the name matches the connected layer. It returns true on any
        /// other name, even when the lookup fails, because a failed lookup leaves connectedLayer
        /// null and a later request for the same name therefore retries.
        /// </summary>
        private bool ConnectToLayer(string layerName)
        {
            if (connectedLayer == layerName)
            {
                return false;
            }

            if (parentFont != null)
            {
                // The old connection is detached first, so it no longer drives
                // OnConnectionFunctionsChanged for a layer this instance has left.
                parentFont.propStoreSet -= OnConnectionFunctionsChanged;
            }

            parentFont = Singleton<CommandManager>.Instance.FindConnection(layerName);

            if (parentFont != null)
            {
                // The wrapper is made before subscribing, so the handler sits on the object that
                // parentFont holds, which is also the object it is later removed from.
                if (spillInfoEnabled)
                    parentFont = new SolutionHelper(parentFont);

                connectedLayer = layerName;
                parentFont.propStoreSet += OnConnectionFunctionsChanged;
            }
            else
            {
                connectedLayer = null;

                sessionCache.TraceEvent(TraceEventType.Warning, 0,
                    "TileBankGroupAssigner - unknown layer {0}", layerName);
            }
            return true;
        }

        /// <summary>
        /// Copies connection, bank, group name and mute flag into nameHandle under the lock, so the
        /// worker never sees a half-written snapshot.
        /// </summary>
        protected virtual void CheckForm()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(propStoreLength, ref lockTaken);
                nameHandle.queryID = parentFont;
                nameHandle.activeFont = namesDisposed;
                nameHandle.sessionCache = queryLength;
                nameHandle.uriHandle = muted;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(propStoreLength);
            }
        }

        /// <summary>
        /// The snapshot is written before Set; with the opposite order the worker could wake and
        /// read the previous values.
        /// </summary>
        protected void CleanStub()
        {
            CheckForm();
            currentCaption.Set();
        }

        /// <summary>
        /// The worker copies the snapshot under the lock and then works from its private copy, so
        /// handlers can change the shared fields during a long pass.
        /// </summary>
        private void AssignBankThread()
        {
            CommandTableAspectToken.ExitXmlFile();
            DiskConverter.ConfigType state = new DiskConverter.ConfigType();

            while (currentCaption.WaitOne())
            {
                try
                {
                    bool lockTaken = false;

                    try
                    {
                        Monitor.Enter(this.propStoreLength, ref lockTaken);
                        state.BatchBuildTemplate(nameHandle);
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(this.propStoreLength);
                    }

                    // Bank and control indices advance together: with bank 24 and controls 25..36,
                    // control 25 gets function position 24 and control 36 gets 35.
                    int bankIndex = state.activeFont;
                    int controlIndex = firstControl;
                    while (controlIndex <= lastControl)
                    {
                        ControlGroupId controlgroup_id = new ControlGroupId(componentName, regularity, controlIndex, 0);
                        FunctionGroupId updateGroup;
                        int functionIndex;
                        AssignerRegularity functionRegularity;

                        // Mute takes precedence over the connection. Otherwise the connection
                        // decides, and a lookup that fails or reports regularity 0 leaves the
                        // control without a function group.
                        if (state.uriHandle)
                        {
                            // bank specific mute
                            updateGroup = new FunctionGroupId(muteGroupName,
                                controlgroup_id.Regularity,
                                controlgroup_id.Regular,
                                controlgroup_id.Index);
                        }
                        else if (state.queryID != null && state.queryID.UpdateServer(bankIndex, out functionIndex, out functionRegularity) && functionRegularity != 0)
                        {
                            // get selection
                            updateGroup = new FunctionGroupId(state.sessionCache,
                                functionRegularity, functionIndex, 0);
                        }
                        else
                        {
                            // mute
                            updateGroup = null;
                        }

                        // With a group, DeleteCommand receives the control/function pair; without
                        // one, JoinAction receives only the control id.
                        if (updateGroup != null)
                        {
                            Singleton<PackageQueue>.Instance.DeleteCommand(controlgroup_id, updateGroup);
                        }
                        else
                        {
                            Singleton<PackageQueue>.Instance.JoinAction(controlgroup_id);
                        }

                        ++controlIndex;
                        ++bankIndex;

                    } }
                catch (Exception e)
                {
                    // An exception ends the current pass at the failing control, leaves later
                    // controls untouched, and the thread goes back to waiting for the next signal.
                    sessionCache.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }

        /// <summary>
        /// Value-type snapshot of connection (queryID), bank (activeFont), group name
        /// (sessionCache) and mute flag (uriHandle); copying it gives the worker its own set of
        /// fields.
        /// </summary>
        protected struct ConfigType
        {
            public CommandSettings queryID;
            public int activeFont;
            public string sessionCache;
            public bool uriHandle;

            /// <summary>
            /// Copies every field from the argument, which is passed by value.
            /// </summary>
            public void BatchBuildTemplate(ConfigType queryID)
            {
                this.queryID = queryID.queryID;
                activeFont = queryID.activeFont;
                sessionCache = queryID.sessionCache;
                uriHandle = queryID.uriHandle;
            }
        }

        #endregion
    }

    public class StreamScope
    {
        /// <summary>
        /// Trace source shared by all instances, used to log exceptions caught in the worker loop.
        /// </summary>
        public static readonly SeverityTraceSource queryID = new SeverityTraceSource("GuiBankGroupAssigner", true);
        #region Private Fields

        private static readonly int ControlGroupOffset = 0;
        private static readonly int FunctionGroupOffset = 0;

        private readonly string componentName;
        private readonly AssignerRegularity regularity;
        private readonly string functionGroupName;
        /// <summary>
        /// When not null, controls with no function from the connection are paired with this group
        /// instead of being passed to JoinAction.
        /// </summary>
        private readonly FunctionGroupId defaultFunctionGroup;
        private readonly int firstControl;
        /// <summary>
        /// Both ends of the range come straight from the constructor and are inclusive.
        /// </summary>
        private readonly int lastControl;

        /// <summary>
        /// The connected layer
        /// </summary>
        private String connectedLayer;
        /// <summary>
        /// The layer waiting for its connection to appear.
        /// </summary>
        private String pendingLayer;
        /// <summary>
        /// The real connection
        /// </summary>
        private CommandSettings connection;

        /// <summary>
        /// The lock for the reactor.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Use for signalling the Reactor thread when an update's ready.
        /// </summary>
        private readonly AutoResetEvent updateSignal = new AutoResetEvent(false);

        /// <summary>
        /// The value for requesting a new bank.
        /// </summary>
        private BankRequest sharedState;

        /// <summary>
        /// The current bank index.
        /// </summary>
        private int bankIndex = -1;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public StreamScope(String queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, string pathCache, int uriCache, FunctionGroupId previousHandler = null)
        {
            this.componentName = queryID;
            this.regularity = activeFont;
            this.firstControl = sessionCache;
            this.lastControl = uriHandle;
            this.functionGroupName = pathCache;
            this.defaultFunctionGroup = previousHandler;

            Thread thread = new Thread(AssignBankThread);
            thread.IsBackground = true;
            thread.Name = String.Format("GuiBankGroupAssigner {0} Assign Bank Thread", queryID);
            CommandTableAspectToken.ExitXmlFile(thread);
            thread.Start();

            // With uriCache of zero or less nothing is registered here; since ConnectToLayer is
            // reached only from these handlers, such an instance never signals its worker.
            if (uriCache > 0)
            {
                AutoEventAssignerControl assignXml = new AutoEventAssignerControl("GUIBankGroupAssigner.AssignToScreen", AssignerRegularity.Component, 0,0);
                assignXml.DisplayChanged += OnAssignBankToScreen;
                Assigner.TheAssigner.AssignByName(assignXml, "AssignBankToScreen", AssignerRegularity.Global, 0, uriCache, AssignerFunctionLocation.Global);


                AutoEventAssignerControl assignSpill = new AutoEventAssignerControl("GUIBankGroupAssigner.SpillInfo", AssignerRegularity.Component, 0,0);
                assignSpill.DisplayChanged += OnSpillInfo;
                Assigner.TheAssigner.AssignByName(assignSpill, "SpillInfo", AssignerRegularity.Global, 0, uriCache, AssignerFunctionLocation.Global);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Here every connection is wrapped in SolutionHelper, so the cast succeeds whenever a
        /// connection is held.
        /// </summary>
        private void OnSpillInfo(Object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs position = e as LayerPositionValueEventArgs;
            if (position != null &&
                connectedLayer == position.LayerName && connection != null)
            {
                SolutionHelper helper = connection as SolutionHelper;
                if (helper != null)
                    helper.SearchMenu(position.LayerIndex); 
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This class has no mute state, so every request is applied at once.
        /// </summary>
        private void OnAssignBankToScreen(Object sender, ValueEventArgs e)
        {
            // global assign for screen GuiScene
            LayerPositionValueEventArgs position = e as LayerPositionValueEventArgs;
            if (position == null)
                return;

            // The result has three values: null when the layer was not found and is now pending,
            // true when a new connection was made, false when nothing changed.
            bool? layerResult = ConnectToLayer(position.LayerName);

            bool bankChanged = false;
            if (bankIndex != position.LayerIndex)
            {
                bankChanged = true;
                bankIndex = position.LayerIndex;
            }

            // A pending layer suppresses the update even when the bank changed. The bank is still
            // stored, so if layer B is missing and index 8 arrives, bankIndex becomes 8, and
            // OnConnectionsAdded later signals the worker with bank 8 once B appears.
            if (layerResult.HasValue &&
                (bankChanged || layerResult.Value))
                RequestUpdate();
        }

        /// <summary>
        /// Receives the names of newly added connections while a layer is pending.
        /// </summary>
        private void OnConnectionsAdded(List<string> layerNames)
        {
            if (pendingLayer != null)
            {
                if (layerNames.Contains(pendingLayer))
                {
                    // Removing the handler before ConnectToLayer avoids a second subscription,
                    // because a failed lookup there calls WatchForConnections again.
                    StopWatchingForConnections();   // first, remove handler
                    bool? connected = ConnectToLayer(pendingLayer);
                    if (connected.HasValue && connected.Value)
                        RequestUpdate();
                }
            }
            else
            {
                // Nothing is pending, so the subscription serves no purpose and is dropped.
                StopWatchingForConnections();
            }
        }

        private void OnConnectionFunctionsChanged(Int32 first, Int32 last)
        {
            // The window is bankIndex..bankIndex+(lastControl-firstControl+1), one function per
            // control, and last == -1 is open-ended.
            if (first <= bankIndex + (lastControl - firstControl + 1))
            {
                // For example, with controls 1..8 and bank 16 the window is 16..24, and a change
                // starting at 20 with last -1 signals the worker. Unlike DiskConverter, changes
                // are never forwarded to other listeners.
                if (last >= bankIndex || last == -1)
                {
                    RequestUpdate();
                }
            }
        }

        /// <summary>
        /// If the connection doesn't have a chance to see a connection when the widget first loads up,
        /// this method hooks up the widget to the mainWindow object so it can be notified when
        /// a connection is created.
        /// </summary>
        private void WatchForConnections()
        {
            // Subscription happens only when this flag bit is set, and removal checks the same
            // bit, so the two calls stay paired.
            if ((CommandManager.Flags & AssemblyType.uriCache) != 0)
            {
                CommandManager.lastId += OnConnectionsAdded;
            }
        }

        /// <summary>
        /// When the connection becomes available, we don't need to hookup to the mainWindow object anymore, so we
        /// remove the handler.
        /// </summary>
        private void StopWatchingForConnections()
        {
            if ((CommandManager.Flags & AssemblyType.uriCache) != 0)
            {
                CommandManager.lastId -= OnConnectionsAdded;
            }
        }

        /// <summary>
        /// A matching name is treated as unchanged only when nothing is pending; while a layer is
        /// pending, a request for it looks it up again.
        /// </summary>
        private bool? ConnectToLayer(string layerName)
        {
            if (connectedLayer == layerName && pendingLayer == null)
            {
                return false;
            }

            if (connection != null)
            {
                connection.propStoreSet -= OnConnectionFunctionsChanged;
            }

            // On failure the field becomes null, so the worker pairs the controls with the default
            // group or calls JoinAction while the layer is pending.
            connection = Singleton<CommandManager>.Instance.FindConnection(layerName);

            if (connection == null)
            {
                pendingLayer = layerName;

                WatchForConnections();
                return null;
            }
            pendingLayer = null;
            // Always wrapped so OnSpillInfo can call SearchMenu, and subscribed after wrapping so
            // the later removal targets the same object.
            connection = new SolutionHelper(connection);
            connectedLayer = layerName;
            connection.propStoreSet += OnConnectionFunctionsChanged;

            return true;
        }

        /// <summary>
        /// Writes connection and bank under syncRoot, then sets the event outside the lock, so the
        /// woken worker can take the lock immediately.
        /// </summary>
        private void RequestUpdate()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);
                sharedState.Connection = connection;
                sharedState.BankIndex = bankIndex;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(syncRoot);
            }
            updateSignal.Set();
        }

        /// <summary>
        /// Works like the DiskConverter worker, but the order of choice is the connection's
        /// function, then defaultFunctionGroup, then JoinAction; there is no mute case.
        /// </summary>
        private void AssignBankThread()
        {
            CommandTableAspectToken.ExitXmlFile();
            BankRequest request = new BankRequest();

            while (updateSignal.WaitOne())
            {
                try
                {
                    bool lockTaken = false;

                    try
                    {
                        System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                        request.CopyFrom(sharedState);
                    }
                    finally
                    {
                        if (lockTaken)
                            System.Threading.Monitor.Exit(syncRoot);
                    }

                    // Bank position and control index advance together, so with bank 16 and
                    // controls 1..8, control 1 asks for position 16 and control 8 for position 23.
                    int bank = request.BankIndex;
                    int controlIndex = firstControl;
                    while (controlIndex <= lastControl)
                    {
                        var controlGroupId = new ControlGroupId(this.componentName,
                                                                this.regularity,
                                                                controlIndex,
                                                                StreamScope.ControlGroupOffset);

                        int functionIndex;
                        AssignerRegularity functionRegularity;

                        if (request.Connection != null &&
                            request.Connection.UpdateServer(bank, out functionIndex, out functionRegularity) && functionRegularity != 0)
                        {

                            var functionGroupId = new FunctionGroupId(this.functionGroupName,
                                                                      functionRegularity,
                                                                      functionIndex,
                                                                      FunctionGroupOffset);
                            Singleton<PackageQueue>.Instance.DeleteCommand(controlGroupId, functionGroupId);
                        }
                        else if (defaultFunctionGroup != null)
                        {
                            Singleton<PackageQueue>.Instance.DeleteCommand(controlGroupId, defaultFunctionGroup);
                        }
                        else
                        {
                            Singleton<PackageQueue>.Instance.JoinAction(controlGroupId);
                        }

                        ++controlIndex;
                        ++bank;

                    } }
                catch (Exception e)
                {
                    // The failing pass stops at that control, and the loop returns to waiting for
                    // the next signal.
                    queryID.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }

        /// <summary>
        /// Value-type request copied by the worker under syncRoot, so a pass uses one consistent
        /// connection and bank pair.
        /// </summary>
        private struct BankRequest
        {
            public CommandSettings Connection;
            public int BankIndex;
            public void CopyFrom(BankRequest other)
            {
                this.Connection = other.Connection;
                BankIndex = other.BankIndex;
            }
        }

        #endregion
    }
}
