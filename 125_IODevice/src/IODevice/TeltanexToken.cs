namespace PRIRORA.IODevice {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using PRIRORA.Severity;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Parameters;

    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using System.Text;


    /// <summary>
    /// The (abstract) base class for @I devices.
    /// </summary>
    public abstract class TeltanexToken
        : PluginOptions, TextFileDesigner {
        /// <summary>
        /// The initial string for port name buildout
        /// </summary>
        public const short propStorePosition = 0;
        /// <summary>
        /// The initial index for port image buildout
        /// </summary>
        public const short firstUrl = 1;

        /// <summary>
        /// The name reported while the driver has no I/O Net Host.
        /// </summary>
        public const string messagePosition = "UNINTEGRATED";

        /// <summary>
        /// The marker shown by ToString while the driver is not attached
        /// to a pane.
        /// </summary>
        public const string keywordsCount = "UNHOSTED";

        private Host idDisposed;

        private PaneTable categoryEnabled;
        private bool colorMap;
        private bool containerLength;

        /// <summary>
        /// Reference to the system environment
        /// </summary>
        private ResourceHelper rootQuery;

        /// <summary>
        /// Signals that a device's settings have changed
        /// </summary>
        private System.EventHandler<FormEditor> settingsChangedHandler;

        /// <summary>
        /// Signals that autodetection failed
        /// </summary>
        private System.EventHandler<VersionListValueEventArgs> autodetectFailedHandler;

        /// <summary>
        /// Signals that the device has been integrated into an environment
        /// </summary>
        private System.EventHandler<DeviceEventArgs> integratedHandler;

        private bool cancelDisposed;

        /// <summary>
        /// A severity-based trace source, for self-diagnosing device usage
        /// 
        /// This source is used in the base class for tracing integration,
        /// I/O registration and status changes.
        /// </summary>
        public abstract SeverityTraceSource Trace { get; }

        /// <summary>
        /// Device settings
        /// 
        /// @I Devices must override this, and should all have the same uniform structure.
        /// 
        /// If a device driver were to contain multiple complex configurable settings,
        /// it would generally be done so through a grouping system that could collapse
        /// and expand to keep the UI uncluttered. At this point, a more custom configuration
        /// display would be implemented. If so, this property may be left null.
        /// </summary>
        public abstract DeviceSettings Settings { get; }

        public abstract CommunicationsProtocol CommunicationsProtocol { get; }

        private SignalFlows wrapperList = SignalFlows.Duplex;
        private readonly object containerList = new object();

        private readonly object lastAddress = new object();

        private readonly List<DeploymentManager> addressEnabled = new List<DeploymentManager>();
        private readonly List<GroupProvider> lastColor = new List<GroupProvider>();

        /// <summary>
        /// Instantiates a TeltanexToken object attached to the provided pane.
        /// </summary>
        /// <param name="childHandler"></param>
        protected TeltanexToken(PaneTable childHandler) {
            FreeView = childHandler;
        }

        protected void DisposeOptions() {
            UnregisterAction();
        }

        /// <summary>
        /// Device drivers are grouped according to their primary command set.
        /// </summary>
        public virtual Classification IncreaseCommand {
            get {
                DeviceClassificationAttribute attribute
                    = Utils.ActionListPaneSite.LoadMenuItem<DeviceClassificationAttribute>(this, false);
                if (attribute == null)
                    return null;

                return attribute.Classification;
            }
        }

        /// <summary>
        /// The device identifier
        /// 
        /// While attached to a pane, this is the pane's id and the device index,
        /// both one-based and separated by a space, for example "1 2".
        /// Otherwise the value of EnableImage is returned.
        /// </summary>
        public virtual string FreeSolution {
            get {
                PaneTable pane = FreeView;
                if (pane != null) {
                    // Both parts are shown one-based. For example, a pane Id of 0 and an
                    // AllocatePath of 1 give "1 2".
                    return String.Format("{0} {1}",
                        pane.Id + 1, AllocatePath + 1);
                }

                return EnableImage;
            }
        }

        /// <summary>
        /// The identifier used while the driver is not attached to a pane.
        /// </summary>
        public virtual string EnableImage {
            get { return "0"; }
        }

        /// <summary>
        /// The device name as presented to user (I/O Net friendly name)
        ///
        /// The SolraLor friendly name of the device must not contain non-RFC3986
        /// unreserved characters as this name is also converted unto the DeviceNode
        /// name, the default name of the DeviceNode UIElement and a unique identifier for
        /// a particular driver instance, relative to an SolraLor group.
        /// </summary>
        public string EnableFunction {
            get {
                Host host = HideControl;
                if (host == null)
                    return messagePosition;

                return host.Name;
            }

            set {
                Host host = HideControl;
                if (host == null)
                    return;

                // Assigning the default name token clears HasCustomName and restores the
                // pane-derived name from SelectOutline. Any other value is stored as given. With
                // no host, the assignment is ignored.
                bool isDefault = value == DeviceSettings.DefaultNameToken;
                HasCustomName = !isDefault;

                host.Name = (isDefault) ? SelectOutline : value;
            }
        }

        /// <summary>
        /// Indicates whether associated I/O Host has a non-default name
        ///
        /// This property should be protected in derrived classes
        /// </summary>
        public bool HasCustomName {
            get { return this.cancelDisposed; }
            private set { this.cancelDisposed = value; }
        }

        /// <summary>
        /// Indicates the I/O Net Host associated with this driver instance.
        /// 
        /// If this driver instance is integrated into an environment,
        /// this property returns a final, non-null reference to this
        /// driver instance's host.
        /// 
        /// Before a driver is integrated into the environment, the value
        /// of this property is subject to change.
        /// </summary>
        public Host HideControl {
            get {
                bool lockTaken = false;
                Host host;

                try {
                    Monitor.Enter(this.containerList, ref lockTaken);
                    host = this.idDisposed;
                } finally {
                    if (lockTaken)
                        Monitor.Exit(this.containerList);
                }

                return host;
            }

            // Swapping the host moves the name and status handlers from the old host to the new
            // one while holding the host lock. After the lock is released, the new host's status
            // is set from QuoteAction; this does nothing when the value is null.
            private set {
                bool lockTaken = false;
                try {
                    Monitor.Enter(this.containerList, ref lockTaken);

                    // Handlers are removed from the previous host first, so a replaced host can no
                    // longer raise name or status changes into this driver.
                    if (this.idDisposed != null) {
                        idDisposed.NameChanged -= UpdateTreeNode;
                        idDisposed.NetworkStatusChanged -= ExitImage;
                    }

                    this.idDisposed = value;

                    if (this.idDisposed != null) {
                        idDisposed.NameChanged += UpdateTreeNode;
                        idDisposed.NetworkStatusChanged += ExitImage;
                    }
                } finally {
                    if (lockTaken)
                        Monitor.Exit(this.containerList);
                }

                UnregisterNode();
            }
        }

        /// <summary>
        /// Indicates whether this device driver has duplex
        /// SolraLor hosts or a single-transmit/receive host
        /// 
        /// This property should be protected in derrived classes
        /// </summary>
        public SignalFlows DeployDockingPane {
            get { return this.wrapperList; }
            protected set {
                if (this.wrapperList == value)
                    return;

                this.wrapperList = value;

                // The new flow value is stored before the permissions and slots are refreshed,
                // because HandleSignalFlowsChanged reads DeployDockingPane.
                HandleSignalFlowsChanged();

                DeviceSettings settings
                    = new DeviceSettings();

                settings.HostHasRx
                    = this.wrapperList.HasFlag(SignalFlows.Receiver);

                settings.HostHasTx
                    = this.wrapperList.HasFlag(SignalFlows.Transmitter);

                IncreaseView(settings);
            }
        }

        /// <summary>
        /// Displays whether it is connected or not
        /// 
        /// This property should be protected in derrived classes
        /// </summary>
        public bool QuoteAction {
            get { return this.colorMap; }
            protected set {
                // VALIDATE for redundant sets
                if (this.colorMap == value)
                    return;

                // The host status is updated before the event is raised, so handlers already see
                // the new NetStatus: Started when online, Available otherwise.
                this.colorMap = value;
                UnregisterNode();

                DeviceSettings settings
                    = new DeviceSettings();

                settings.IsOnline
                    = this.colorMap;

                IncreaseView(settings);
            }
        }

        /// <summary>
        /// Indicates the user-friendly, non-controller name of the device
        /// </summary>
        public virtual string SelectOutline {
            get {
                PaneTable pane = FreeView;
                if (pane == null)
                    return messagePosition;

                return pane.BuildDeviceName(this);
            }
        }

        /// <summary>
        /// Indicates whether device was autodetected
        /// 
        /// The default value, FALSE, indicates that the user must do something to
        /// get the "information" up so the device can perform whatever function.
        /// TRUE - indicates that the device was started by a 'special' string, so the
        /// device is doing its thing (instead of configuring) and coming online
        /// immediately.
        /// 
        /// MUST be set by devices during autodetection.  It's too easy to miss
        /// otherwise.
        /// 
        /// This property should be protected in derrived classes
        /// </summary>
        public bool ChangeServer {
            get { return this.containerLength; }
            protected internal set {
                if (this.containerLength == value)
                    return;

                this.containerLength = value;

                DeviceSettings settings
                    = new DeviceSettings()
                {
                    WasAutodetected = value
                };

                IncreaseView(settings);
            }
        }

        /// <summary>
        /// The pane this driver instance is attached to, or a null reference
        /// if it is not attached
        /// </summary>
        public PaneTable FreeView {
            get {
                bool lockTaken = false;
                PaneTable pane;

                try {
                    Monitor.Enter(this.lastAddress, ref lockTaken);
                    pane = this.categoryEnabled;
                } finally {
                    if (lockTaken)
                        Monitor.Exit(this.lastAddress);
                }

                return pane;
            }

            // Setting the pane to the same value returns early without changing subscriptions.
            // Detaching from a pane forces QuoteAction to false, and that is done outside the lock
            // because it raises a settings event.
            private set {
                bool detached = false;
                bool lockTaken = false;
                try {
                    Monitor.Enter(this.lastAddress, ref lockTaken);

                    if (this.categoryEnabled == value)
                        return;

                    if (this.categoryEnabled != null) {
                        this.categoryEnabled.dataMap -= ConnectGroup;
                    }

                    this.categoryEnabled = value;

                    if (this.categoryEnabled != null) {
                        this.categoryEnabled.dataMap += ConnectGroup;
                    } else {
                        detached = true;
                    }
                } finally {
                    if (lockTaken)
                        Monitor.Exit(this.lastAddress);
                }

                // This runs after the lock is released, so handlers for the settings-changed event
                // never run while the pane lock is held.
                if (detached) {
                    QuoteAction = false;
                }
            }
        }

        /// <summary>
        /// Returns TRUE if this driver instance is attached to a pane whose
        /// network status is started, otherwise FALSE.
        /// </summary>
        public bool ChangeToolbar {
            get {
                PaneTable pane = FreeView;
                return pane != null && pane.CleanTextFile == NetworkStatus.Started;
            }
        }

        /// <summary>
        /// The device index (relative to driver-instance type)
        /// </summary>
        public virtual ushort AllocatePath {
            get { return 0; }
        }

        /// <summary>
        /// A reference to the @I Environment, if integrated
        /// </summary>
        protected ResourceHelper PublishPlugin {
            get { return this.rootQuery; }
            private set {
                // The change hook runs only on an actual change, so setting null twice during
                // teardown triggers it at most once.
                if (this.rootQuery != value) {
                    this.rootQuery = value;
                    HandleEnvironmentChanged();
                }
            }
        }

        /// <summary>
        /// Atomic array of controller managers
        /// </summary>
        public DeploymentManager[] UpdateTeltanex {
            get {
                bool lockTaken = false;
                DeploymentManager[] managers;

                try {
                    Monitor.Enter(this.addressEnabled, ref lockTaken);
                    // Callers get a copy taken under the lock, so they can enumerate it while
                    // cards are being added.
                    managers = this.addressEnabled.ToArray();
                } finally {
                    if (lockTaken)
                        Monitor.Exit(this.addressEnabled);
                }

                return managers;
            }
        }

        /// <summary>
        /// The active I/O Group Collections for this Device.
        /// </summary>
        public IEnumerable<GroupProvider> UnregisterTextFile {
            get {
                bool lockTaken = false;
                IEnumerable<GroupProvider> groups;

                try {
                    Monitor.Enter(this.lastColor, ref lockTaken);
                    groups = this.lastColor.ToArray();
                } finally {
                    if (lockTaken)
                        Monitor.Exit(this.lastColor);
                }

                return groups;
            }
        }

        /// <summary>
        /// Re-evaluates the online state from the status of the attached pane.
        /// </summary>
        protected virtual void UnregisterAction() {
            // A driver counts as online only while it is attached to a pane whose status is
            // Started. QuoteAction ignores the assignment when the value is unchanged.
            QuoteAction = ChangeToolbar;
        }

        /// <summary>
        /// Integrates this driver instance into a @I environment.
        ///
        /// This method is virtual, and thus can be inherited by derrived classes,
        /// but should not be overridden unless absolutely necessary.
        ///
        /// An example of a reason to override this method is if a driver defines additional
        /// subgroup(s)/collection(s) that must be asynchronously established and/or registered.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// This driver instance is already integrated in an environment.
        /// </exception>
        /// <exception cref="System.ApplicationException">
        /// This driver instance is not integrated into the environment, and registration
        /// of its I/O Net Host and/or its permission(s) failed.
        /// </exception>
        public virtual bool IntegrateIntoEnvironment(ResourceHelper environment) {

            // VALIDATE just in case
            if (PublishPlugin != null)
                throw new InvalidOperationException(
                    "Device is already integrated into an environment");

            IManagesDomains im
                = environment.Services.RebuildStore<IManagesDomains>();

            Host netHost
                = new Host(SelectOutline,
                    new DeviceID(FreeSolution), IncreaseCommand);

            // Any result from Register is treated as a failure. When that happens nothing has been
            // assigned yet, so there is nothing to undo.
            if (im.Register(netHost).Any())
                throw new ApplicationException(
                    String.Format("Failed to register device driver's I/O Net Host \"{0}\"", netHost)
                    );

            // The host must be set before PublishPlugin, because HandleEnvironmentChanged stops
            // with an error trace when it finds no host.
            HideControl = netHost;

            // This rollback deregisters and disposes the host and clears both references.
            // PublishPlugin is still null here, so clearing it raises no change notification.
            Action unregister
                = () => {
                    im.Deregister(netHost.Address);
                    netHost.Dispose();

                    // Clear out the property references
                    HideControl = null;
                    PublishPlugin = null;
                };

            ConnectionAttribute cpd
                = new ConnectionAttribute(this);

            // If permission registration fails, the host registration is undone before the
            // exception is thrown, so the instance is left unintegrated and can be integrated
            // again later.
            if (!cpd.DisconnectBookmark(environment)) {
                unregister();
                throw new ApplicationException(
                    "Failed to register device driver's permission(s)"
                    );
            }

            // Notify self(this) about environment
            PublishPlugin = environment;

            return true;
        }

        /// <summary>
        /// Notification that the environment reference has changed
        ///
        /// When an environment is present, perform the following tasks:
        /// [1] Associate the controller parameters with the device's I/O Host
        /// [2] Call BuildAndRegisterIO to build and register the device's I/O
        /// [3] Raise the activeData event
        /// </summary>
        protected virtual void HandleEnvironmentChanged() {
            ResourceHelper environment;

            Trace.TraceEvent(TraceEventType.Start, 0,
                "HandleEnvironmentChanged \"{0}\"", this);

            try {
                if (
                    ((environment = PublishPlugin) != null)
                    ) {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "HandleEnvironmentChanged \"{0}\" building I/O", this);

                    Host host = HideControl;

                    // If an environment is present but there is no host, the method returns
                    // without building I/O or raising activeData. The finally block still writes
                    // the Stop trace.
                    if (host == null) {
                        Trace.TraceEvent(TraceEventType.Error, 0,
                            "HandleEnvironmentChanged \"{0}\" environment is non-null, but device has no host domain", this);

                        return;
                    }

                    // The order matters: controller parameters are associated with the host first,
                    // then the I/O is built and registered, and the activeData event is raised
                    // last, after the I/O exists.
                    ConnectStream(host);
                    BuildAndRegisterIO(host);
                    AddAction();
                }
            } finally
            { Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this); }
        }

        private void ConnectStream(Host childHandler) {
            FindDialog(childHandler);

            IEnumerable<Parameter> parameters;

            bool lockTaken = false;
            try {
                // The manager list stays locked while each card updates its parameters and while
                // they are associated with the host. This keeps BuildToolbar from adding a card
                // partway through.
                Monitor.Enter(this.addressEnabled, ref lockTaken);

                // Update cards' parameters
                foreach (DeploymentManager cm in this.addressEnabled) {
                    cm.UpdateNode();
                }

                parameters = Utils.PaneTokenPaneSite.RebuildNode(
                    this.addressEnabled.Select(
                      (DeploymentManager devCard) => {
                          return devCard.NetParameter;
                      }));

                // ToArray is called inside the lock, so the lazy Select over the manager list is
                // evaluated before the lock is released.
                childHandler.AssociateParameters(parameters.ToArray());
            } finally {
                if (lockTaken)
                    Monitor.Exit(this.addressEnabled);
            }
        }

        /// <summary>
        /// Hook to allocate device and any other current parameters. Called every time
        /// the environment is set, before the controller parameters are associated.
        /// </summary>
        protected virtual void FindDialog(Host childHandler) {
        }

        protected void BuildToolbar(DeploymentManager childHandler) {
            bool lockTaken = false;
            try {
                Monitor.Enter(this.addressEnabled, ref lockTaken);
                this.addressEnabled.Add(childHandler);
            } finally {
                if (lockTaken)
                    Monitor.Exit(this.addressEnabled);
            }
        }

        /// <summary>
        /// Build, ADD and register I/O entit(y/ies) owned by this driver
        ///
        /// The default implementation does nothing.
        /// </summary>
        protected virtual void BuildAndRegisterIO(Host netHost) {
        }

        /// <summary>
        /// Returns false only when the collection could not be stored. A failure to register it
        /// with the environment is traced as a warning but still returns true, because the
        /// collection stays stored and subscribed.
        /// </summary>
        protected bool SearchDirectory(GroupProvider childHandler) {
            // Store the I/O Collection
            if (!RemoveEmulator(childHandler)) {
                this.Trace.TraceEvent(
                    TraceEventType.Error, 0,
                    "AttachIO \"{0}\" failed to store {1}",
                    this, childHandler);

                return false;
            }

            SplitContext(childHandler);

            if (!ChangeXmlFile(childHandler)) {
                this.Trace.TraceEvent(
                    TraceEventType.Warning, 0,
                    "AttachIO \"{0}\" failed to register {1} into environment",
                    this, childHandler);
            }

            return true;
        }

        private bool RemoveEmulator(GroupProvider childHandler) {
            bool lockTaken = false;

            try {
                Monitor.Enter(this.lastColor, ref lockTaken);
                // Adding the same collection twice throws ArgumentException instead of returning
                // false. As a result, the false branch in SearchDirectory is never reached by this
                // path.
                if (this.lastColor.Contains(childHandler))
                    throw new ArgumentException(
                        "Collection has already been stored.",
                        "deviceIOCollection");

                this.lastColor.Add(childHandler);
            } finally {
                if (lockTaken)
                    Monitor.Exit(this.lastColor);
            }

            return true;
        }

        private void SplitContext(GroupProvider childHandler) {
            foreach (FileTable table in Utils.ActivatorLayoutPaneSite.LoadMenuItem<FileTable>(
                childHandler.IncreasePane,
                childHandler.DisconnectBookmark)) {
                // Every input and output table of the group forwards its settings events through
                // SearchProject, which stamps them with this driver's device index.
                table.lastPath += SearchProject;
            }
        }

        private bool ChangeXmlFile(GroupProvider childHandler) {
            ResourceHelper netOwner;

            // Before integration there is no environment, so registration is skipped and false is
            // returned. The collection is still stored.
            if ((netOwner = PublishPlugin) == null)
                return false;

            IManagesDomains im
                = netOwner.Services.RebuildStore<IManagesDomains>();

            if (im == null)
                return false;

            SignalFlows flags;

            // The group's toolbar entity is always registered. Input slots and input-table entries
            // are registered only while the flow includes Receiver, and output ones only while it
            // includes Transmitter.
            im.Register(childHandler.ExtractToolbar);

            if ((flags = DeployDockingPane)
                .HasFlag(SignalFlows.Receiver)
                ) {
                im.Register(childHandler.InputSlot);

                im.Register(childHandler.IncreasePane
                    .SelectMany(table => table.ProcessAddin)
                    .ToArray()
                    );
            }

            if (flags
                .HasFlag(SignalFlows.Transmitter)
                ) {
                im.Register(childHandler.OutputSlot);

                im.Register(childHandler.DisconnectBookmark
                    .SelectMany(table => table.ProcessAddin)
                    .ToArray()
                    );
            }

            return true;
        }

        /// <summary>
        /// Notification that the device now supports SolraLorHost.Rx or
        /// SolraLorHost.Tx - or not
        /// 
        /// Refreshes the permissions and deregisters the input and/or output
        /// slots that are no longer supported.
        /// </summary>
        protected virtual void HandleSignalFlowsChanged() {
            ResourceHelper netOwner;

            if ((netOwner = PublishPlugin) != null) {
                // Modify permissions
                ConnectionAttribute porp
                    = new ConnectionAttribute(this);

                porp.IncreasePane(netOwner);

                // Disable Tx/Rx children if necessary
                IManagesNetwork imn
                    = netOwner.Services.RebuildStore<IManagesNetwork>();

                SignalFlows flags;
                // Dropping Transmitter deregisters the output slot of every stored group, and
                // dropping Receiver does the same for the input slots. Slots are never registered
                // again here when a flow is added back.
                if (!(flags = DeployDockingPane)
                    .HasFlag(SignalFlows.Transmitter)
                    ) {
                    // UnregisterTextFile returns a snapshot, so groups stored while this loop runs
                    // are not visited.
                    foreach (GroupProvider group in UnregisterTextFile) {
                        imn.Domains
                           .Deregister(group.OutputSlot.Address);
                    }
                }

                if (!flags
                    .HasFlag(SignalFlows.Receiver)
                    ) {
                    foreach (GroupProvider group in UnregisterTextFile) {
                        imn.Domains
                           .Deregister(group.InputSlot.Address);
                    }
                }
            }
        }

        /// <summary>
        /// Sets this driver instance's I/O Host's status according to the current
        /// QuoteAction property value
        /// </summary>
        private void UnregisterNode() {
            Host netHost = HideControl;
            if (netHost != null) {
                NetworkStatus currentStatus
                    = (QuoteAction) ? NetworkStatus.Started : NetworkStatus.Available;

                netHost.NetStatus = currentStatus;

                this.Trace.TraceEvent(TraceEventType.Information, 0,
                    "\"{0}\" updated to {1}", this, currentStatus);
            }
        }

        /// <summary>
        /// Occurs when the device's settings change.
        /// </summary>
        public event EventHandler<FormEditor> lastPath {
            // Handlers are combined lock-free using compare-and-swap. If another thread changes
            // the delegate between the read and the swap, the loop retries with the newer value.
            // The remove accessor works the same way.
            add {
                EventHandler<FormEditor> current
                    = this.settingsChangedHandler;

                EventHandler<FormEditor> previous;
                do {
                    previous = current;
                    EventHandler<FormEditor> combined = (EventHandler<FormEditor>)
                        Delegate.Combine(previous, value);

                    current = Interlocked.CompareExchange
                        (ref this.settingsChangedHandler, combined, previous);
                } while (current != previous);
            }

            remove {
                EventHandler<FormEditor> current
                    = this.settingsChangedHandler;

                EventHandler<FormEditor> previous;
                do {
                    previous = current;
                    EventHandler<FormEditor> remaining = (EventHandler<FormEditor>)
                        Delegate.Remove(previous, value);

                    current = Interlocked.CompareExchange
                        (ref this.settingsChangedHandler, remaining, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Raises the lastPath event
        /// </summary>
        /// <param name="childHandler">Event arguments (containing device index and settings)</param>
        protected virtual void DisconnectCondition(FormEditor childHandler) {
            // The delegate is copied to a local first, so a concurrent unsubscribe cannot make it
            // null between the check and the call.
            EventHandler<FormEditor> handler = this.settingsChangedHandler;
            if (handler != null)
                handler(this, childHandler);
        }

        protected void IncreaseView(DeviceSettings childHandler) {
            DisconnectCondition(
                new FormEditor()
                {
                    DeviceIndex = AllocatePath,
                    Settings = childHandler
                });
        }

        /// <summary>
        /// Hook to save device properties when the name is changed
        /// </summary>
        protected virtual void SavePage() {
        }

        /// <summary>
        /// Handles the pane's dataMap event by re-evaluating the online state
        /// </summary>
        private void ConnectGroup(
            Object childHandler,
            EventArgs sessionPosition) {
            UnregisterAction();
        }

        /// <summary>
        /// Saves the device properties and reports the host's new name
        /// </summary>
        private void UpdateTreeNode(
            object childHandler,
            NameChangedEventArgs sessionPosition) {
            SavePage();

            DeviceSettings settings
                = new DeviceSettings()
                {
                    Name = this.EnableFunction
                };

            IncreaseView(settings);
        }

        private void ExitImage(
            Object childHandler,
            NetworkStatusEventArgs<Address> sessionPosition) {
            UnregisterNode();
        }

        /// <summary>
        /// Fills the given settings with this driver's current state.
        /// </summary>
        public virtual DeviceSettings OpenDatabase(DeviceSettings childHandler) {
            // This overwrites the identity, name and state fields of the given instance and
            // returns that same object.
            childHandler.Id = FreeSolution;
            childHandler.Classification = IncreaseCommand;
            childHandler.Name = EnableFunction;

            childHandler.WasAutodetected = ChangeServer;
            childHandler.Index = AllocatePath;
            childHandler.IsOnline = QuoteAction;
            childHandler.HostHasRx = this.DeployDockingPane.HasFlag(SignalFlows.Receiver);
            childHandler.HostHasTx = this.DeployDockingPane.HasFlag(SignalFlows.Transmitter);

            return childHandler;
        }

        /// <summary>
        /// Takes the settings provided and applies the name, if any.
        /// Returns false if the settings are not DeviceSettings, otherwise true.
        /// </summary>
        public virtual bool AllocateStub(int childHandler, Object sessionPosition) {
            // A null or non-DeviceSettings argument returns false. A null Name leaves the current
            // name untouched. The integer argument is not used.
            DeviceSettings settings = sessionPosition as DeviceSettings;

            if (settings == null)
                return false;

            String name = settings.Name;
            if (name != null)
                EnableFunction = name;

            return true;
        }

        /// <summary>
        /// Supplies the version data reported when autodetection fails.
        /// The default implementation supplies none and returns false.
        /// </summary>
        public virtual bool AddSolution(out VersionData[] childHandler) {
            childHandler = null;

            return false;
        }

        public event EventHandler<VersionListValueEventArgs> childSession {
            add {
                EventHandler<VersionListValueEventArgs> current
                    = this.autodetectFailedHandler;

                EventHandler<VersionListValueEventArgs> previous;
                do {
                    previous = current;
                    EventHandler<VersionListValueEventArgs> combined = (EventHandler<VersionListValueEventArgs>)
                        Delegate.Combine(previous, value);

                    current = Interlocked.CompareExchange
                        (ref this.autodetectFailedHandler, combined, previous);
                } while (current != previous);
            }

            remove {
                EventHandler<VersionListValueEventArgs> current
                    = this.autodetectFailedHandler;

                EventHandler<VersionListValueEventArgs> previous;
                do {
                    previous = current;
                    EventHandler<VersionListValueEventArgs> remaining = (EventHandler<VersionListValueEventArgs>)
                        Delegate.Remove(previous, value);

                    current = Interlocked.CompareExchange
                        (ref this.autodetectFailedHandler, remaining, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Notify parent (monitor) that autodetect failed due to the current setup not working.
        /// </summary>
        protected void RegisterBitmap() {
            VersionData[] addresses;

            // When AddSolution reports no data, the handlers receive an empty array instead of
            // null.
            VersionListValueEventArgs args
                = (this.AddSolution(out addresses))
                ? new VersionListValueEventArgs(addresses)
                : new VersionListValueEventArgs(new VersionData[0]);

            EventHandler<VersionListValueEventArgs> handler = this.autodetectFailedHandler;

            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Signals that this device driver has been loaded and integrated into an
        /// environment.
        /// </summary>
        public event EventHandler<DeviceEventArgs> activeData {
            add {
                EventHandler<DeviceEventArgs> current
                    = this.integratedHandler;

                EventHandler<DeviceEventArgs> previous;
                do {
                    previous = current;
                    EventHandler<DeviceEventArgs> combined = (EventHandler<DeviceEventArgs>)
                        Delegate.Combine(previous, value);

                    current = Interlocked.CompareExchange
                        (ref this.integratedHandler, combined, previous);
                } while (current != previous);
            }

            remove {
                EventHandler<DeviceEventArgs> current
                    = this.integratedHandler;

                EventHandler<DeviceEventArgs> previous;
                do {
                    previous = current;
                    EventHandler<DeviceEventArgs> remaining = (EventHandler<DeviceEventArgs>)
                        Delegate.Remove(previous, value);

                    current = Interlocked.CompareExchange
                        (ref this.integratedHandler, remaining, previous);
                } while (current != previous);
            }
        }

        private void AddAction() {
            EventHandler<DeviceEventArgs> handler = this.integratedHandler;

            if (handler != null)
                handler(this, new DeviceEventArgs(this));
        }

        public override String ToString() {
            String description = String.Format("{0} [\"{1}\"][ID:{2}]",
                this.IncreaseCommand,
                this.EnableFunction,
                this.FreeSolution);

            PaneTable pane = FreeView;

            if (pane == null) {
                return String.Format("{0}[{1}]",
                    description, keywordsCount);
            }

            // The device position is shown one-based. For example, an AllocatePath of 0 prints as
            // ".1".
            string location = String.Format("[{0}.{1}]",
                pane, this.AllocatePath + 1);
            return String.Format("{0}{1}[{2}]",
                description, location, ((QuoteAction) ? "online" : "not online"));
        }

        /// <summary>
        /// Produces a human-readable list of IO Entities that are losely associated with this device.
        /// This is mainly for debugging purposes.
        /// </summary>
        public virtual string UncheckIcon() {
            StringBuilder builder
                = new StringBuilder();

            builder.AppendLine(this.ToString());

            foreach (GroupProvider group in UnregisterTextFile) {
                builder.AppendLine(group.ToString());

                foreach (FileTable ito in group.IncreasePane) {
                    builder.AppendLine(ito.ToString());

                    foreach (DeploymentManager cdm in ito.ClearCondition) {
                        builder.AppendLine(cdm.ToString());
                    }
                }

                foreach (FileTable ito in group.DisconnectBookmark) {
                    builder.AppendLine(ito.ToString());

                    foreach (DeploymentManager cdm in ito.ClearCondition) {
                        builder.AppendLine(cdm.ToString());
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Teardown runs in two phases: the host is deregistered and disposed and the group tables
        /// are disposed first, then the environment, host and pane references are cleared. Clearing
        /// PublishPlugin before the deregistration would leave the host registered, because the
        /// deregister step reads the environment from that property. base.Dispose always runs, even
        /// if a phase throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    // PHASE ONE
                    // Clear out all I/O Net structures
                    Host netOwner
                        = HideControl;

                    if (netOwner != null) {
                        ResourceHelper netNo = PublishPlugin;

                        if (netNo != null) {
                            netNo.Services.RebuildStore<IManagesDomains>()
                                 .Deregister(netOwner.Address);
                        }

                        netOwner.Dispose();
                    }

                    // The group list is locked while its tables are collected for disposal, so a
                    // concurrent SearchDirectory cannot change the list during enumeration.
                    bool lockTaken = false;
                    try {
                        Monitor.Enter(this.lastColor, ref lockTaken);

                        // Clear out all I/O Collections
                        Utils.ActionConverterPaneSite.LoadMenuItem(
                            (IEnumerable<IDisposable>)this.lastColor.SelectMany(group => group.IncreasePane));

                        Utils.ActionConverterPaneSite.LoadMenuItem(
                            (IEnumerable<IDisposable>)this.lastColor.SelectMany(group => group.DisconnectBookmark));
                    } finally {
                        if (lockTaken)
                            Monitor.Exit(this.lastColor);
                    }

                    // PHASE TWO
                    // Dereference and render... inert
                    PublishPlugin = null;
                    // Setting HideControl to null unhooks the NameChanged and NetworkStatusChanged
                    // handlers from the disposed host, so later host events no longer reach this
                    // driver.
                    HideControl = null;
                    // Setting FreeView to null unhooks the pane's dataMap handler and forces
                    // QuoteAction to false. Because HideControl is already null at this point, no
                    // host status update is attempted.
                    FreeView = null;
                }
            } finally {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The index is overwritten on the incoming arguments before they are re-raised, so
        /// handlers always see this driver's AllocatePath no matter what the table set.
        /// </summary>
        private void SearchProject(object childHandler, FormEditor sessionPosition) {
            sessionPosition.DeviceIndex = AllocatePath;

            DisconnectCondition(sessionPosition);
        }
    }
}
