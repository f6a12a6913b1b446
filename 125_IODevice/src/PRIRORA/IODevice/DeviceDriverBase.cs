/*
 * Base class for device drivers. It links a device to a network Host domain inside an environment
 * and keeps that Host's name, network status and sample rate in step with the device. Online state
 * follows the IHostsDevices host's NetworkStatusChanged events. Integration runs in a fixed order:
 * IntegrateIntoEnvironment sets NetHost, reconciles the sample rate, then sets Environment.
 * Setting Environment triggers HandleEnvironmentChanged, which builds parameters and I/O and
 * raises IntegratedIntoEnvironment. Changes leave the device as partial DeviceSettings through
 * SettingsChanged. Event subscriptions use lock-free compare-exchange loops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Derived drivers supply the trace sources, Settings, protocol and DeviceId. They fill in the
    /// virtual hooks for parameters and I/O, and must call FinishInit once their own fields are
    /// ready.
    /// </summary>
    public abstract class DeviceDriverBase : HardwareObject, IHasDeviceIO
    {
        /// <summary>
        /// Returned as Name while no NetHost exists. ApplyNameToRemoteDevice never pushes this
        /// value to the device.
        /// </summary>
        public const string UnintegratedDeviceName = "UNINTEGRATED";
        /// <summary>
        /// Appended by ToString when the device has no IHostsDevices host.
        /// </summary>
        public const string UnhostedDeviceName = "UNHOSTED";

        /// <summary>
        /// Guards m_host only; m_containerLock guards m_netHost. The two lists are locked on
        /// themselves.
        /// </summary>
        private readonly object m_uriLock = new object();
        private readonly object m_containerLock = new object();
        private readonly List<DeviceParameter> m_deviceParameters = new List<DeviceParameter>();
        private readonly List<DeviceIOCollection> m_deviceIOCollections = new List<DeviceIOCollection>();

        private Host m_netHost;
        private IHostsDevices m_host;
        /// <summary>
        /// Null until IsOnline is first assigned. IsOnline reads null as false, and
        /// HasIsOnlineInitialised reports whether a value exists yet.
        /// </summary>
        private bool? m_isOnline;
        private bool m_wasAutoDetected;
        private SignalFlows m_signalFlows = SignalFlows.TxRx;
        private SampleRate m_audioSampleRate;
        private IEnvironment m_environment;
        private bool m_hasCustomName;
        /// <summary>
        /// Starts true and is cleared by RefreshIsOnline or by detaching the host. Setting it
        /// raises no event.
        /// </summary>
        private bool m_isOnlineAmbiguous = true;

        /// <summary>
        /// Backing delegates for the custom events below. They are swapped atomically with
        /// Interlocked.CompareExchange and cleared in Dispose.
        /// </summary>
        private EventHandler m_isOnlineChanged;
        private EventHandler<SettingsEventArgs> m_settingsChanged;
        private EventHandler m_nameChanged;
        private EventHandler m_snapshottedSettingsChanged;
        private EventHandler m_sampleRateChanged;
        private EventHandler<VersionListValueEventArgs> m_firmwareVersionsChanged;
        private EventHandler<DeviceEventArgs> m_deviceIntegrated;

        /// <summary>
        /// Host must be non-null. Because m_host starts null, this assignment always subscribes to
        /// the host's NetworkStatusChanged.
        /// </summary>
        protected DeviceDriverBase(IHostsDevices host)
        {
            PriroraAssert.Assert(host != null, "host != null");
            Host = host;

            // Remaining initialization is done in FinishInit() to avoid tripping over the virtual function BuildDeviceParameters() too early
        }

        /// <summary>
        /// Calls the virtual RefreshIsOnline, which may read derived state. Running it from the
        /// constructor would see uninitialised fields, so derived classes call this once their own
        /// setup is done.
        /// </summary>
        protected void FinishInit()
        {
            // this must happen AFTER this type is fully initialized
            // because we decouple order of initialization for (DeviceTypeA depends on DeviceTypeB existing and initialised first)
            RefreshIsOnline();
        }

        /// <summary>
        /// Returns null when the runtime type carries no DeviceClassificationAttribute. ToString
        /// and FillDeviceSettings then use the null.
        /// </summary>
        public virtual Classification Classification
        {
            get
            {
                var deviceClassificationAttribute = this.GetAttribute<DeviceClassificationAttribute>(false);
                return deviceClassificationAttribute == null ? null : deviceClassificationAttribute.Classification;
            }
        }

        public abstract SeverityTraceSource Trace { get; }

        public abstract SeverityTraceSource InfoTrace { get; }

        public abstract DeviceSettings Settings { get; }

        public abstract PRIRORA.SolraLor.Connections.CommunicationsProtocol CommunicationsProtocol { get; }

        public virtual string DefaultDeviceId
        {
            get { return "0"; }
        }

        public abstract string DeviceId { get; }

        /// <summary>
        /// Reads the NetHost's name, so a rename only shows once integration has created a NetHost.
        /// </summary>
        public string Name
        {
            get
            {
                var netHost = NetHost;
                return netHost == null ? UnintegratedDeviceName : netHost.Name;
            }
            set
            {
                // The setter asserts non-null, then lets the virtual MayRename veto the change
                // before ApplyName runs.
                PriroraAssert.Assert(value != null, "value != null");
                if (MayRename(value))
                    ApplyName(value);
            }
        }

        /// <summary>
        /// Does nothing for the unintegrated placeholder name. A false result from
        /// TryApplyNameToRemoteDevice is only traced at Error level and is not reported to the
        /// caller.
        /// </summary>
        public void ApplyNameToRemoteDevice(string newName, string oldName = null)
        {
            if (newName.Equals(UnintegratedDeviceName))
                return;

            InfoTrace.TraceEvent(TraceEventType.Information, 0, "{0} is applying name to Remote Device: \"{1}\".", this, newName);
            if (!TryApplyNameToRemoteDevice(newName))
                Trace.TraceEvent(TraceEventType.Error, 0, "{0} failed to apply name to Remote Device: \"{1}\".", this, newName);
        }

        /// <summary>
        /// The base driver has no remote device to rename, so it reports success.
        /// </summary>
        protected virtual bool TryApplyNameToRemoteDevice(string newName)
        {
            return true;
        }

        /// <summary>
        /// The base driver permits every name. Overrides can refuse, and the Name setter then
        /// silently ignores the value.
        /// </summary>
        protected virtual bool MayRename(string newName)
        {
            PriroraAssert.Assert(newName != null, "newName != null");
            return true;
        }

        /// <summary>
        /// DefaultNameToken means "revert to the default". HasCustomName is updated before the
        /// NetHost check, so the flag changes even when no host exists to rename. Example: passing
        /// the token sets HasCustomName to false and writes DefaultName to the NetHost if it
        /// differs. The NetHost's NameChanged then reaches OnNetHostNameChanged, which announces
        /// the new name.
        /// </summary>
        private void ApplyName(string name)
        {
            var hasCustomName = name != DeviceSettings.DefaultNameToken;
            HasCustomName = hasCustomName;
            var netHost = NetHost;
            if (netHost == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Device {0} has no host domain, so name can not be set.", DeviceId);
                return;
            }

            var newName = hasCustomName ? name : DefaultName;
            if (newName != netHost.Name)
            {
                InfoTrace.TraceEvent(TraceEventType.Information, 0, "{0} is changing name to \"{1}\".", this, name);
                netHost.Name = newName;
            }
        }

        public bool HasCustomName
        {
            get { return m_hasCustomName; }
            private set { m_hasCustomName = value; }
        }

        /// <summary>
        /// The setter moves the NameChanged subscription from the old host to the new one under
        /// m_containerLock. It then pushes the current online status to the new host outside the
        /// lock.
        /// </summary>
        public Host NetHost
        {
            get { lock (m_containerLock) return m_netHost; }
            private set
            {
                lock (m_containerLock)
                {
                    if (m_netHost != null)
                        m_netHost.NameChanged -= OnNetHostNameChanged;
                    m_netHost = value;
                    if (m_netHost != null)
                        m_netHost.NameChanged += OnNetHostNameChanged;
                }
                UpdateNetStatus();
            }
        }

        /// <summary>
        /// Defaults to TxRx. On change the setter first deregisters I/O slots for directions that
        /// are now absent. It then announces settings carrying only HostHasRx and HostHasTx.
        /// </summary>
        public SignalFlows SignalFlows
        {
            get { return m_signalFlows; }
            protected set
            {
                if (m_signalFlows == value)
                    return;

                m_signalFlows = value;

                HandleSignalFlowsChanged();
                AnnounceSettings(new DeviceSettings
                    {
                        HostHasRx = m_signalFlows.HasFlag(SignalFlows.Rx),
                        HostHasTx = m_signalFlows.HasFlag(SignalFlows.Tx)
                    });
            }
        }

        /// <summary>
        /// The setter compares the nullable field with the new bool. So the first assignment always
        /// proceeds, even when false, because null differs from false. Order: the NetHost status is
        /// updated, then the HandleIsOnlineChanged hook runs, then IsOnlineChanged fires, then a
        /// settings announcement carrying only IsOnline.
        /// </summary>
        public bool IsOnline
        {
            get { return m_isOnline.HasValue && m_isOnline.Value; }
            protected set
            {
                if (m_isOnline == value)
                    return;

                m_isOnline = value;
                UpdateNetStatus();
                HandleIsOnlineChanged();
                OnIsOnlineChanged();
                AnnounceSettings(new DeviceSettings { IsOnline = m_isOnline });
            }
        }

        /// <summary>
        /// False until IsOnline has been assigned for the first time, for example by FinishInit.
        /// </summary>
        public bool HasIsOnlineInitialised
        {
            get { return m_isOnline.HasValue; }
        }

        public bool IsOnlineAmbiguous
        {
            get { return m_isOnlineAmbiguous; }
            protected set
            {
                if (m_isOnlineAmbiguous == value)
                    return;

                m_isOnlineAmbiguous = value;
            }
        }

        /// <summary>
        /// Built by the IHostsDevices host for this device. It is used when registering a new
        /// NetHost and when reverting to the default name.
        /// </summary>
        public virtual string DefaultName
        {
            get
            {
                var host = Host;
                return host == null ? UnintegratedDeviceName : host.BuildDeviceName(this);
            }
        }

        public bool WasAutoDetected
        {
            get { return m_wasAutoDetected; }
            // Announces only WasAutodetected when the value actually changes.
            protected internal set
            {
                if (m_wasAutoDetected == value)
                    return;

                m_wasAutoDetected = value;
                AnnounceSettings(new DeviceSettings { WasAutodetected = value });
            }
        }

        public IHostsDevices Host
        {
            get { lock (m_uriLock) return m_host; }
            // If the value is the same, the setter returns before touching subscriptions.
            // Subscriptions are swapped under m_uriLock.
            private set
            {
                var announceAndIgnore = false;
                lock (m_uriLock)
                {
                    if (m_host == value)
                        return;

                    // (used to make Integrated devices offline)
                    if (m_host != null)
                        m_host.NetworkStatusChanged -= OnHostNetworkStatusChanged;
                    m_host = value;

                    if (m_host != null)
                        m_host.NetworkStatusChanged += OnHostNetworkStatusChanged;
                    else
                        announceAndIgnore = true;
                }
                // When the host is detached, the device is forced offline. This runs outside the
                // lock so IsOnline handlers do not run while m_uriLock is held.
                if (announceAndIgnore)
                {
                    IsOnlineAmbiguous = false;
                    IsOnline = false;
                }
            }
        }

        /// <summary>
        /// True only when a host exists and its NetworkStatus is Online. RefreshIsOnline copies
        /// this value into IsOnline.
        /// </summary>
        public bool HostIsOnline
        {
            get
            {
                var cdpClientHost = Host;
                return cdpClientHost != null && cdpClientHost.NetworkStatus == NetworkStatus.Online;
            }
        }

        /// <summary>
        /// Zero in the base driver. It stamps SettingsEventArgs.DeviceIndex, and ToString shows it
        /// one-based.
        /// </summary>
        public virtual ushort IndexOnHost
        {
            get { return 0; }
        }

        /// <summary>
        /// True from the end of IntegrateIntoEnvironment until Dispose clears Environment.
        /// </summary>
        public bool IsIntegrated
        {
            get { return Environment != null; }
        }

        protected IEnvironment Environment
        {
            get { return m_environment; }
            // HandleEnvironmentChanged runs only when the reference actually changes, including
            // the change to null in Dispose.
            private set
            {
                if (m_environment != value) // No race condition because this is only used from Synchronized code.
                {
                    m_environment = value;
                    HandleEnvironmentChanged();
                }
            }
        }

        /// <summary>
        /// Returns a copy taken under the list lock, so callers can enumerate while parameters are
        /// being attached.
        /// </summary>
        public DeviceParameter[] Parameters
        {
            get
            {
                lock (m_deviceParameters)
                    return m_deviceParameters.ToArray();
            }
        }

        /// <summary>
        /// Returns a snapshot array, which lets HandleSignalFlowsChanged and ToVerboseString
        /// iterate without holding the lock.
        /// </summary>
        public IEnumerable<DeviceIOCollection> DeviceIOCollections
        {
            get
            {
                lock (m_deviceIOCollections)
                    return m_deviceIOCollections.ToArray();
            }
        }

        public SampleRate AudioSampleRate
        {
            get { return m_audioSampleRate; }
            // On change the setter pushes the rate to the NetHost (if any), runs the
            // HandleSampleRateChanged hook, then raises AudioSampleRateChanged.
            protected set
            {
                if (m_audioSampleRate == value)
                    return;

                m_audioSampleRate = value;
                var netHost = NetHost;
                if (netHost != null)
                    netHost.AudioSampleRate = m_audioSampleRate;

                HandleSampleRateChanged();
                OnAudioSampleRateChanged();
            }
        }

        /// <summary>
        /// Ignored while the device is online. Only an offline device accepts an externally forced
        /// rate.
        /// </summary>
        public void ForceOfflineSampleRate(SampleRate newSampleRate)
        {
            if (IsOnline)
                return;

            AudioSampleRate = newSampleRate;
        }

        /// <summary>
        /// Marks the state as no longer ambiguous and mirrors the host's network status. It runs at
        /// FinishInit and on every host NetworkStatusChanged.
        /// </summary>
        protected virtual void RefreshIsOnline()
        {
            IsOnlineAmbiguous = false;
            IsOnline = HostIsOnline;
        }

        /// <summary>
        /// Throws if the device is already integrated. NetHost is assigned first so that
        /// SynchronizeSampleRate and HandleEnvironmentChanged can use it. Environment is assigned
        /// last because its setter starts building parameters and I/O.
        /// </summary>
        public virtual bool IntegrateIntoEnvironment(IEnvironment environment)
        {
            PriroraAssert.Assert(environment != null, "environment != null");
            if (IsIntegrated)
                throw new InvalidOperationException("Device is already integrated into an environment");

            NetHost = GetOrRegisterNetHost(environment);
            SynchronizeSampleRate();
            Environment = environment;
            InfoTrace.TraceEvent(TraceEventType.Verbose, 0, "Integrated \"{0}\".", this);
            return true;
        }

        /// <summary>
        /// Reuses the Host already mapped to this DeviceId when the id is non-empty and the hosts
        /// table knows it. Otherwise it registers a new Host named DefaultName. A non-empty result
        /// from Register counts as failure: the new Host is disposed and an ApplicationException is
        /// thrown.
        /// </summary>
        private Host GetOrRegisterNetHost(IEnvironment environment)
        {
            PriroraAssert.Assert(environment != null, "environment != null");

            var deviceId = DeviceId;
            var deviceIdToken = new DeviceID(deviceId);

            var hostsManager = environment.Services.Get<NetManager>();
            var domainsManager = hostsManager.Domains;

            if (!string.IsNullOrEmpty(deviceId))
            {
                // check if this Device was previously registered
                var deviceHost = hostsManager.Hosts.GetHostId(deviceIdToken);
                if (deviceHost != HostID.Default)
                    return domainsManager.GetDomain(new Address(deviceHost)) as Host;
            }

            // register the Device as a Host
            var newDeviceHost = new Host(DefaultName, deviceIdToken, Classification);
            if (domainsManager.Register(newDeviceHost).Any())
            {
                var message = string.Format("Failed to register device driver's I/O Net Host \"{0}\"", newDeviceHost);
                newDeviceHost.Dispose();
                throw new ApplicationException(message);
            }

            return newDeviceHost;
        }

        /// <summary>
        /// A local NoSampleRate adopts the host's rate and raises AudioSampleRateChanged. Any other
        /// local rate overwrites the host's rate instead.
        /// </summary>
        private void SynchronizeSampleRate()
        {
            var host = NetHost;
            if (host == null)
                return;

            if (AudioSampleRate == SampleRate.NoSampleRate) //i.e. 'Not set'
                AudioSampleRate = host.AudioSampleRate;
            else // favour local configuration
                host.AudioSampleRate = AudioSampleRate;
        }

        /// <summary>
        /// Returns false when not integrated. Otherwise it returns the result of remapping the
        /// NetHost to the current DeviceId in the hosts table.
        /// </summary>
        protected bool UpdateIntegratedDeviceId()
        {
            var environment = Environment;
            return environment != null && environment.Services.Get<NetManager>().Hosts.UpdateDeviceId(NetHost, new DeviceID(DeviceId));
        }

        protected virtual void HandleIsOnlineChanged()
        {
        }

        protected virtual void HandleSampleRateChanged()
        {
        }

        /// <summary>
        /// Builds only when Environment is non-null; clearing it in Dispose does nothing here.
        /// Steps: parameters are associated with the NetHost, I/O is built, then
        /// IntegratedIntoEnvironment fires. The finally block writes the Stop trace even on the
        /// early return when NetHost is missing.
        /// </summary>
        protected virtual void HandleEnvironmentChanged()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);
            try
            {
                if (Environment != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "HandleEnvironmentChanged \"{0}\" building I/O", this);
                    var netHost = NetHost;
                    if (netHost == null)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "HandleEnvironmentChanged \"{0}\" environment is non-null, but device has no host domain", this);
                        return;
                    }

                    AssociateDeviceParameters(netHost);
                    BuildAndRegisterIO(netHost);
                    OnIntegratedIntoEnvironment();
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        /// <summary>
        /// Only delegates to the BuildDeviceParameters hook.
        /// </summary>
        internal void OrderDeploymentAndAddCommand()
        {
            BuildDeviceParameters();
        }

        protected virtual void BuildDeviceParameters()
        {
        }

        protected virtual void BuildIOParameters()
        {
        }

        /// <summary>
        /// AttachDeviceParameters runs before the lock because AttachParameter takes the same lock
        /// itself. Every attached parameter then builds its NetParameter. Null results are dropped
        /// before the rest are associated with the host in one call.
        /// </summary>
        private void AssociateDeviceParameters(Host netHost)
        {
            AttachDeviceParameters(netHost);
            lock (m_deviceParameters)
            {
                foreach (var parameter in m_deviceParameters)
                    parameter.BuildNetParameter();
                netHost.AssociateParameters(m_deviceParameters.Select(deviceParameter => deviceParameter.NetParameter).WhereNotNull().ToArray());
            }
        }

        protected virtual void AttachDeviceParameters(Host netHost)
        {
        }

        /// <summary>
        /// Each parameter may be attached once; this is asserted before it is appended.
        /// </summary>
        protected void AttachParameter(DeviceParameter parameter)
        {
            PriroraAssert.Assert(parameter != null, "parameter != null");
            lock (m_deviceParameters)
            {
                PriroraAssert.Assert(!m_deviceParameters.Contains(parameter), "!m_deviceParameters.Contains(parameter)");
                m_deviceParameters.Add(parameter);
            }
        }

        protected virtual void BuildAndRegisterIO(Host netHost)
        {
        }

        /// <summary>
        /// Storing throws ArgumentException for a collection already stored. Events are subscribed
        /// before domain registration. A registration failure, for example before an Environment
        /// exists, is only traced as a warning, and the method still returns true.
        /// </summary>
        protected bool AttachIO(DeviceIOCollection deviceIOCollection, bool registerDomains = true)
        {
            if (!StoreIOCollection(deviceIOCollection))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "AttachIO \"{0}\" failed to store {1}", this, deviceIOCollection);
                return false;
            }

            SubscribeToIOEvents(deviceIOCollection);
            if (registerDomains && !RegisterIODomains(deviceIOCollection))
                Trace.TraceEvent(TraceEventType.Warning, 0, "AttachIO \"{0}\" failed to register {1} into environment", this, deviceIOCollection);

            return true;
        }

        private bool StoreIOCollection(DeviceIOCollection deviceIOCollection)
        {
            PriroraAssert.Assert(deviceIOCollection != null, "deviceIOCollection != null");
            lock (m_deviceIOCollections)
            {
                if (m_deviceIOCollections.Contains(deviceIOCollection))
                    throw new ArgumentException("Collection has already been stored.", "deviceIOCollection");
                m_deviceIOCollections.Add(deviceIOCollection);
            }

            return true;
        }

        private void SubscribeToIOEvents(DeviceIOCollection deviceIOCollection)
        {
            PriroraAssert.Assert(deviceIOCollection != null, "deviceIOCollection != null");
            // Inputs and outputs share the same handlers, so a change on any DeviceIO surfaces as
            // this device's event.
            foreach (var deviceIO in Enumerables.Flatten<DeviceIO>(deviceIOCollection.Inputs, deviceIOCollection.Outputs))
            {
                deviceIO.SnapshottedSettingsChanged += OnDeviceIOSnapshottedSettingsChanged;
                deviceIO.SettingsChanged += OnDeviceIOSettingsChanged;
            }
        }

        private void OnDeviceIOSnapshottedSettingsChanged(object sender, EventArgs e)
        {
            OnSnapshottedSettingsChanged();
        }

        private void OnDeviceIOSettingsChanged(object sender, SettingsEventArgs e)
        {
            // Overwrites the index set by the DeviceIO so listeners see this device's position on
            // its host.
            e.DeviceIndex = IndexOnHost;
            OnSettingsChanged(e);
        }

        /// <summary>
        /// Returns false without an Environment or a domains manager. The SubHost is always
        /// registered. Input and output slots and their domains are registered only for the
        /// directions present in SignalFlows. Distinct avoids registering a domain twice when
        /// several DeviceIOs expose the same one.
        /// </summary>
        private bool RegisterIODomains(DeviceIOCollection deviceIOCollection)
        {
            PriroraAssert.Assert(deviceIOCollection != null, "deviceIOCollection != null");
            var environment = Environment;
            if (environment == null)
                return false;

            var domainsManager = environment.Services.Get<NetManager>().Domains;

            if (domainsManager == null)
                return false;

            domainsManager.Register(deviceIOCollection.SubHost);

            var signalFlows = SignalFlows;
            if (signalFlows.HasFlag(SignalFlows.Rx))
            {
                domainsManager.Register(deviceIOCollection.InputSlot);
                domainsManager.Register(deviceIOCollection.Inputs.SelectMany(deviceIO => deviceIO.NetDomains).Distinct().ToArray());
            }
            if (signalFlows.HasFlag(SignalFlows.Tx))
            {
                domainsManager.Register(deviceIOCollection.OutputSlot);
                domainsManager.Register(deviceIOCollection.Outputs.SelectMany(deviceIO => deviceIO.NetDomains).Distinct().ToArray());
            }

            return true;
        }

        /// <summary>
        /// Does nothing until integrated. It deregisters the output slots when Tx is absent and the
        /// input slots when Rx is absent, across every stored collection.
        /// </summary>
        protected virtual void HandleSignalFlowsChanged()
        {
            var deviceEnvironment = Environment;
            if (deviceEnvironment != null)
            {
                var netManager = deviceEnvironment.Services.Get<NetManager>();
                var envIOCollectionSignalFlags = SignalFlows;

                if (!envIOCollectionSignalFlags.HasFlag(SignalFlows.Tx))
                    foreach (var ioCollection in DeviceIOCollections)
                        netManager.Domains.Deregister(ioCollection.OutputSlot.Address);

                if (!envIOCollectionSignalFlags.HasFlag(SignalFlows.Rx))
                    foreach (var ioCollection in DeviceIOCollections)
                        netManager.Domains.Deregister(ioCollection.InputSlot.Address);
            }
        }

        /// <summary>
        /// Maps IsOnline to Online or Offline on the NetHost. Before integration there is no
        /// NetHost, so nothing is updated.
        /// </summary>
        private void UpdateNetStatus()
        {
            var netHost = NetHost;
            if (netHost != null)
            {
                var netStatus = IsOnline ? NetworkStatus.Online : NetworkStatus.Offline;
                netHost.NetStatus = netStatus;
                Trace.TraceEvent(TraceEventType.Information, 0, "\"{0}\" updated to {1}", this, netStatus);
            }
        }

        public event EventHandler SnapshottedSettingsChanged
        {
            add
            {
                // Compare-and-swap loop: it combines the handler with the current delegate and
                // retries until no other thread replaced the field in between. No subscription is
                // lost under concurrent add and remove.
                var initAndCompare = m_snapshottedSettingsChanged;
                EventHandler update;
                do
                {
                    update = initAndCompare;
                    var combine = (EventHandler)Delegate.Combine(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_snapshottedSettingsChanged, combine, update);
                } while (initAndCompare != update);
            }
            remove
            {
                // Same loop with Delegate.Remove. Removing a handler that was never added leaves
                // the delegate unchanged.
                var initAndCompare = m_snapshottedSettingsChanged;
                EventHandler update;
                do
                {
                    update = initAndCompare;
                    var remove = (EventHandler)Delegate.Remove(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_snapshottedSettingsChanged, remove, update);
                } while (initAndCompare != update);
            }
        }

        private void OnSnapshottedSettingsChanged()
        {
            // Copies the field first so a concurrent unsubscribe cannot null it between the check
            // and the call.
            var changed = m_snapshottedSettingsChanged;
            if (changed != null)
                changed(this, EventArgs.Empty);
        }

        public event EventHandler<SettingsEventArgs> SettingsChanged
        {
            add
            {
                // Same compare-and-swap loop as SnapshottedSettingsChanged, for SettingsEventArgs
                // handlers.
                var initAndCompare = m_settingsChanged;
                EventHandler<SettingsEventArgs> update;
                do
                {
                    update = initAndCompare;
                    var combine = (EventHandler<SettingsEventArgs>)Delegate.Combine(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_settingsChanged, combine, update);
                } while (initAndCompare != update);
            }
            remove
            {
                var initAndCompare = m_settingsChanged;
                EventHandler<SettingsEventArgs> update;
                do
                {
                    update = initAndCompare;
                    var remove = (EventHandler<SettingsEventArgs>)Delegate.Remove(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_settingsChanged, remove, update);
                } while (initAndCompare != update);
            }
        }

        /// <summary>
        /// Virtual so derived drivers can intercept announcements. Both device-level changes and
        /// forwarded DeviceIO changes pass through here.
        /// </summary>
        protected virtual void OnSettingsChanged(SettingsEventArgs e)
        {
            var changed = m_settingsChanged;
            if (changed != null)
                changed(this, e);
        }

        /// <summary>
        /// The settings object normally carries only the fields that changed, as the setters above
        /// show. The DeviceIndex is stamped from IndexOnHost.
        /// </summary>
        protected void AnnounceSettings(DeviceSettings settings)
        {
            PriroraAssert.Assert(settings != null, "settings != null");
            OnSettingsChanged(new SettingsEventArgs { DeviceIndex = IndexOnHost, Settings = settings });
        }

        public event EventHandler NameChanged
        {
            add
            {
                // Compare-and-swap subscription loop, as for the other events.
                var initAndCompare = m_nameChanged;
                EventHandler update;
                do
                {
                    update = initAndCompare;
                    var combine = (EventHandler)Delegate.Combine(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_nameChanged, combine, update);
                } while (initAndCompare != update);
            }
            remove
            {
                var initAndCompare = m_nameChanged;
                EventHandler update;
                do
                {
                    update = initAndCompare;
                    var remove = (EventHandler)Delegate.Remove(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_nameChanged, remove, update);
                } while (initAndCompare != update);
            }
        }

        protected virtual void OnNameChanged()
        {
            var changed = m_nameChanged;
            if (changed != null)
                changed(this, EventArgs.Empty);
        }

        public event EventHandler IsOnlineChanged
        {
            add
            {
                // Compare-and-swap subscription loop, as for the other events.
                var initAndCompare = m_isOnlineChanged;
                EventHandler update;
                do
                {
                    update = initAndCompare;
                    var combine = (EventHandler)Delegate.Combine(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_isOnlineChanged, combine, update);
                } while (initAndCompare != update);
            }
            remove
            {
                var initAndCompare = m_isOnlineChanged;
                EventHandler update;
                do
                {
                    update = initAndCompare;
                    var remove = (EventHandler)Delegate.Remove(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_isOnlineChanged, remove, update);
                } while (initAndCompare != update);
            }
        }

        private void OnIsOnlineChanged()
        {
            var changed = m_isOnlineChanged;
            if (changed != null)
                changed(this, EventArgs.Empty);
        }

        public event EventHandler AudioSampleRateChanged
        {
            add
            {
                // Compare-and-swap subscription loop, as for the other events.
                var initAndCompare = m_sampleRateChanged;
                EventHandler update;
                do
                {
                    update = initAndCompare;
                    var combine = (EventHandler)Delegate.Combine(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_sampleRateChanged, combine, update);
                } while (initAndCompare != update);
            }
            remove
            {
                var initAndCompare = m_sampleRateChanged;
                EventHandler update;
                do
                {
                    update = initAndCompare;
                    var remove = (EventHandler)Delegate.Remove(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_sampleRateChanged, remove, update);
                } while (initAndCompare != update);
            }
        }

        private void OnAudioSampleRateChanged()
        {
            var changed = m_sampleRateChanged;
            if (changed != null)
                changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps IsOnline following the IHostsDevices host's network status.
        /// </summary>
        private void OnHostNetworkStatusChanged(object sender, EventArgs e)
        {
            RefreshIsOnline();
        }

        /// <summary>
        /// Fires for renames from any source on the NetHost, not only through Name. It then
        /// announces the name as now read back from the NetHost.
        /// </summary>
        private void OnNetHostNameChanged(object sender, NameChangedEventArgs e)
        {
            OnNameChanged();
            AnnounceSettings(new DeviceSettings { Name = Name });
        }

        /// <summary>
        /// Fills every device-level field and returns the same instance so overrides can chain
        /// further fields.
        /// </summary>
        public virtual DeviceSettings FillDeviceSettings(DeviceSettings deviceSettings)
        {
            PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");
            deviceSettings.Id = DeviceId;
            deviceSettings.Classification = Classification;
            deviceSettings.Name = Name;
            deviceSettings.WasAutodetected = WasAutoDetected;
            deviceSettings.Index = IndexOnHost;
            deviceSettings.IsOnline = IsOnline;
            deviceSettings.HostHasRx = SignalFlows.HasFlag(SignalFlows.Rx);
            deviceSettings.HostHasTx = SignalFlows.HasFlag(SignalFlows.Tx);
            return deviceSettings;
        }

        /// <summary>
        /// The base driver ignores settingsIndex, rejects anything that is not DeviceSettings, and
        /// applies only a non-null Name. The Name setter still lets MayRename veto it.
        /// </summary>
        public virtual bool ApplySettings(int settingsIndex, object settings)
        {
            PriroraAssert.Assert(settings != null, "settings != null");
            var deviceSettings = settings as DeviceSettings;
            if (deviceSettings == null)
                return false;

            string name = deviceSettings.Name;
            if (name != null)
                Name = name;
            return true;
        }

        /// <summary>
        /// The base driver reports no firmware versions.
        /// </summary>
        public virtual bool GetFirmwareVersions(out VersionData[] versionDatas)
        {
            versionDatas = null;
            return false;
        }

        public event EventHandler<VersionListValueEventArgs> FirmwareVersionsChanged
        {
            add
            {
                // Compare-and-swap subscription loop, as for the other events.
                var initAndCompare = m_firmwareVersionsChanged;
                EventHandler<VersionListValueEventArgs> update;
                do
                {
                    update = initAndCompare;
                    var combine = (EventHandler<VersionListValueEventArgs>)Delegate.Combine(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_firmwareVersionsChanged, combine, update);
                } while (initAndCompare != update);
            }
            remove
            {
                var initAndCompare = m_firmwareVersionsChanged;
                EventHandler<VersionListValueEventArgs> update;
                do
                {
                    update = initAndCompare;
                    var remove = (EventHandler<VersionListValueEventArgs>)Delegate.Remove(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_firmwareVersionsChanged, remove, update);
                } while (initAndCompare != update);
            }
        }

        protected void OnFirmwareVersionsChanged()
        {
            VersionData[] versionDatas;
            // Sends empty event args when GetFirmwareVersions returns false, so listeners still
            // hear about the change.
            var eventArgs = GetFirmwareVersions(out versionDatas) ? new VersionListValueEventArgs(versionDatas) : new VersionListValueEventArgs();
            var changed = m_firmwareVersionsChanged;
            if (changed != null)
                changed(this, eventArgs);
        }

        public event EventHandler<DeviceEventArgs> IntegratedIntoEnvironment
        {
            add
            {
                // Compare-and-swap subscription loop, as for the other events.
                var initAndCompare = m_deviceIntegrated;
                EventHandler<DeviceEventArgs> update;
                do
                {
                    update = initAndCompare;
                    var combine = (EventHandler<DeviceEventArgs>)Delegate.Combine(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_deviceIntegrated, combine, update);
                } while (initAndCompare != update);
            }
            remove
            {
                var initAndCompare = m_deviceIntegrated;
                EventHandler<DeviceEventArgs> update;
                do
                {
                    update = initAndCompare;
                    var remove = (EventHandler<DeviceEventArgs>)Delegate.Remove(update, value);
                    initAndCompare = Interlocked.CompareExchange(ref m_deviceIntegrated, remove, update);
                } while (initAndCompare != update);
            }
        }

        private void OnIntegratedIntoEnvironment()
        {
            var bridge = m_deviceIntegrated;
            if (bridge != null)
                bridge(this, new DeviceEventArgs(this));
        }

        public override string ToString()
        {
            // Example: a device with IndexOnHost 0 on host H gives "Class ["Name"][ID:x][H.1]";
            // without a host the suffix is "[UNHOSTED]".
            var str = string.Format("{0} [\"{1}\"][ID:{2}]", Classification, Name, DeviceId);
            var host = Host;
            if (host == null)
                return string.Format("{0}[{1}]", str, UnhostedDeviceName);

            var strTwo = string.Format("[{0}.{1}]", host, IndexOnHost + 1);
            return string.Format("{0}{1}", str, strTwo);
        }

        public virtual string ToVerboseString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(ToString());

            // Lists each collection, then every input and every output, each followed by its
            // parameters.
            foreach (var ioCollection in DeviceIOCollections)
            {
                stringBuilder.AppendLine(ioCollection.ToString());

                foreach (var deviceIO in ioCollection.Inputs)
                {
                    stringBuilder.AppendLine(deviceIO.ToString());

                    foreach (var parameter in deviceIO.DeviceParameters)
                    {
                        stringBuilder.AppendLine(parameter.ToString());
                    }
                }
                foreach (var ioCollection2 in ioCollection.Outputs)
                {
                    stringBuilder.AppendLine(ioCollection2.ToString());

                    foreach (var parameter in ioCollection2.DeviceParameters)
                    {
                        stringBuilder.AppendLine(parameter.ToString());
                    }
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Handlers are dropped first so the teardown below raises no events to
                // subscribers.
                if (disposing)
                {
                    m_firmwareVersionsChanged = null;
                    m_deviceIntegrated = null;
                    m_nameChanged = null;

                    m_settingsChanged = null;
                    m_snapshottedSettingsChanged = null;
                    m_isOnlineChanged = null;
                    m_sampleRateChanged = null;

                    {
                        // The NetHost's address is deregistered from the environment's domains
                        // before the NetHost is disposed.
                        var netHost = NetHost;
                        if (netHost != null)
                        {
                            var environment = Environment;
                            if (environment != null)
                            {
                                var nc = environment.Services.Get<NetManager>();
                                if (nc != null)
                                    nc.Domains.Deregister(netHost.Address);
                            }
                            netHost.Dispose();
                        }
                    }

                    // Every input and output of every stored collection is disposed under the list
                    // lock.
                    lock (m_deviceIOCollections)
                    {
                        m_deviceIOCollections.SelectMany(collection => collection.Inputs).DisposeAll();
                        m_deviceIOCollections.SelectMany(collection => collection.Outputs).DisposeAll();
                    }

                    // Clearing the fields in this order detaches the name subscription. It then
                    // forces the device offline through the Host setter, but with NetHost already
                    // null no status is pushed anywhere.
                    Environment = null;
                    NetHost = null;
                    Host = null;
                }
            }
            finally
            {
                // Runs even when cleanup throws, so the base HardwareObject is always disposed.
                base.Dispose(disposing);
            }
        }
    }
}
