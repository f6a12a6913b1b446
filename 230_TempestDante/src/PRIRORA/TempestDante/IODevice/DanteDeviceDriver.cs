/*
 * Implements the shared behaviour of drivers for networked audio devices. When the base class asks
 * for IO, it builds one IO collection per sub host (audio, GPI, temperature sensors, power
 * supplies, fans and so on). It tracks the browsed device properties and derives the driver id
 * from them, and it combines the allowed flag with the node network status to give the online
 * state. Routing work goes to a DanteRoutingDeviceHost created in the constructor, whose change
 * event feeds settings, sample rate and network-connection notifications back out. An optional
 * ConMonDeviceHost, which subclasses supply, is told about online, config and id changes. Settings
 * snapshots are read from and written to the IO collections while the rename guard and ConMon
 * buffering are active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using SolteRen;
using PRIRORA.TempestDante.Metering;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.IODevice.Parameter;
using Snapshot = PRIRORA.IODevice.Snapshotting.Snapshot;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Subclasses must provide the ConMon host and gateway, and they pick which optional IO exists
    /// by overriding the builder hooks, which return null by default, and the specification-driven
    /// counts.
    /// </summary>
    public abstract class DanteDeviceDriver : DeviceDriverBase, IHostsDanteDeviceIO, IProvidesMeteredComponents, IHasNetworkInterfaces
    {
        private DanteDeviceClassification _classification;
        /// <summary>
        /// Starts as a fresh GUID string, so each driver has a distinct DeviceId before any
        /// settings or browsed properties replace it. It is replaced by
        /// ApplyPreIntegrationSettings, ApplyVendorSpecificDataPreIntegration or
        /// ResetIdDueToBrowsedDeviceId.
        /// </summary>
        private string _previousId = Guid.NewGuid().ToString();
        /// <summary>
        /// The None sentinel means "not browsed". HasBeenBrowsed compares against it, so any other
        /// value counts as browsed.
        /// </summary>
        private BrowsedDeviceProperties _browsedDeviceProperties = BrowsedDeviceProperties.None;
        private NodeNetworkStatus _nodeNetworkStatus;
        private DanteRoutingDeviceHost _danteRoutingDeviceHost;
        /// <summary>
        /// True only for the duration of ApplySettings. While it is set, MayRename refuses every
        /// rename.
        /// </summary>
        private bool _isApplyingSettings;
        private bool _isAllowed;
        /// <summary>
        /// Name captured before integration, from settings or from browsed properties. It feeds
        /// DefaultName and is applied as Name by InitializeDeviceName once a NetHost exists.
        /// </summary>
        private string _integratedDeviceName;
        private ConMonDeviceHost _conMonDeviceHost;
        /// <summary>
        /// One-way latch. See the DeviceIODriversReady setter.
        /// </summary>
        private bool _deviceIODriversReady;
        private EventHandler _hasBeenBrowsedChanged;
        private EventHandler _meteredComponentsUpdated;
        /// <summary>
        /// One collection per sub host. Get, build and snapshot access lock on this dictionary
        /// itself, and building a second collection for the same id replaces the first entry.
        /// </summary>
        private readonly Dictionary<SubHostId, DeviceIOCollection> _ioCollections = new Dictionary<SubHostId, DeviceIOCollection>();
        private readonly ushort _indexOnHost;
        private EventHandler _networkConnectionsChanged;
        private EventHandler<NameClashEventArgs> _attemptedRenameToOfflineDevice;
        /// <summary>
        /// Suffix recognised on driver ids. When the id ends with it, the rename conflict check
        /// uses only the text before the first '.'.
        /// </summary>
        private const string ReferencePosition = ".Comp";

        public abstract void BuildConMonDeviceHost();

        protected abstract ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment);

        protected DanteDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host)
        {
            // The routing host is created and subscribed here, so routing changes reach
            // HandleRoutingDeviceChanged from construction until Dispose disposes the host.
            PriroraAssert.Assert(host != null);
            _indexOnHost = indexOnHost;
            _danteRoutingDeviceHost = new DanteRoutingDeviceHost(this);
            _danteRoutingDeviceHost.RoutingDeviceChanged += RoutingDeviceChanged;
        }

        public static string ConvertDanteDeviceIdToDriverId(DeviceId danteDeviceId)
        {
            PriroraAssert.Assert(danteDeviceId != null);
            // The driver id is simply the string form of the device id. BuildDeviceId uses this
            // unless a subclass overrides it.
            return danteDeviceId.ToString();
        }

        /// <summary>
        /// Returns the mutable _previousId, so a driver's id can change when browsed properties
        /// with a different device id are applied.
        /// </summary>
        public override string DeviceId => _previousId;

        public override string DefaultName => _integratedDeviceName ?? base.DefaultName;

        public override ushort IndexOnHost => _indexOnHost;

        public sealed override PRIRORA.SolraLor.Connections.CommunicationsProtocol CommunicationsProtocol
        {
            get { return DanteCommunicationsProtocol.Instance; }
        }

        public virtual bool HasConfigData
        {
            // Builds the whole memento only to test it for null. The default BuildConfigData
            // returns null, so this is false unless a subclass overrides it.
            get { return BuildConfigData() != null; }
        }

        public virtual DanteDeviceConfigurationMemento BuildConfigData()
        {
            return null;
        }

        public virtual void LoadConfigData(DanteDeviceConfigurationMemento data)
        {
        }

        public DanteDeviceClassification DanteDeviceClassification
        {
            get { return _classification; }
            internal set {
                // May be set once, with a non-null value. A second assignment throws even if it
                // passes the same classification.
                PriroraAssert.Assert(value != null);
                if (_classification != null)
                    throw new InvalidOperationException("Dante device classification can not be changed subsequent to initial configuration");
                _classification = value;
            }
        }

        protected internal virtual string CompatibleManufacturerId
        {
            get
            {
                // With no classification this returns an empty string, so
                // IsCompatibleWithBrowsedDevice fails for any browsed manufacturer id that is not
                // empty.
                DanteDeviceClassification c = DanteDeviceClassification;
                if (c != null)
                    return c.ManufacturerId;
                return string.Empty;
            }
        }

        protected internal virtual IEnumerable<Id64> CompatibleModelIds
        {
            get
            {
                // With no classification the model list is empty, so the Contains test in
                // IsCompatibleWithBrowsedDevice is false and compatibility fails.
                DanteDeviceClassification c = DanteDeviceClassification;
                if (c != null)
                    return c.ModelIds;
                return Enumerable.Empty<Id64>();
            }
        }

        public NodeNetworkStatus NodeNetworkStatus
        {
            get {
                return _nodeNetworkStatus;
            }
            internal set
            {
                // The equality early-out avoids recomputing online state and queuing a redundant
                // ConMon command.
                if (_nodeNetworkStatus == value)
                    return;
                _nodeNetworkStatus = value;
                RefreshIsOnline();
                // Pushes the freshly recomputed IsOnline and IsOnlineAmbiguous to ConMon. This is
                // skipped when no ConMon host has been built.
                ConMonDeviceHost?.ChangeMemoryAndAddCommand(IsOnline, IsOnlineAmbiguous);
            }
        }

        public bool IsAllowed
        {
            get {
                return _isAllowed;
            }
            internal set
            {
                if (_isAllowed == value)
                    return;
                // Same pattern as NodeNetworkStatus: RefreshIsOnline forces the driver offline and
                // unambiguous while this is false.
                _isAllowed = value;
                RefreshIsOnline();
                ConMonDeviceHost?.ChangeMemoryAndAddCommand(IsOnline, IsOnlineAmbiguous);
            }
        }

        public ConMonDeviceHost ConMonDeviceHost
        {
            get {
                return _conMonDeviceHost;
            }
            protected set
            {
                _conMonDeviceHost = value;
            }
        }

        public ConMonMessagingGateway ConMonMessagingGateway
        {
            get
            {
                // Computed on every read. It is null until the driver has an environment, so
                // callers must handle null.
                if (Environment == null)
                    return null;
                return GetConMonMessagingGateway(Environment);
            }
        }

        public virtual DanteChannelRanges DanteChannelRanges
        {
            get { return DanteChannelRanges.All; }
        }

        public Capabilities Capabilities
        {
            get
            {
                // Reads DanteDeviceClassification, so a classification must be set. The flag is
                // true once the device has been browsed or when the classification is not generic,
                // and false only for an unbrowsed generic device.
                var isGeneric = HasBeenBrowsed || !DanteDeviceClassification.IsGeneric; // If the device is generic and hasn't been browsed, then we don't know its capabilities.
                int routableInputs;
                // The channel providers are disposable and are disposed after counting. A channel
                // counts as routable when every sub domain of its NetIO is connected, and a
                // channel with no sub domains also counts. For example, 8 mapped inputs with 2
                // having a disconnected sub domain gives 6.
                using (var inputDrivers = GetInputAudioChannelDrivers())
                    routableInputs = inputDrivers.RoutingMappedChannels.Count(ch => ch.NetIO.SubDomains.All(subDomain => subDomain.IsConnected));
                int routableOutputs;
                using (var outputDrivers = GetOutputAudioChannelDrivers())
                    routableOutputs = outputDrivers.RoutingMappedChannels.Count(ch => ch.NetIO.SubDomains.All(subDomain => subDomain.IsConnected));
                return new Capabilities(isGeneric, routableInputs, routableOutputs);
            }
        }

        public static int CountIo(IEnumerable<DeviceIO> deviceIos)
        {
            // Counts connected net components, not IO objects. For example, two IOs with three
            // components each, of which four are connected, gives 4.
            return deviceIos.SelectMany(deviceIo => deviceIo.NetComponents).Count(component => component.IsConnected);
        }

        /// <summary>
        ///     Dictionary of device 'connections' in the form [networkId, connection].
        /// </summary>
        public PerNetworkResources<DeviceConnection> NetworkConnections
        {
            get
            {
                // Falls back to an empty per-network set rather than null when no routing device
                // is available.
                return DanteRoutingDeviceHost.SafeAccessRoutingDevice(
                    routingDevice => routingDevice.NetworkInterfacesHandler.Connections,
                    PerNetworkResources<DeviceConnection>.BuildFrom(Enumerable.Empty<DeviceConnection>()));
            }
        }

        internal void NotifyNetworkConnectionsChanged()
        {
            RaiseNetworkConnectionsChanged();
        }

        public event EventHandler NetworkConnectionsChanged
        {
            // Custom accessors over a private delegate field let Dispose drop every subscriber by
            // nulling the field.
            add { _networkConnectionsChanged = (EventHandler)Delegate.Combine(_networkConnectionsChanged, value); }
            remove { _networkConnectionsChanged = (EventHandler)Delegate.Remove(_networkConnectionsChanged, value); }
        }

        private void RaiseNetworkConnectionsChanged()
        {
            if (_networkConnectionsChanged != null)
                _networkConnectionsChanged(this, EventArgs.Empty);
        }

        public bool DeviceIODriversReady
        {
            get { return _deviceIODriversReady; }

            private set
            {
                // One-way latch: once true it stays true and assignments of false are ignored. So
                // HandleBuiltAndRegisteredIO runs only on the first true assignment, even if IO is
                // built again.
                if (_deviceIODriversReady || !value)
                    return;
                _deviceIODriversReady = true;
                HandleBuiltAndRegisteredIO();
            }
        }

        private SubHost GetOrCreateSubHost(SubHostId subHostId, out bool subHostExists)
        {
            // Returns null, with subHostExists false, when there is no environment or no NetHost
            // yet. BuildAndAttachDeviceIOCollection turns that null into an exception.
            subHostExists = false;
            var environment = Environment;
            if (environment == null)
                return null;
            var host = NetHost;
            if (host == null)
                return null;
            var domainsManager = environment.Services.Get<NetManager>().Domains;
            // The sub host's address nests the enum's numeric value one level under the device
            // host's address. This is how an existing sub host is found again in the domain
            // manager.
            var expectedSubHostAddress = host.Address.CreateNested((ushort)subHostId);
            var domain = domainsManager.GetDomain(expectedSubHostAddress);
            var subHost = domain as SubHost;
            var subHostName = NameFromSubHostId(subHostId);
            subHostExists = subHost != null;
            // An existing sub host keeps its identity but is renamed if NameFromSubHostId now
            // gives a different name.
            if (subHostExists && !subHost.Name.Equals(subHostName))
                subHost.Name = subHostName;
            // The new SubHost is only constructed here. The caller passes true as the second
            // AttachIO argument exactly when it was constructed rather than found.
            return subHost ?? new SubHost(host, (ushort)subHostId, subHostName);
        }

        protected virtual string NameFromSubHostId(SubHostId subHostId)
        {
            // The default name is the enum value's description text. Subclasses may override it to
            // name sub hosts differently.
            return EnumExtensions.ToDescription(subHostId);
        }

        public IEnumerable<DanteDeviceIO> DanteDeviceIO
        {
            // Flattens the IO of every attached collection and keeps only the DanteDeviceIO
            // instances.
            get { return this.SelectAllIO().OfType<DanteDeviceIO>(); }
        }

        public virtual bool ShouldAnnounceOverheating
        {
            get { return true; }
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Order matters: each category attaches its own sub host collection, then the ConMon
            // device is rebuilt so it sees all IO. The ready latch is set last so
            // HandleBuiltAndRegisteredIO sees every collection.
            base.BuildAndRegisterIO(netHost);
            BuildAndRegisterAudioIO();
            BuildAndRegisterGpiChannels();
            BuildAndRegisterTemperatureSensors();
            BuildAndRegisterPsus();
            BuildAndRegisterFans();
            BuildAndRegisterRensaviaChannels();
            BuildAndRegisterDiagnosticEvents();
            BuildAndRegisterMiscIO();
            BuildIOParameters();
            ConMonDeviceHost?.RebuildDeviceAndAddCommand();
            DeviceIODriversReady = true;
        }

        protected virtual void HandleBuiltAndRegisteredIO()
        {
            // Runs once, after all IO exists. It copies the routing device's state through the
            // routing host and sets the compensated-gain read-only state from the current online
            // flag.
            RefreshRoutingDeviceChannelMapping();
            RefreshCompensatedGainReadOnly();
        }

        protected virtual ushort GetAudioInputCount()
        {
            // Read from the DeviceSpecificationAttribute on the concrete driver type. Override to
            // compute the count another way.
            return DeviceSpecificationAttribute.GetValue(this, m => m.AudioInputCount);
        }

        protected virtual ushort GetAudioOutputCount()
        {
            return DeviceSpecificationAttribute.GetValue(this, m => m.AudioOutputCount);
        }

        private void BuildAndRegisterAudioIO()
        {
            // Skipped entirely when the specification reports no audio IO, in which case
            // GetDeviceIOCollection(SubHostId.Audio) stays null. The builder is disposed once the
            // collection is attached.
            if (!DeviceSpecificationAttribute.GetValue(this, m => m.AnyAudioIO))
                return;
            using (var ioBuilder = GetAudioDeviceIOBuilder())
            {
                ioBuilder.InputCount = GetAudioInputCount();
                ioBuilder.OutputCount = GetAudioOutputCount();
                BuildAndAttachDeviceIOCollection(SubHostId.Audio, ioBuilder);
            }
        }

        protected virtual AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new GenericAudioDeviceIOBuilder();
        }

        protected virtual DeviceIOBuilder GetGpiChannelsBuilder()
        {
            // Default null. If the specification reports GPI IO, an override must supply a
            // builder, because BuildAndAttachDeviceIOCollection asserts it is non-null.
            return null;
        }

        private void BuildAndRegisterGpiChannels()
        {
            if (!DeviceSpecificationAttribute.GetValue(this, m => m.AnyGpiIO))
                return;
            using (var ioBuilder = GetGpiChannelsBuilder())
                BuildAndAttachDeviceIOCollection(SubHostId.Gpi, ioBuilder);
        }

        private void BuildAndRegisterRensaviaChannels()
        {
            if (!DeviceSpecificationAttribute.GetValue(this, m => m.AnyRensaviaIO))
                return;
            // When the specification reports RENSAVIA IO, the override must return a builder, because
            // the counts are set on it directly.
            using (var ioBuilder = GetRensaviaChannelsBuilder())
            {
                // Both counts come from the specification, not from the builder override.
                ioBuilder.InputCount = DeviceSpecificationAttribute.GetValue(this, m => m.RensaviaInputCount);
                ioBuilder.OutputCount = DeviceSpecificationAttribute.GetValue(this, m => m.RensaviaOutputCount);
                BuildAndAttachDeviceIOCollection(SubHostId.Rensavia, ioBuilder);
            }
        }

        protected virtual AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            return null;
        }

        private void BuildAndRegisterTemperatureSensors()
        {
            ushort count = DeviceSpecificationAttribute.GetValue(this, m => m.TemperatureSensorCount);
            // A zero count adds no collection, so the Temperature lookup stays null for such
            // devices.
            if (count == 0)
                return;
            using (var ioBuilder = new TemperatureSensorDriver.Builder { Count = count })
                BuildAndAttachDeviceIOCollection(SubHostId.Temperature, ioBuilder);
            // After attaching, each sensor has its parameters built and is registered with the
            // shared TemperatureSensorMonitor, with this driver as its owner.
            GetDeviceIOCollection(SubHostId.Temperature).Inputs.OfType<TemperatureSensorDriver>().ForEach(BuildAndRegisterTemperatureSensor);
        }

        private void BuildAndRegisterPsus()
        {
            ushort count = DeviceSpecificationAttribute.GetValue(this, m => m.PsuCount);
            if (count == 0)
                return;
            using (var ioBuilder = new PsuDriver.Builder { Count = count })
                BuildAndAttachDeviceIOCollection(SubHostId.Psu, ioBuilder);
            // Each power supply builds its parameters once its collection is attached.
            // HandleIsOnlineChanged later reads their switch parameters.
            GetDeviceIOCollection(SubHostId.Psu).Inputs.OfType<PsuDriver>().ForEach(psu => psu.BuildParameters(null));
        }

        private void BuildAndRegisterFans()
        {
            ushort count = DeviceSpecificationAttribute.GetValue(this, m => m.FanCount);
            if (count == 0)
                return;
            using (var ioBuilder = new FanDriver.Builder { Count = count })
                BuildAndAttachDeviceIOCollection(SubHostId.Fan, ioBuilder);
            // Same pattern as the power supplies: parameters are built only after the collection
            // has been attached.
            GetDeviceIOCollection(SubHostId.Fan).Inputs.OfType<FanDriver>().ForEach(driver => driver.BuildParameters(null));
        }

        private void BuildAndRegisterDiagnosticEvents()
        {
            // Unlike the other categories there is no specification check. Whether diagnostic
            // events exist depends only on the override returning a builder, and a null builder
            // ends the method early.
            using (var ioBuilder = GetDiagnosticEventsBuilder())
            {
                if (ioBuilder == null)
                    return;
                BuildAndAttachDeviceIOCollection(SubHostId.DiagnosticEvents, ioBuilder);
            }
        }

        protected virtual DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return null;
        }

        /// <summary>
        /// Hook for extra subclass IO. It runs after diagnostic events and before
        /// BuildIOParameters.
        /// </summary>
        protected virtual void BuildAndRegisterMiscIO()
        {

        }

        public DeviceIOCollection GetDeviceIOCollection(SubHostId subHostId)
        {
            // Returns null for any sub host that was never built, such as the fan collection of a
            // device with a zero fan count, so callers check for null.
            lock (_ioCollections)
                return _ioCollections.TryGetValueOrDefault(subHostId, null);
        }

        protected DeviceIOCollection BuildAndAttachDeviceIOCollection(SubHostId subHostId, DeviceIOBuilder deviceIOBuilder)
        {
            PriroraAssert.Assert(deviceIOBuilder != null);
            // The whole lookup, attach and store sequence runs under the dictionary lock. It
            // throws if no sub host can be obtained (no environment or NetHost) or if AttachIO
            // reports failure, and in that case nothing is stored.
            lock (_ioCollections)
            {
                bool createdNewSubHost;
                var subHost = GetOrCreateSubHost(subHostId, out createdNewSubHost);
                if (subHost == null)
                    throw new ApplicationException(string.Format("Failed to retrieve sub host for {0} ({1})", subHostId, GetType()));
                var ios = new DeviceIOCollection(subHost, deviceIOBuilder);
                if (!AttachIO(ios, !createdNewSubHost))
                    throw new ApplicationException(string.Format("Failed to attach {0} to {1}", subHostId, GetType()));
                _ioCollections[subHostId] = ios;
                return ios;
            }
        }

        public bool HasBeenBrowsed
        {
            get { return BrowsedDeviceProperties != BrowsedDeviceProperties.None; }
        }

        public event EventHandler HasBeenBrowsedChanged
        {
            add { _hasBeenBrowsedChanged = (EventHandler)Delegate.Combine(_hasBeenBrowsedChanged, value); }
            remove { _hasBeenBrowsedChanged = (EventHandler)Delegate.Remove(_hasBeenBrowsedChanged, value); }
        }

        private void RaiseHasBeenBrowsedChanged()
        {
            if (_hasBeenBrowsedChanged != null)
                _hasBeenBrowsedChanged(this, EventArgs.Empty);
        }

        public BrowsedDeviceProperties BrowsedDeviceProperties
        {
            get { return _browsedDeviceProperties; }
        }

        protected internal DeviceId DanteDeviceId
        {
            // Taken from the last browsed properties applied. ApplyBrowsedPropertiesLate compares
            // against it before overwriting them.
            get { return BrowsedDeviceProperties.DeviceId; }
        }

        protected virtual string BuildDeviceId(DeviceId danteDeviceId)
        {
            PriroraAssert.Assert(danteDeviceId != null);
            return ConvertDanteDeviceIdToDriverId(danteDeviceId);
        }

        public string BrowsedName
        {
            get { return BrowsedDeviceProperties.Name; }
        }

        protected internal virtual bool IsCompatibleWithBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties)
        {
            // Compatible only when the browsed model id is non-null, the manufacturer id matches
            // by string equality, and the model id is in the classification's model list.
            var modelId = browsedDeviceProperties.ModelId;
            return modelId != null && CompatibleManufacturerId.Equals(browsedDeviceProperties.ManufacturerId) && CompatibleModelIds.Contains(modelId);
        }

        internal void ApplyBrowsedPropertiesEarly(BrowsedDeviceProperties browsedDeviceProperties)
        {
            // Path for a driver already integrated but not yet browsed. Incompatible or repeated
            // application throws before any state changes.
            PriroraAssert.Assert(browsedDeviceProperties != null);
            PriroraAssert.Assert(browsedDeviceProperties != BrowsedDeviceProperties.None);
            Trace.TraceEvent(TraceEventType.Information, 0, "ApplyLateBrowsedProperties({0}) for {1}", browsedDeviceProperties, this);
            if (HasBeenBrowsed)
                throw new InvalidOperationException("Driver has already applied browsing properties");
            if (!IsIntegrated)
                throw new InvalidOperationException("Driver is not integrated, so late browsing properties can not be applied.");
            if (!IsCompatibleWithBrowsedDevice(browsedDeviceProperties))
                throw new ArgumentException("Browsed properties are incompatible with the current driver", "browsedDeviceProperties");
            // The properties are stored and HasBeenBrowsedChanged is raised before the id is
            // reset, so handlers see HasBeenBrowsed as true while DeviceId may still be the old
            // value.
            _browsedDeviceProperties = browsedDeviceProperties;
            RaiseHasBeenBrowsedChanged();
            var deviceId = browsedDeviceProperties.DeviceId;
            if (deviceId != null)
                ResetIdDueToBrowsedDeviceId(deviceId);
        }

        internal void ApplyBrowsedPropertiesLate(BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null);
            PriroraAssert.Assert(browsedDeviceProperties != BrowsedDeviceProperties.None);
            Trace.TraceEvent(TraceEventType.Information, 0, "UpdateBrowsedProperties({0}) for {1}", browsedDeviceProperties, this);
            // Path for a driver that is already browsed. No HasBeenBrowsedChanged is raised
            // because HasBeenBrowsed stays true.
            if (!HasBeenBrowsed)
                throw new InvalidOperationException("Driver has not already applied browsing properties, so cannot update");
            if (!IsCompatibleWithBrowsedDevice(browsedDeviceProperties))
                throw new ArgumentException("Browsed properties are incompatible with the current driver", "browsedDeviceProperties");
            var deviceId = browsedDeviceProperties.DeviceId;
            // DanteDeviceId still reads the old properties at this point, so the comparison must
            // come before the assignment below. An unchanged device id leaves the driver id alone.
            if (deviceId != null && !deviceId.Equals(DanteDeviceId))
                ResetIdDueToBrowsedDeviceId(deviceId);
            _browsedDeviceProperties = browsedDeviceProperties;
        }

        private void ResetIdDueToBrowsedDeviceId(DeviceId danteDeviceId)
        {
            PriroraAssert.Assert(danteDeviceId != null);
            // When the built id already equals the current id, only a trace is written. Either way
            // ConMon receives the raw device id and the base class refreshes its integrated id.
            var id = BuildDeviceId(danteDeviceId);
            if (id == _previousId)
                InfoTrace.TraceEvent(TraceEventType.Verbose, 0, "Assigning {0} matching browsed Dante device ID {1}.", this, danteDeviceId);
            else
            {
                InfoTrace.TraceEvent(TraceEventType.Verbose, 0, "Reassigning {0} from ID {1} to browsed Dante device ID {2}.", this, _previousId, danteDeviceId);
                _previousId = id;
            }
            // Needs an environment, since the gateway is built from it.
            ConMonDeviceHost?.ApplyDeviceId(GetConMonMessagingGateway(Environment), danteDeviceId);
            UpdateIntegratedDeviceId();
        }

        public DanteRoutingDeviceHost DanteRoutingDeviceHost
        {
            get { return _danteRoutingDeviceHost; }
        }

        protected bool RefreshRoutingDeviceChannelMapping()
        {
            // Returns false without tracing when no routing device is available, and true after
            // copying its condition into the routing host.
            return DanteRoutingDeviceHost.SafeAccessRoutingDevice(rd =>
            {
                InfoTrace.TraceEvent(TraceEventType.Verbose, 0, "{0} RefreshRoutingDeviceChannelMapping", this);
                DanteRoutingDeviceHost.CopyCondition(rd);
                return true;
            }, false);
        }

        public virtual IProvidesAudioChannelDrivers GetInputAudioChannelDrivers()
        {
            // Each provider filters inputs per collection to DanteDeviceIO. Providers are
            // disposable, so callers should dispose them as Capabilities does.
            return new DefaultAudioChannelDriversProvider(this, ioc => ioc.Inputs.OfType<DanteDeviceIO>());
        }

        public virtual IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers()
        {
            return new DefaultAudioChannelDriversProvider(this, ioc => ioc.Outputs.OfType<DanteDeviceIO>());
        }

        protected virtual void HandleRoutingDeviceChanged()
        {
            // Order: a settings event carrying a freshly built Settings object, then the sample
            // rate (only when the remote rate is known), then the network-connections event.
            OnSettingsChanged(new SettingsEventArgs { Settings = Settings });
            var sampleRate = DanteRoutingDeviceHost.RemoteSampleRate;
            if (sampleRate != null)
                AudioSampleRate = sampleRate.Value;
            RaiseNetworkConnectionsChanged();
        }

        internal void CopyRemoteSampleRateFrom(SampleRate? remoteSampleRate)
        {
            // A null rate leaves AudioSampleRate unchanged.
            if (remoteSampleRate != null)
                AudioSampleRate = remoteSampleRate.Value;
        }

        private void RoutingDeviceChanged(object sender, EventArgs e)
        {
            HandleRoutingDeviceChanged();
        }

        private void InitializeDeviceName()
        {
            // Does nothing until a NetHost exists or when no name was captured before integration.
            if (NetHost == null)
                return;
            if (_integratedDeviceName != null)
                Name = _integratedDeviceName;
        }

        protected override bool MayRename(string newName)
        {
            // Renames are refused while settings are being applied. This stops applied settings
            // from triggering rename conflict handling.
            if (_isApplyingSettings)
                return false;
            var conflictingDevices = DevicesWithDeviceIdOrDefaultNameOrCurrentNameConflict(newName).ToArray();
            if (conflictingDevices.Length == 0)
                return true;
            // Any online device already using the name blocks the rename. For example, devices A
            // (offline) and B (online) both named "Stage" means renaming to "Stage" returns false.
            if (conflictingDevices.Any(danteDevice => danteDevice.IsOnline))
            {
                InfoTrace.TraceEvent(TraceEventType.Warning, 0, "Cannot rename Dante device \"{0}\" to \"{1}\" as the name is already taken by an online device.", Name, newName);
                return false;
            }
            var offlineConflictingDevices = conflictingDevices.Where(danteDevice => !danteDevice.IsOnline).ToArray();
            // Conflicts with offline devices only do not block the rename. The event is raised
            // only when one of them has exactly this driver's runtime type, and the result is true
            // whether or not it is raised.
            if (offlineConflictingDevices.Length != 0)
            {
                // Offline IODevices that have the same name as this being renamed would be preferred to push ourselves on to.
                var conflictedWithDevice = offlineConflictingDevices.FirstOrDefault(d => d.GetType() == GetType());
                if (conflictedWithDevice != null)
                    OnAttemptedRenameToOfflineDevice(new NameClashEventArgs(conflictedWithDevice));
                return true;
            }
            return true;
        }

        protected override bool TryApplyNameToRemoteDevice(string newName)
        {
            return DanteRoutingDeviceHost.TryApplyNameToRemoteDevice(newName);
        }

        internal void NameClashReportedFromThisDriver(string strongNameUsedLocally, string assemblyName)
        {
            // Adopts assemblyName as the name when it differs. strongNameUsedLocally does not
            // affect the result.
            if (!string.Equals(Name, assemblyName))
                Name = assemblyName;
        }

        private IEnumerable<DanteDeviceDriver> DevicesWithDeviceIdOrDefaultNameOrCurrentNameConflict(string name)
        {
            PriroraAssert.Assert(name != null);
            var danteDeviceId = DeviceId;
            // For example, "1234.Comp" becomes "1234", while an id without the suffix is used
            // whole.
            var idBeforeReferencePosition = danteDeviceId.EndsWith(ReferencePosition) ? danteDeviceId.Split(new []{'.'})[0] : danteDeviceId;
            var netHost = Host;
            if (netHost == null)
                return Enumerable.Empty<DanteDeviceDriver>();
            // Excludes every hosted device whose id starts with that prefix, which includes this
            // driver itself, and keeps those whose Name exactly equals the new name. Every hosted
            // device must be a DanteDeviceDriver, or Cast throws during enumeration.
            return netHost.HostedDevices.Cast<DanteDeviceDriver>().Where(dev => !dev.DeviceId.StartsWith(idBeforeReferencePosition)).Where(dev => dev.Name == name);
        }

        public event EventHandler<NameClashEventArgs> AttemptedRenameToOfflineDevice
        {
            add { _attemptedRenameToOfflineDevice = (EventHandler<NameClashEventArgs>)Delegate.Combine(_attemptedRenameToOfflineDevice, value); }
            remove { _attemptedRenameToOfflineDevice = (EventHandler<NameClashEventArgs>)Delegate.Remove(_attemptedRenameToOfflineDevice, value); }
        }

        public void OnAttemptedRenameToOfflineDevice(NameClashEventArgs e)
        {
            if (_attemptedRenameToOfflineDevice != null)
                _attemptedRenameToOfflineDevice(this, e);
        }

        public virtual Construction.IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            // Default null: the driver supplies no extra parameter builder unless a subclass
            // overrides this.
            return null;
        }

        public virtual IEnumerable<TDeviceParameter> GetDeviceParametersOfType<TDeviceParameter>() where TDeviceParameter : PRIRORA.IODevice.Parameter.DeviceParameter
        {
            // Default is a new empty list, never null, so callers can enumerate it directly.
            return new List<TDeviceParameter>();
        }

        internal void ApplyVendorSpecificDataPreIntegration(BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null);
            PriroraAssert.Assert(browsedDeviceProperties != BrowsedDeviceProperties.None);
            // Pre-integration counterpart of ApplyBrowsedPropertiesEarly. It sets the id directly,
            // without telling ConMon or the base class, and it does not check compatibility.
            if (IsIntegrated)
                throw new InvalidOperationException("Device has already been integrated into an environment");
            _browsedDeviceProperties = browsedDeviceProperties;
            RaiseHasBeenBrowsedChanged();
            var deviceId = browsedDeviceProperties.DeviceId;
            if (deviceId != null)
                _previousId = BuildDeviceId(deviceId);
            // Always overwrites the captured name, even with null, in which case DefaultName falls
            // back to the base class.
            _integratedDeviceName = browsedDeviceProperties.Name;
        }

        protected internal virtual void ApplyPreIntegrationSettings(DeviceSettings deviceSettings)
        {
            PriroraAssert.Assert(deviceSettings != null);
            // Must run before integration. A null settings Id keeps the current id, while the name
            // is overwritten even when null.
            if (IsIntegrated)
                throw new InvalidOperationException("Device has already been integrated into an environment");
            var id = deviceSettings.Id;
            if (id != null)
                _previousId = id;
            _integratedDeviceName = deviceSettings.Name;
        }

        protected override void HandleEnvironmentChanged()
        {
            var environment = Environment;
            // With no environment it returns without calling the base class.
            if (environment == null)
                return;
            // Order: ConMon config and memory first, then the pre-integration name, then
            // permissions (failure throws), and only then the base class handling.
            ApplyConfigChangedToConMon(environment);
            InitializeDeviceName();
            if (!new DevicePermissionsConfiguration(this).RegisterPermissions(environment))
                throw new ApplicationException(string.Format("Failed to register permissions for \"{0}\"", this));
            base.HandleEnvironmentChanged();
        }

        private void ApplyConfigChangedToConMon(IEnvironment environment)
        {
            PriroraAssert.Assert(environment != null);
            ConMonDeviceHost?.ChangeConfigAndAddCommand(GetConMonMessagingGateway(environment), environment.Services.Get<PRIRORA.DanteDotNet.ConMon.Client>());
            ConMonDeviceHost?.ChangeMemoryAndAddCommand(IsOnline, IsOnlineAmbiguous);
        }

        protected override void RefreshIsOnline()
        {
            // Not allowed always means definitely offline. When allowed, the status is ambiguous
            // while the node status is Unknown, and the previous IsOnline is kept if it has
            // already been initialised. For example, Online followed by Unknown leaves IsOnline
            // true and sets IsOnlineAmbiguous true.
            if (!IsAllowed)
            {
                IsOnline = false;
                IsOnlineAmbiguous = false;
            } else
            {
                IsOnlineAmbiguous = _nodeNetworkStatus == NodeNetworkStatus.Unknown;
                if (!HasIsOnlineInitialised || !IsOnlineAmbiguous)
                    IsOnline = HostIsOnline && _nodeNetworkStatus == NodeNetworkStatus.Online;
            }
        }

        public override DeviceSettings Settings
        {
            get {
                // Each read builds a new settings object, including parameter and channel
                // snapshots.
                return FillDeviceSettings(new DanteDeviceSettings());
            }
        }

        public override DeviceSettings FillDeviceSettings(DeviceSettings deviceSettings)
        {
            // Only a DanteDeviceSettings receives the snapshots and capabilities. Any other
            // settings type goes straight to the base class.
            var danteDeviceSettings = deviceSettings as DanteDeviceSettings;
            if (danteDeviceSettings != null)
            {
                danteDeviceSettings.DeviceSnapshot = TakeSnapshotOfDeviceParameters();
                var danteDeviceChannelsSnapshot = new DanteDeviceChannelsSnapshot();
                lock (_ioCollections)
                    danteDeviceChannelsSnapshot.AddSnapshotsOfChannels(_ioCollections);
                // An empty channels snapshot is not attached, so the settings object keeps
                // whatever ChannelsSnapshot it already held.
                if (danteDeviceChannelsSnapshot.HasData)
                    danteDeviceSettings.ChannelsSnapshot = danteDeviceChannelsSnapshot;

                danteDeviceSettings.Capabilities = Capabilities;
            }

            return base.FillDeviceSettings(deviceSettings);
        }

        public virtual Snapshot TakeSnapshotOfDeviceParameters()
        {
            return null;
        }

        public override bool ApplySettings(int settingsIndex, object settings)
        {
            // The flag covers the base call as well, and the outer finally clears it even when
            // applying throws.
            _isApplyingSettings = true;

            try
            {
                bool result = base.ApplySettings(settingsIndex, settings);

                var danteDeviceSettings = settings as DanteDeviceSettings;

                if (danteDeviceSettings == null)
                    return result;

                // ConMon output is buffered while snapshots are applied, and the inner finally
                // stops buffering only if starting it succeeded.
                bool pausedConMonUpdates = ConMonDeviceHost != null && ConMonDeviceHost.ExtractMenuAndAddCommand(conDev => conDev.StartBuffering(this));

                try
                {
                    var deviceSnapshot = danteDeviceSettings.DeviceSnapshot;
                    if (deviceSnapshot != null)
                        ApplySnapshotToDeviceParameters(deviceSnapshot);

                    var danteDeviceChannelsSnapshot = danteDeviceSettings.ChannelsSnapshot;
                    if (danteDeviceChannelsSnapshot != null)
                        ApplySnapshotToChannels(danteDeviceChannelsSnapshot);
                }
                finally {
                    if (pausedConMonUpdates)
                        ConMonDeviceHost?.ExtractMenuAndAddCommand(conDev => conDev.StopBuffering(this));
                }
            }
            finally
            {
                _isApplyingSettings = false;
            }

            // For DanteDeviceSettings the method reports true whatever the base call returned.
            // Other settings return the base result above.
            return true;
        }

        protected virtual void ApplySnapshotToDeviceParameters(Snapshot snapshot)
        {
            // The default only asserts. Subclasses that snapshot device parameters apply them
            // here.
            PriroraAssert.Assert(snapshot != null);
        }

        protected virtual void ApplySnapshotToChannels(DanteDeviceChannelsSnapshot channelsSnapshot)
        {
            PriroraAssert.Assert(channelsSnapshot != null);
            // Each channel snapshot is matched to its collection through GetDeviceIOCollection by
            // sub host id.
            IoDeviceSnapshottingExtensions.ApplySnapshotToChannels<SubHostId>(GetDeviceIOCollection, channelsSnapshot);
        }

        public virtual PRIRORA.IODevice.Parameter.DeviceParameter GetClearAllAttentionDeviceParameter()
        {
            return null;
        }

        private void RefreshCompensatedGainReadOnly()
        {
            var compensatedGainDeviceParameters = new List<CompensatedGainDeviceParameter>();
            // Gathers device-level and audio-input compensated-gain parameters. Each is marked
            // read-only under the "IsOnline" key while the device is offline, and writable again
            // when it is online.
            compensatedGainDeviceParameters.AddRange(Parameters.OfType<CompensatedGainDeviceParameter>());
            var audioIoCollection = GetDeviceIOCollection(SubHostId.Audio);
            if (audioIoCollection != null)
                foreach (DanteDeviceIO input in audioIoCollection.Inputs)
                {
                    compensatedGainDeviceParameters.AddRange(input.DeviceParameters.OfType<CompensatedGainDeviceParameter>());
                }
            compensatedGainDeviceParameters.ForEach(p => p.UpdateReadOnly("IsOnline", !IsOnline, true));
        }

        protected override void HandleIsOnlineChanged()
        {
            // Only a definite offline (not ambiguous) forces every power-supply switch parameter
            // to false. The compensated-gain refresh runs in every case.
            if (!IsOnline && !IsOnlineAmbiguous)
            {
                var switchDeviceParameters = new List<SwitchDeviceParameter>();
                var psuIoCollection = GetDeviceIOCollection(SubHostId.Psu);
                if (psuIoCollection != null)
                    foreach (PsuDriver input in psuIoCollection.Inputs)
                    {
                        switchDeviceParameters.AddRange(input.DeviceParameters.OfType<SwitchDeviceParameter>());
                    }
                switchDeviceParameters.ForEach(p => p.ProcessNativeValue(false));
            }
            RefreshCompensatedGainReadOnly();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Disposes and detaches the routing and ConMon hosts and drops event
                    // subscribers. The finally ensures base.Dispose runs even if this teardown
                    // throws.
                    _ioCollections.Clear();
                    var danteRoutingDeviceHost = DanteRoutingDeviceHost;
                    if (danteRoutingDeviceHost != null)
                    {
                        danteRoutingDeviceHost.Dispose();
                        _danteRoutingDeviceHost = null;
                    }
                    _hasBeenBrowsedChanged = null;
                    _networkConnectionsChanged = null;
                    ConMonDeviceHost conMonDeviceHost = ConMonDeviceHost;
                    if (conMonDeviceHost != null)
                    {
                        conMonDeviceHost.Dispose();
                        ConMonDeviceHost = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void BuildAndRegisterTemperatureSensor(TemperatureSensorDriver driver)
        {
            // Parameters are built before registration, so the monitor receives a fully built
            // driver.
            driver.BuildParameters(null);
            TemperatureSensorMonitor.Instance.RegisterTemperatureSensorDriver(driver, this);
        }

        public virtual IEnumerable<IMeterable> MeteredComponents
        {
            get
            {
                // Default: every DanteDeviceIO that implements IMeterable. Subclasses may add or
                // filter components.
                return DanteDeviceIO.OfType<IMeterable>();
            }
        }

        public event EventHandler MeteredComponentsUpdated
        {
            add { _meteredComponentsUpdated = (EventHandler)Delegate.Combine(_meteredComponentsUpdated, value); }
            remove { _meteredComponentsUpdated = (EventHandler)Delegate.Remove(_meteredComponentsUpdated, value); }
        }

        protected void OnMeteredComponentsUpdated()
        {
            // Subclasses call this after their metered components change, so listeners re-read
            // MeteredComponents.
            if (_meteredComponentsUpdated != null)
                _meteredComponentsUpdated(this, EventArgs.Empty);
        }
    }
}
