/*
 * Base for an I/O device that attaches itself to a network environment. IntegrateIntoEnvironment
 * finds or registers a Host domain for the device ID and stores it in UpdatePane, then stores the
 * environment in FreeAssistant; that setter runs HandleEnvironmentChanged, which builds group
 * parameters and I/O through overridable hooks. Collections added with BatchBuildActivity are kept
 * in a locked list, their contexts are wired to forward settings events, and their domains are
 * registered according to the Rx/Tx flags in ChangeEmulator. Online state follows the
 * RegistryScopeServerLayout held in DetachQueue and is pushed to the host's network status.
 * Changes to flows, online state, autodetection and host name are reported as DeviceSettings
 * through the rootMessage event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{

    /// <summary>
    /// Two private lock objects guard the host and the registry scope separately, and the group and
    /// collection lists are locked on themselves. Readers of those lists get snapshot arrays rather
    /// than the live lists.
    /// </summary>
    public abstract class DeviceOptionsServerLayout : 
        DialogLoaderServerLayout, 
        OptionsAttributeServerLayout
    {
        #region Protected Methods

        /// <summary>
        /// Lets derived classes re-evaluate online state on demand, through the same path that the
        /// registry scope's nextLock event uses.
        /// </summary>
        protected void EditMemory()
        {
            AddServer();
        }

        #endregion // Protected Methods

        #region Protected

        /// <summary>
        /// Assigning through DetachQueue rather than the field subscribes EditNetwork to the
        /// scope's nextLock event. Passing null returns early because the field is already null, so
        /// no offline event is raised.
        /// </summary>
        protected DeviceOptionsServerLayout(RegistryScopeServerLayout nextPropStore)
        {
            DetachQueue = nextPropStore;

        }

        public abstract SeverityTraceSource Trace { get; }
        public abstract DeviceSettings Settings { get; }

        #region DetachCondition

        public virtual Classification DetachCondition
        {
            // Null when the lookup yields nothing, because of the null-conditional access. The
            // value feeds new hosts, ToString and EnableAssistant.
            get { return FormManagerServerLayout.EnablePane<DeviceClassificationAttribute>(this, false)?.Classification; }
        }

        #endregion // DetachCondition

        #region ExtractEditor

        public virtual string ExtractEditor
        {
            get { return "0"; }
        }

        #endregion // ExtractEditor

        public abstract CommunicationsProtocol CommunicationsProtocol { get; }
        public abstract string DeviceId { get; }

        #region ConnectDatabase

        /// <summary>
        /// The name lives on the host domain, not in this object. Before integration, reads return
        /// UNINTEGRATED, and writes are logged as errors and dropped, leaving HasCustomName
        /// unchanged.
        /// </summary>
        public string ConnectDatabase
        {
            get
            { 
                var host = UpdatePane;

                if (host == null)
                    return windowInitialized;

                return host.Name;
            }
            set
            {
                var host = UpdatePane;

                if (host == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "Device {0} has no host domain, so name can not be applied.",
                        DeviceId);
                    return;
                }

                // Writing DeviceSettings.DefaultNameToken resets the host to the generated
                // CloneFile name and clears HasCustomName; any other value is stored as a custom
                // name. When the host later raises NameChanged, GenerateSymbol reports the name
                // read back through this getter.
                var setToDefault    =
                    value == DeviceSettings.DefaultNameToken;

                HasCustomName       = !setToDefault;
                host.Name           =
                    setToDefault ? CloneFile : value;
            }
        }

        #region HasCustomName

        bool nodeToken;

        public bool HasCustomName
        {
            get { return nodeToken; }
            private set{ nodeToken = value; }
        }

        #endregion // HasCustomName

        #endregion // ConnectDatabase

        #region UpdatePane
        Host versionLength;

        /// <summary>
        /// Swapping the host moves the NameChanged and NetworkStatusChanged subscriptions under
        /// managerList, so a replaced host has its handlers removed. ViewDirectory then runs
        /// outside the lock to push the current online state onto the new host, and it does nothing
        /// when the new host is null.
        /// </summary>
        public Host UpdatePane
        {
            get { lock(managerList) return versionLength; }
            private set
            {
                lock (managerList)
                {
                    if (versionLength != null)
                    {
                        versionLength.NameChanged -= GenerateSymbol;
                        versionLength.NetworkStatusChanged -= SplitBookmark;
                    }
    
                    versionLength = value;

                    if (versionLength != null)
                    {
                        versionLength.NameChanged += GenerateSymbol;
                        versionLength.NetworkStatusChanged += SplitBookmark;
                    }
                }

                ViewDirectory();
            }
        }

        #endregion // UpdatePane

        #region ChangeEmulator
        /// <summary>
        /// Defaults to both directions. The flags decide which slots and contexts DeployTeltanex
        /// registers and which ones HandleSignalFlowsChanged deregisters.
        /// </summary>
        SignalFlows containerMap = SignalFlows.Rx | SignalFlows.Tx;

        public SignalFlows ChangeEmulator
        {
            get { return containerMap; }
            protected set
            {
                // Equal values return early, so no deregistration or event occurs. Removed
                // directions are deregistered first, then a settings event carries only HostHasRx
                // and HostHasTx. Example: changing Rx|Tx to Rx deregisters every collection's
                // OutputSlot and reports HostHasRx true, HostHasTx false.
                if (containerMap == value)
                    return;

                containerMap = value;

                HandleSignalFlowsChanged();
                CheckXmlFile(
                    new DeviceSettings {
                        HostHasRx = containerMap.HasFlag(SignalFlows.Rx),
                        HostHasTx = containerMap.HasFlag(SignalFlows.Tx)
                });
            }
        }

        #endregion // ChangeEmulator

        #region ConnectActivator
        bool lineCache;

        public bool ConnectActivator
        {
            get { return lineCache; }
            protected set
            {
                // Only a real change updates the host's NetStatus and raises a settings event with
                // IsOnline. Repeated AddServer calls with the same result stay silent.
                if (lineCache == value)
                    return;

                lineCache = value;

                ViewDirectory();
                CheckXmlFile(
                    new DeviceSettings {
                        IsOnline = lineCache
                });
            }
        }

        #endregion // ConnectActivator

        #region CloneFile

        public virtual string CloneFile
        {
            // Generated name, used for new hosts and for resetting a custom name. It is
            // UNINTEGRATED when no registry scope is attached; otherwise it is whatever the scope
            // builds for this device.
            get
            {
                var episode = DetachQueue;

                return (episode == null) ? windowInitialized : 
                    episode.BuildDeviceName(this);
            }
        }

        #endregion // CloneFile

        #region DeployBuilder
        bool variableHandle;

        public bool DeployBuilder
        {
            get { return variableHandle; }
            protected internal set
            {
                // The protected internal setter lets code in the same assembly change the flag.
                // Only a change is reported, as WasAutodetected.
                if (variableHandle == value)
                    return;

                variableHandle = value;
                CheckXmlFile(
                    new DeviceSettings {
                        WasAutodetected = value,
                });
            }
        }

        #endregion // DeployBuilder

        #region DetachQueue
        RegistryScopeServerLayout lastTimer;

        /// <summary>
        /// Resubscribes EditNetwork inside syncObjectDisposed when the scope changes. Detaching
        /// forces ConnectActivator to false after the lock is released, so its event does not run
        /// while the lock is held. Reattaching does not recompute online state; that waits for the
        /// next nextLock event or EditMemory.
        /// </summary>
        public RegistryScopeServerLayout DetachQueue
        {
            get { lock(syncObjectDisposed) return lastTimer; }
            private set
            {
                var disconnected    = false;

                lock (syncObjectDisposed)
                {
                    if (lastTimer == value)
                        return;

                    if (lastTimer != null)
                        lastTimer.nextLock      -= EditNetwork;

                    lastTimer = value;

                    if (lastTimer != null)
                        lastTimer.nextLock      += EditNetwork;
                    else
                        disconnected            = true;
                }

                if (disconnected)
                    ConnectActivator            = false;
            }
        }

        #region SortDialog

        public bool SortDialog
        {
            get
            {
                // True only with an attached scope whose CleanAddin is NetworkStatus.Available.
                // AddServer copies this value into ConnectActivator.
                var enclosure   = DetachQueue;
                return enclosure != null &&
                    enclosure.CleanAddin == NetworkStatus.Available;
            }
        }

        #endregion // SortDialog

        #region DisableNode

        /// <summary>
        /// Stamped as DeviceIndex on every outgoing StoreServiceServerLayout. ToString shows it
        /// plus one, so the default 0 prints as 1.
        /// </summary>
        public virtual ushort DisableNode
        {
            get { return 0; }
        }

        #endregion // DisableNode


        #endregion // DetachQueue

        #region Network Port

        public const short nodeMap = 0;

        #endregion // Network Port

        #region PlatformId
        public const short propStoreToken = 1;
        #endregion // PlatformId

        /// <summary>
        /// The first text is the name used when no host or scope exists. The second appears in
        /// ToString when no scope is attached.
        /// </summary>
        public const string windowInitialized = "UNINTEGRATED";
        public const string previousData = "UNHOSTED";

        #region FreeAssistant
        StoreTableServerLayout nextWindow;

        protected StoreTableServerLayout FreeAssistant
        {
            get { return nextWindow; }
            // Setting a different environment runs HandleEnvironmentChanged. That also happens
            // when Dispose clears it to null, where only the start and stop traces are written.
            private set
            {
                if (nextWindow == value) return;

                nextWindow = value;
                HandleEnvironmentChanged();
            }
        }
        #endregion // FreeAssistant


        #region ToggleOutline
        public GroupEventArgsServerLayout[]
            ToggleOutline
        {
            // Returns a copy, so callers can enumerate while DeployGroup adds under the same lock.
            get { lock (namesHeader) return namesHeader.ToArray(); }
        }

        readonly
            List<GroupEventArgsServerLayout>
            namesHeader     =
            new List<GroupEventArgsServerLayout>();

        #endregion // ToggleOutline
    
        #region DeviceIOCollections
        public IEnumerable<PluginTypeServerLayout> DeviceIOCollections
        {
            // Snapshot array, so HandleSignalFlowsChanged and ClearDomain enumerate without
            // holding the list lock.
            get { lock (userDataMap) return userDataMap.ToArray(); }
        }

        readonly
            List<PluginTypeServerLayout> userDataMap =
                new List<PluginTypeServerLayout>();

        #endregion // DeviceIOCollections

        /// <summary>
        /// Recomputes online state from the scope. It is reached from EditMemory and, through
        /// EditNetwork, from the scope's nextLock event.
        /// </summary>
        protected virtual void AddServer()
        {
            ConnectActivator = SortDialog;
        }

        #region IntegrateIntoEnvironment

        /// <summary>
        /// A second call throws, even with the same environment, until Dispose clears
        /// FreeAssistant. UpdatePane must be set before FreeAssistant, because that setter runs
        /// HandleEnvironmentChanged, which logs an error and builds nothing without a host. Returns
        /// true whenever it returns; failures surface as exceptions from NavigateAssistant.
        /// </summary>
        public virtual bool IntegrateIntoEnvironment(
            StoreTableServerLayout environment)
        {
            if (FreeAssistant != null)
            {
                throw new InvalidOperationException(
                    "Device is already integrated into an environment");
            }

            UpdatePane = NavigateAssistant(environment);
            FreeAssistant = environment;

            global::PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                TraceEventType.Information, 0,
                "Integrated \"{0}\".", this);

            return true;
        }

        /// <summary>
        /// Reuses a host that NetManager already knows for this device ID. The found domain is cast
        /// with as, so a non-Host domain yields null. Otherwise a new Host is created with the
        /// CloneFile name and the current classification and registered; any item returned by
        /// Register is treated as failure and throws ApplicationException.
        /// </summary>
        Host NavigateAssistant(StoreTableServerLayout nextPropStore)
        {
            var deviceId            = new DeviceID(DeviceId);
            var netManager          = nextPropStore.Services
                .DisconnectAspect<NetManager>();
            var networkDomains      = netManager.Domains;

            var hostId              = netManager
                .Hosts.GetHostId(deviceId);

            if (hostId != HostID.Default)
            {
                var presetMessage      = networkDomains.GetDomain(
                    new Address(hostId));

                return presetMessage as Host;
            }

            var successCondition      = new Host(CloneFile, deviceId,
                DetachCondition);

            if (networkDomains.Register(new Domain[] { successCondition }).Any())
            {
                throw new ApplicationException("Failed to register " + 
                    "device driver's I/O Net Host " + 
                    string.Format("\"{0}\"", successCondition));
            }

            return successCondition;
        }

        #endregion // IntegrateIntoEnvironment

        /// <summary>
        /// Start and Stop traces bracket the work in try/finally, so they pair even on an early
        /// return or an exception. With both an environment and a host, the steps run in order:
        /// CopySolution and group parameters, then BuildAndRegisterIO, then the idHeader event.
        /// Listeners therefore see the device after its I/O is built.
        /// </summary>
        protected virtual void HandleEnvironmentChanged()
        {
            Trace.TraceEvent(TraceEventType.Start, 0,
                "HandleEnvironmentChanged \"{0}\"",
                this);

            try
            {
                var environment = FreeAssistant;
                if (environment != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "HandleEnvironmentChanged \"{0}\" building I/O",
                        this);

                    var host = UpdatePane;
                    if (host == null)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0,
                            "HandleEnvironmentChanged \"{0}\" environment " +
                            "is non-null, but device has no host domain",
                            this);

                        return;
                    }

                    TestPage(host);
                    BuildAndRegisterIO(host);
                    RemoveGroup();
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0,
                    "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        /// <summary>
        /// CopySolution runs first, so groups it adds through DeployGroup are included. Each group
        /// is updated and projected to its NetParameter inside the namesHeader lock. The LoadPage
        /// result is turned into an array before AssociateParameters gets it.
        /// </summary>
        void TestPage(Host nextPropStore)
        {
            CopySolution(nextPropStore);

            lock (namesHeader)
            {
                foreach (var buffer in namesHeader)
                {
                    buffer.UpdateCondition();
                }

                nextPropStore.AssociateParameters(
                    ToolboxOptionsServerLayout.LoadPage(
                        namesHeader.Select(ClearRegistry))
                        .ToArray());
            }
        }

        protected virtual void CopySolution(Host nextPropStore)
        {
        }

        /// <summary>
        /// Duplicates are not checked here, unlike in AddWindow. Groups are read only by TestPage,
        /// so one added later is associated on the next environment change.
        /// </summary>
        protected void DeployGroup(GroupEventArgsServerLayout nextPropStore)
        {
            lock (namesHeader)
            {
                namesHeader.Add(nextPropStore);
            }
        }
            
        /// <summary>
        /// Empty by default. It runs after group parameters are associated with the host and before
        /// idHeader is raised.
        /// </summary>
        protected virtual void BuildAndRegisterIO(Host netHost)
        {
        }

        /// <summary>
        /// Stores the collection, wires its contexts, then registers its domains unless the flag is
        /// false. A duplicate collection throws from AddWindow before any wiring. A failed
        /// registration, for example before integration, only logs a warning and still returns
        /// true, leaving the collection stored but unregistered.
        /// </summary>
        protected bool BatchBuildActivity(
            PluginTypeServerLayout nextPropStore, 
            bool syncObjectCache     =
            true)
        {
            if (!AddWindow(nextPropStore))
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "AttachIO \"{0}\" failed to store {1}",
                    this, nextPropStore);
                return false;
            }

            IncreaseCommand(nextPropStore);

            if (syncObjectCache && !DeployTeltanex(nextPropStore))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "AttachIO \"{0}\" failed to register {1} into environment",
                    this, nextPropStore);
            }

            return true;
        }

        #region AddWindow

        /// <summary>
        /// Duplicates are found with List.Contains, which uses the type's Equals. The exception
        /// names the parameter deviceIOCollection.
        /// </summary>
        bool AddWindow(PluginTypeServerLayout nextPropStore)
        {
            lock (userDataMap)
            {
                if (userDataMap.Contains(nextPropStore))
                    throw new ArgumentException(
                        "Collection has already been stored.",
                        "deviceIOCollection");

                userDataMap.Add(nextPropStore);
            }

            return true;
        }

        #endregion // AddWindow

        #region IncreaseCommand

        void IncreaseCommand(PluginTypeServerLayout nextPropStore)
        {
            // Subscribes SortMemory to rootMessage on each input context from NavigateDialog and
            // each output context from CopyEmulator, both passed to
            // DeploymentTableServerLayout.EnablePane. Their settings events are then re-raised as
            // this device's own.
            foreach (var connection in
                DeploymentTableServerLayout.EnablePane<MenuContextServerLayout>(
                    new IEnumerable<MenuContextServerLayout>[] {
                        nextPropStore.NavigateDialog,
                        nextPropStore.CopyEmulator }))
            {
                connection.rootMessage
                    += SortMemory;
            }
        }

        /// <summary>
        /// Overwrites the incoming DeviceIndex with this device's index before forwarding, so every
        /// forwarded payload carries one index. The original sender is dropped; CloneToolbox raises
        /// the event with this device as sender.
        /// </summary>
        void SortMemory(object nextPropStore,
            StoreServiceServerLayout syncObjectCache)
        {
            syncObjectCache.DeviceIndex
                = DisableNode;

            CloneToolbox(syncObjectCache);
        }

        #endregion // IncreaseCommand

        #region DeployTeltanex

        /// <summary>
        /// Returns false when not integrated or when NetManager has no Domains. UpdateDisk is
        /// registered whatever the flows are. The input slot and the CopyOptions domains of the
        /// input contexts are registered only with Rx, and the output counterparts only with Tx;
        /// with Tx alone, InputSlot and the input contexts are skipped. Register results are not
        /// checked here.
        /// </summary>
        bool DeployTeltanex(PluginTypeServerLayout nextPropStore)
        {
            var environment = FreeAssistant;

            if (environment == null)
                return false;

            var manager = environment.Services
                            .DisconnectAspect<NetManager>().Domains;

            if (manager == null)
                return false;

            manager.Register(new Domain[] { nextPropStore.UpdateDisk });

            var signalFlows = ChangeEmulator;
            if (signalFlows.HasFlag(SignalFlows.Rx))
            {
                manager.Register(new Domain[] { nextPropStore.InputSlot });
                manager.Register(
                    nextPropStore.NavigateDialog.SelectMany(ToggleOptions).ToArray());
            }

            if (signalFlows.HasFlag(SignalFlows.Tx))
            {
                manager.Register(new Domain[] { nextPropStore.OutputSlot });
                manager.Register(
                    nextPropStore.CopyEmulator.SelectMany(FormatActivator).ToArray());
            }

            return true;
        }

        #endregion // DeployTeltanex

        #region HandleSignalFlowsChanged

        /// <summary>
        /// Reads the flows after the setter has stored them, and does nothing without an
        /// environment. For each direction now missing, each collection's matching slot address is
        /// deregistered.
        /// </summary>
        protected virtual void HandleSignalFlowsChanged()
        {
            var environment = FreeAssistant;
            if (environment != null)
            {
                var netManager      = environment.Services
                        .DisconnectAspect<NetManager>();

                var signalFlows     = ChangeEmulator;
                if (!signalFlows.HasFlag(SignalFlows.Tx))
                {
                    foreach (var collection in DeviceIOCollections)
                    {
                        netManager.Domains.Deregister(
                            new Address[] { collection.OutputSlot.Address });
                    }
                }

                if (!signalFlows.HasFlag(SignalFlows.Rx))
                {
                    foreach (var collection in DeviceIOCollections)
                    {
                        netManager.Domains.Deregister(
                            new Address[] { collection.InputSlot.Address });
                    }
                }
            }
        }

        #endregion // HandleSignalFlowsChanged

        #region ViewDirectory

        /// <summary>
        /// Maps ConnectActivator to Available or Unavailable on the host; the is check also skips a
        /// null host. Runs after host swaps, after online changes and on the host's
        /// NetworkStatusChanged event.
        /// </summary>
        void ViewDirectory()
        {
            var host = UpdatePane;

            if (host is Host)
            {
                var netStatus               = ConnectActivator ?
                    NetworkStatus.Available : NetworkStatus.Unavailable;

                host.NetStatus        = netStatus;

                Trace.TraceEvent(TraceEventType.Information, 0,
                    "\"{0}\" updated to {1}",
                    this, netStatus);
            }
        }

        #endregion // ViewDirectory


        #region rootMessage

        /// <summary>
        /// Carries both forwarded context events and this device's own partial settings changes.
        /// </summary>
        public event EventHandler<StoreServiceServerLayout> rootMessage;

        protected virtual void CloneToolbox(StoreServiceServerLayout nextPropStore)
        {
            // Copying the handler to a local before the null check means a concurrent unsubscribe
            // between the check and the call cannot cause a null invocation.
            var handler                       = rootMessage;
            if (handler != null)
                handler(this, nextPropStore);
        }

        /// <summary>
        /// Wraps a partial DeviceSettings, with only the changed fields set by its callers,
        /// together with the current DisableNode as DeviceIndex.
        /// </summary>
        protected void CheckXmlFile(DeviceSettings nextPropStore)
        {
            CloneToolbox(
                new StoreServiceServerLayout {
                    DeviceIndex
                        = DisableNode,

                    Settings
                        = nextPropStore,
                });
        }

        #endregion // rootMessage

        /// <summary>
        /// Empty hook, run on a host rename before the new name is reported.
        /// </summary>
        protected virtual void DisableDrive()
        {
        }

        void EditNetwork(object nextPropStore, EventArgs syncObjectCache)
        {
            AddServer();
        }

        /// <summary>
        /// Reports the name read back through ConnectDatabase, which is the host's current name at
        /// that moment.
        /// </summary>
        void GenerateSymbol(object nextPropStore,
            NameChangedEventArgs syncObjectCache)
        {
            DisableDrive();
            CheckXmlFile(
                new DeviceSettings
                {
                    Name                    = ConnectDatabase
                });
        }

        void SplitBookmark(
            object nextPropStore,
            NetworkStatusEventArgs<Address>
                syncObjectCache)
        {
            ViewDirectory();
        }

        #region EnableAssistant

        /// <summary>
        /// Fills the caller's object in place and returns that same instance. It sets identity,
        /// classification, name, autodetection, index, online state and both flow flags, unlike the
        /// partial payloads from CheckXmlFile.
        /// </summary>
        public virtual DeviceSettings
            EnableAssistant(DeviceSettings nextPropStore)
        {
            nextPropStore.Id                = DeviceId;
            nextPropStore.Classification    = DetachCondition;

            nextPropStore.Name              = ConnectDatabase;

            nextPropStore.WasAutodetected   = DeployBuilder;
            nextPropStore.Index             = DisableNode;

            nextPropStore.IsOnline          = ConnectActivator;
            nextPropStore.HostHasRx           = 
                ChangeEmulator.HasFlag(SignalFlows.Rx);
            nextPropStore.HostHasTx           =
                ChangeEmulator.HasFlag(SignalFlows.Tx);

            return nextPropStore;
        }

        #endregion // EnableAssistant

        #region BuildContext

        /// <summary>
        /// Applies serializable settings
        /// </summary>
        /// <param name="nextPropStore">Instance number</param>
        /// <param name="syncObjectCache">Settings to apply</param>
        public virtual
            bool BuildContext(int nextPropStore, object syncObjectCache)
        {
            // Any object that is not a DeviceSettings returns false with no change. Only a
            // non-null Name is applied, through ConnectDatabase, so the default token resets the
            // generated name; a missing host logs an error, yet the method still returns true.
            var success
                    = syncObjectCache as DeviceSettings;

            if (success == null)
            {
                return false;
            }

            var name    = success.Name;
            if (name != null)
            {
                ConnectDatabase    = name;
            }

            return true;
        }

        #endregion // BuildContext

        #region AddDeployment

        /// <summary>
        /// Gets deployment files, populates them, and returns them
        /// </summary>
        public virtual bool AddDeployment(out VersionData[] nextPropStore)
        {
            // Default provides no files: output null and false.
            nextPropStore  = null;
            return false;
        }

        #endregion // AddDeployment

        #region categoryPosition

        public event EventHandler<VersionListValueEventArgs>
            categoryPosition;

        /// <summary>
        /// A false result from AddDeployment becomes an empty array. A true result passes on the
        /// array as returned.
        /// </summary>
        protected void ShowPane()
        {
            VersionData[]
                prompt;

            var eventArgs
                = AddDeployment(out prompt)
                ? new VersionListValueEventArgs(prompt)
                : new VersionListValueEventArgs(new VersionData[0]);

            var handler     = categoryPosition;
            if (handler != null)
                handler(this, eventArgs);
        }

        #endregion // categoryPosition

        #region idHeader

        public event EventHandler<DeviceEventArgs>
            idHeader;

        /// <summary>
        /// Private, and called only from HandleEnvironmentChanged after I/O is built; raises
        /// idHeader with this device wrapped in DeviceEventArgs.
        /// </summary>
        void RemoveGroup()
        {
            var handler     = idHeader;
            if (handler != null)
                handler(this, new DeviceEventArgs(this));
        }

        #endregion // idHeader

        #region ToString

        /// <summary>
        /// With classification C, name Pump, ID 7 and no scope, the result is C
        /// ["Pump"][ID:7][UNHOSTED]. With scope S, index 0 and online state, it is C
        /// ["Pump"][ID:7][S.1][online]. A null classification formats as empty text.
        /// </summary>
        public override string ToString()
        {
            var typeName    = string.Format(
                "{0} [\"{1}\"][ID:{2}]",
                DetachCondition, ConnectDatabase, DeviceId);

            var episode      = DetachQueue;
            if (episode == null)
                return string.Format("{0}[{1}]", typeName, previousData);

            var offsetName      = string.Format("[{0}.{1}]", 
                episode, (DisableNode + 1));

            return string.Format("{0}{1}[{2}]", typeName, offsetName,
                ConnectActivator ? "online" : "not online");
        }

        #endregion // ToString

        #region ClearDomain
        /// <summary>
        /// Outputs list of subdevices this device contains
        /// </summary>
        public virtual string ClearDomain()
        {
            // One line per item, depth first: the device, then for each collection the collection
            // itself, each input context followed by its ViewForm signals, then each output
            // context and its signals.
            var namespaceName
                      = new StringBuilder();

            namespaceName.AppendLine(
                ToString());

            foreach (var deviceIOCollection in
                    DeviceIOCollections)
            {
                namespaceName.AppendLine(
                    deviceIOCollection.ToString());

                foreach (var input in
                            deviceIOCollection.NavigateDialog)
                {
                    namespaceName.AppendLine(
                        input.ToString());

                    foreach (var signal in
                                input.ViewForm)
                    {
                        namespaceName.AppendLine(
                            signal.ToString());
                    }
                }

                foreach (var output in
                            deviceIOCollection.CopyEmulator)
                {
                    namespaceName.AppendLine(
                        output.ToString());

                    foreach (var signal in
                                output.ViewForm)
                    {
                        namespaceName.AppendLine(
                            signal.ToString());
                    }
                }
            }

            return namespaceName.ToString();
        }

        #endregion // ClearDomain

        /// <summary>
        /// Managed cleanup runs only when disposing. The host address is deregistered from the
        /// environment and the host is disposed, then every context of every collection goes to
        /// WindowServiceServerLayout.EnablePane under the collection lock. The casts rely on
        /// IEnumerable&lt;T&gt; covariance. Clearing FreeAssistant, UpdatePane and DetachQueue
        /// drops the event subscriptions, and clearing DetachQueue may raise one last IsOnline
        /// false event. base.Dispose runs in finally even if cleanup throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    var host = UpdatePane;
                    if (host != null)
                    {
                        var environment = FreeAssistant;
                        if (environment != null)
                        {
                            environment.Services
                                .DisconnectAspect<NetManager>()
                                    .Domains.Deregister(new Address[] { host.Address });
                        }

                        host.Dispose();
                    }

                    lock(userDataMap)
                    {
                        WindowServiceServerLayout.EnablePane(
                            (IEnumerable<IDisposable>)userDataMap.SelectMany(UnregisterMethod));
                        WindowServiceServerLayout.EnablePane(
                            (IEnumerable<IDisposable>)userDataMap.SelectMany(ProcessAssembly));
                    }

                    FreeAssistant       = null;
                    UpdatePane     = null;

                    DetachQueue     = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// managerList guards the host field; syncObjectDisposed guards the registry scope field.
        /// </summary>
        readonly object managerList = new object();
        readonly object syncObjectDisposed = new object();

        #endregion // protected

        #region private

        #region ClearRegistry

        /// <summary>
        /// Method group used by TestPage to project groups to their NetParameter.
        /// </summary>
        static Parameter ClearRegistry(
            GroupEventArgsServerLayout nextPropStore)
        {
            return nextPropStore.NetParameter;
        }

        #endregion // ClearRegistry

        #region ToggleOptions

        /// <summary>
        /// ToggleOptions and FormatActivator are the same projection to CopyOptions, used for the
        /// input and output sides in DeployTeltanex.
        /// </summary>
        static IEnumerable<Domain> ToggleOptions(
            MenuContextServerLayout nextPropStore)
        {
            return nextPropStore.CopyOptions;
        }

        #endregion // ToggleOptions()

        #region FormatActivator

        static IEnumerable<Domain> FormatActivator(
            MenuContextServerLayout nextPropStore)
        {
            return nextPropStore.CopyOptions;
        }

        #endregion // FormatActivator()

        #region helpers

        /// <summary>
        /// Projections used by Dispose to flatten each collection's input and output contexts.
        /// </summary>
        static IEnumerable<MenuContextServerLayout> UnregisterMethod(
            PluginTypeServerLayout nextPropStore)
        {
            return nextPropStore.NavigateDialog;
        }

        static IEnumerable<MenuContextServerLayout> ProcessAssembly(
            PluginTypeServerLayout nextPropStore)
        {
            return nextPropStore.CopyEmulator;
        }

        #endregion // helpers

        #endregion // private
    }
}
