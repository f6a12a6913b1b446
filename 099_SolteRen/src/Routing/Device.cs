using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using SolteRen.ConMon;

namespace SolteRen.Routing
{
    /// <summary>
    /// Represents the routing device API's interpretation of a Dante device.
    /// Used as the base class for both Client and Server device classes.
    /// </summary>
    /// <remarks>
    /// Class is thread-safe.
    /// </remarks>
    public abstract partial class Device : IDisposable
    {
        #region Member variables

        /// <summary>
        /// Registry of all open device objects, keyed by Dante API resource ID.
        /// </summary>
        internal static DeviceRegistry2 Instances = new DeviceRegistry2(IntPtrEqualityComparer.Instance);

        /// <summary>
        /// Value assigned to time vars indicating no time has been assigned.
        /// </summary>
        protected static readonly DateTime TimeNotSet = DateTime.MinValue;

        /// <summary>
        /// Number of device component identifiers tracked by the diagnostic counters.
        /// </summary>
        private const int NumComponentIds = 7;

        /// <summary>
        /// Number of device change flags tracked by the diagnostic counters.
        /// </summary>
        private const int NumChangeFlags = 18;

        /// <summary>
        /// Map of device changed flags, and the corresponding strings to use in tracing.
        /// </summary>
        private static Dictionary<int, string> s_changeFlagNames = new Dictionary<int, string>
                                                                  {
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.TxChannels), "TX Channels" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.RxChannels), "RX Channels" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.TxLabels), "TX Labels" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.TxFlows), "TX Flows" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.RxFlows), "RX Flows" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.Properties), "Properties" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.DisplayGroups), "Display Groups" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.Name), "Name" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.State), "State" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.Stale), "Stale" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.Status), "Status" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.Addresses), "Addresses" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.RxFlowErrorFlags), "RX Flow Error Flags" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.RxFlowEarlyPackets), "RX Flow Early Packets" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.RxFlowLatePackets), "RX Flow Late Packets" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.RxFlowDroppedPackets), "RX Flow Dropped Packets" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.RxFlowOutOfOrderPackets), "RX Flow Out Of Order Packets" },
                                                                      { (int)ChangeFlagBit(DeviceChangeFlag.RxFlowMaxLatency), "RX Flow Max Latency" }
                                                                  };

        /// <summary>
        /// Trace source object for generating debug and diagnostic log information.
        /// </summary>
        private static TraceSource s_traceSource;

        /// <summary>
        /// Filter for verbose tracing.
        /// </summary>
        private static string s_verboseTraceFilter = string.Empty;

        /// <summary>
        /// Dante API Resource ID
        /// </summary>
        private IntPtr m_dapiResourceId = IntPtr.Zero;

        /// <summary>
        /// Locker for <see cref="m_dapiResourceId"/>.
        /// </summary>
        private object m_dapiResourceIdLock = new object();

        private Devices m_devices;

        private bool m_resolvedInManagedDomain = false;

        private const ushort PerDeviceRequestLimit = 4;

        private RequestCollection<Request> m_requests;

        private Dictionary<DeviceComponentId, uint[]> m_componentsToUpdate;

        /// <summary>
        /// The number of times an attempt has been made to open this device.
        /// </summary>
        private uint m_openAttemptsCount;

        /// <summary>
        /// Stores the pending state and optional state update data. Entering/exiting states
        /// is asynchronous, so multiple states could be set before complete.
        /// </summary>
        private Queue<Tuple<DeviceState, object>> m_pendingStateQueue;

        /// <summary>
        /// Whether the device is currently being changed to a new state.
        /// </summary>
        private bool m_changingState = false;

        private DeviceState m_state;

        private bool m_capabilitiesEstablished = false;

        private DateTime m_capabilitiesEstablishedTime = TimeNotSet;

        private DeviceNameSet m_names = DeviceNameSet.Blank;

        private DeviceTxProperties m_txProperties = null;

        private DeviceRxProperties m_rxProperties = null;

        private bool m_unlicensed = false;

        private bool m_inLockdown = false;

        /// <summary>
        /// Maps SDP GUIDs to their associated flow IDs within this device.
        /// </summary>
        /// <remarks>This is a cache of the device flows, since the lifetime of this device wrapper exceeds that
        /// of the Dante API device resource.</remarks>
        private Dictionary<string, ushort> m_sdpFlowIdsBySdpGuid = new Dictionary<string, ushort>();

        // Diagnostic stats
        private uint[] m_updateComponentCount;
        private uint[ , ] m_updateComponentIndexCount;
        private uint[] m_componentStillStaleCount;
        private uint[] m_markComponentStaleCount;
        private uint[ , ] m_markComponentIndexStaleCount;
        private uint[] m_componentUpdatedCount;
        private uint[] m_changeFlagCount;

        public static uint MaxComponentIndex = 512;

        #endregion Member variables

        #region Protected abstract methods

        protected abstract void UpdateState(int stateUpdateReason, object stateUpdateData);

        /// <summary>
        /// Invoked when the device enters a new state.
        /// </summary>
        /// <param name="currState">Current device state.</param>
        /// <param name="nextState">New device state.</param>
        /// <param name="stateUpdateData">Optional state update data.</param>
        protected abstract void EnterState(DeviceState currState, DeviceState nextState, object stateUpdateData);

        protected abstract void ExitState(DeviceState currState, DeviceState nextState, object stateUpdateData);

        /// <summary>
        /// Reload the transmit channel string cache.
        /// </summary>
        protected abstract void RefreshTxChannels();

        /// <summary>
        /// Reload the receive channel string cache.
        /// </summary>
        protected abstract void RefreshRxChannels();

        /// <summary>
        /// Reload the transmit channel names.
        /// </summary>
        protected abstract void RefreshTxNames();

        /// <summary>
        /// Mark a transmit channel as stale.
        /// </summary>
        /// <param name="index">Transmit channel index.</param>
        protected abstract void TxChannelMarkStale(uint index);

        /// <summary>
        /// Mark a receive channel as stale.
        /// </summary>
        /// <param name="index">Receive channel index.</param>
        protected abstract void RxChannelMarkStale(uint index);

        /// <summary>
        /// Invalidate all the transmit and receive channels.
        /// </summary>
        protected abstract void InvalidateAllChannels();

        /// <summary>
        /// Abstraction for plugin trace event methods.
        /// </summary>
        /// <param name="level">Message trace level.</param>
        /// <param name="id">Message ID.</param>
        /// <param name="format">Message format template.</param>
        /// <param name="args">Format arguments.</param>
        protected abstract void TraceEvent(Enum level, int id, string format, params object[] args);

        protected abstract ManagerInterface[] FetchConfiguredNetworkInterfaces();

        protected abstract void RequestUpdateStaleComponent(DeviceComponentId deviceComponentId);


        #endregion Protected abstract methods

        #region Static methods

        /// <summary>
        /// Returns the bit used by the Dante API to signal a device change flag.
        /// </summary>
        /// <param name="flag">The change flag.</param>
        /// <returns>Bit mask of the change flag.</returns>
        private static uint ChangeFlagBit(DeviceChangeFlag flag)
        {
            // DeviceChangeFlag values are bit positions, not masks. For example, a flag with value
            // 3 gives mask 1 << 3 = 8. Values of 32 or more wrap, because C# masks the shift count
            // to 5 bits.
            return 1u << (int)flag;
        }

        /// <summary>
        /// Returns a comma separated list of the names of the set change flags.
        /// </summary>
        /// <param name="changeFlags">Set of device change flags.</param>
        /// <returns>Names of the set flags, or "none" if no known flag is set.</returns>
        private string ChangeFlagsToString(int changeFlags)
        {
            StringBuilder flagNames = new StringBuilder();
            bool anyFlagSet = false;

            foreach (KeyValuePair<int, string> changeFlag in s_changeFlagNames)
            {
                // Keys in s_changeFlagNames are single-bit masks, so each name is appended when
                // its bit is set in changeFlags. Bits with no entry are ignored, and names follow
                // the dictionary's enumeration order.
                if ((changeFlag.Key & changeFlags) != 0)
                {
                    if (anyFlagSet)
                        flagNames.Append(", ");
                    else
                        anyFlagSet = true;

                    flagNames.Append(changeFlag.Value);
                }
            }

            // Returns "none" for 0 and also for values where only unnamed bits are set.
            return anyFlagSet ? flagNames.ToString() : "none";
        }

        /// <summary>
        /// Returns all devices that are currently open.
        /// </summary>
        public static IEnumerable<Device> GetAllOpenDevices()
        {
            return Instances.All;
        }

        /// <summary>
        /// Returns the number of devices that are currently open.
        /// </summary>
        public static int GetOpenDeviceCount()
        {
            return Instances.Count;
        }

        /// <summary>
        /// Returns the open device with the given Dante API resource ID.
        /// </summary>
        /// <param name="dapiResourceId">Dante API resource ID of the device.</param>
        public static Device GetByHandle(IntPtr dapiResourceId)
        {
            return Instances.Get(dapiResourceId);
        }

        #endregion Static methods

        #region C'tor

        protected Device(Devices devices)
        {
            m_dapiResourceIdLock = new object();
            m_devices = devices;
            m_requests = new RequestCollection<Request>();
            m_componentsToUpdate = new Dictionary<DeviceComponentId, uint[]>();
            m_openAttemptsCount = 0;
            m_pendingStateQueue = new Queue<Tuple<DeviceState, object>>();
            m_changingState = false;
            m_state = DeviceState.Closed;
            m_capabilitiesEstablished = false;
            m_capabilitiesEstablishedTime = TimeNotSet;
            m_names = DeviceNameSet.Blank;
            m_txProperties = null;
            m_rxProperties = null;
            m_unlicensed = false;
            m_inLockdown = false;
            m_sdpFlowIdsBySdpGuid = new Dictionary<string, ushort>();

            // Diagnostic stats
            m_updateComponentCount = new uint[NumComponentIds];
            // The index counters are sized from MaxComponentIndex when the object is constructed.
            // If the static is changed afterwards, the bounds checks no longer match the arrays
            // already allocated.
            m_updateComponentIndexCount = new uint[NumComponentIds, (int)MaxComponentIndex];
            m_componentStillStaleCount = new uint[NumComponentIds];
            m_markComponentStaleCount = new uint[NumComponentIds];
            m_markComponentIndexStaleCount = new uint[NumComponentIds, (int)MaxComponentIndex];
            m_componentUpdatedCount = new uint[NumComponentIds];
            m_changeFlagCount = new uint[NumChangeFlags];
        }

        #endregion C'tor

        #region Protected properties

        /// <summary>
        /// Trace event type used to trace device state based on verbosity.
        /// </summary>
        protected static TraceEventType StateTraceEventType
        {
            get { return TraceEventType.Verbose; }
        }

        #endregion Protected properties

        #region Protected static methods

        /// <summary>
        /// Assigns the trace source used by this class and all derived classes.
        /// </summary>
        /// <param name="traceSource">Trace source object to use.</param>
        protected static void SetTrace(TraceSource traceSource)
        {
            s_traceSource = traceSource;
        }

        protected static Dictionary<IntPtr, Device>.ValueCollection GetDeviceCollection()
        {
            return Instances.ValueCollection;
        }

        #endregion Protected static methods

        #region Dispose methods

        /// <summary>
        /// Disposes of the device object by freeing the underlying dr_device and all requests
        /// that have been issued to it.
        /// </summary>
        private void PerformDispose()
        {
            // The lock is re-entrant, so the nested Close and ReleaseManagedResources calls can
            // take it again. Close runs first so that the caches are invalidated before their
            // references are dropped.
            lock(m_dapiResourceIdLock)
            {
                if (m_dapiResourceId != IntPtr.Zero)
                    Close();

                // Forget the device names and properties object.
                m_names = null;
                m_txProperties = null;
                m_rxProperties = null;
                m_devices = null;

                // Once Close has run the handle is already zero, so this call returns without
                // doing anything.
                ReleaseManagedResources();
            }
            
        }

        #endregion Dispose methods

        #region Public properties

        /// <summary>
        /// Gets trace source object for generating debug and diagnostic log information.
        /// </summary>
        internal static TraceSource Trace
        {
            get { return s_traceSource; }
        }

        #endregion Public properties

        #region Request bookkeeping

        /// <summary>
        /// Reports whether the device has space in its per-device request requests.
        /// </summary>
        /// <returns><c>true</c> if the device has space in its per-device 
        /// requests, <c>false</c> otherwise.</returns>
        public bool HasRequestSpace()
        {
             // Limits each device to 4 outstanding requests. The count is read without a lock, so
             // the answer is only a hint.
             return m_requests.Count < PerDeviceRequestLimit;
        }

        /// <summary>
        /// Returns a list of all incomplete requests for this device.
        /// </summary>
        /// <returns>Summary of all incomplete requests for this device.</returns>
        public List<Request> GetAllActiveRequests()
        {
            return m_requests.All;
        }

        #endregion Request bookkeeping

        #region Public Properties

        // Query and open/close methods

        /// <summary>
        /// Gets a value indicating whether this device is open or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is open; otherwise, <c>false</c>.
        /// </value>
        public bool IsOpen
        {
            get
            {
                return m_dapiResourceId != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Gets a Dante API resource value identifying the device.
        /// </summary>
        /// <value>
        /// Dante API resource value identifying the device. Will be 0 when the device is closed or has been closed.
        /// </value>
        public IntPtr DapiResourceId
        {
            get { return m_dapiResourceId; }
        }

        /// <summary>
        /// Gets whether the device was resolved via the managed Domain Manager 
        /// (as opposed to the unmanaged Domain Manager).
        /// </summary>
        /// <value>
        /// <c>true</c> if the device was resolved via the managed Domain Manager, <c>false</c> if the unmanaged Domain Manager.
        /// </value>
        public bool ResolvedInManagedDomain
        {
            get { return m_resolvedInManagedDomain; }
        }

        /// <summary>
        /// Gets the number of times an attempt has been made to open this device.
        /// </summary>
        public uint OpenAttemptsCount
        {
            get { return m_openAttemptsCount; }
        }

        /// <summary>
        /// Gets a flag that indicates whether the device's capabilities have been established.
        /// The capabilities for a device consist of the device and channel names,
        /// properties, and transmit and receive flow configurations.
        /// </summary>
        public bool CapabilitiesEstablished
        {
            get { return m_capabilitiesEstablished; }
            protected set { m_capabilitiesEstablished = value; }
        }
         
        /// <summary>
        /// Gets the point in time when the capabilities for a device were established.
        /// The capabilities for a device consist of the device and channel names,
        /// properties, and transmit and receive flow configurations.
        /// </summary>
        public DateTime CapabilitiesEstablishedTime
        {
            get { return m_capabilitiesEstablishedTime; }
            protected set { m_capabilitiesEstablishedTime = value; }
        }

        /// <summary>
        /// Gets the set of names that belong to this device. Names may change
        /// at runtime; this method always reports current data.
        /// </summary>
        public DeviceNameSet Names
        {
            get { return m_names; }
        }
        
        /// <summary>
        /// Gets the number of receive channels this device has.
        /// Returns 0 if closed/closing.
        /// </summary>
        public unsafe UInt16 RxChannelCount
        {
            get
            {
                uint returnValue = 0;

                lock (m_dapiResourceIdLock)
                {
                    // Invalid handle? Let the caller know by returning 0.
                    if (m_dapiResourceId == IntPtr.Zero)
                        return 0;

                    // Not active? Let the caller know by returning 0.
                    if (m_state != DeviceState.Active)
                        return 0;

                    dr_device* handle = GetHandle();
                    returnValue = Module1.dr_device_num_rxchannels(handle);

                    // GC.KeepAlive keeps this object reachable until the native call has returned,
                    // so a finalizer cannot release the handle mid-call.
                    GC.KeepAlive(this);
                }

                // The native count is a uint and is truncated to 16 bits. Counts are assumed to be
                // at most 65535.
                return (UInt16)returnValue;
            }
        }

        /// <summary>
        /// Gets the number of transmit channels this device has.
        /// Returns 0 if closed/closing.
        /// </summary>
        public unsafe UInt16 TxChannelCount
        {
            get
            {
                uint returnValue = 0;

                lock (m_dapiResourceIdLock)
                {
                    // Invalid handle? Let the caller know by returning 0.
                    if (m_dapiResourceId == IntPtr.Zero)
                        return 0;

                    // Not active? Let the caller know by returning 0.
                    if (m_state != DeviceState.Active)
                        return 0;


                    dr_device* handle = GetHandle();
                    returnValue = Module1.dr_device_num_txchannels(handle);

                    GC.KeepAlive(this);
                }

                return (UInt16)returnValue;
            }
        }

        /// <summary>
        /// Gets common properties of transmit channels on this device.
        /// </summary>
        public DeviceTxProperties TxProperties
        {
            get { return m_txProperties; }
        }
        
        /// <summary>
        /// Gets common properties of receive channels on this device.
        /// </summary>
        public DeviceRxProperties RxProperties
        {
            get { return m_rxProperties; }
        }

        /// <summary>
        /// Gets a flag indicating whether the device's capabilities are locked out because of a 
        /// license restriction.
        /// True if the capabilities are locked out; false or undefined otherwise.
        /// This may be used by plugins to display a license warning.
        /// </summary>
        public bool Unlicensed
        {
            get { return m_unlicensed; }
        }

        /// <summary>
        /// Gets a flag indicating whether any features of the device are restricted because it 
        /// is in lockdown by a controller.
        /// </summary>
        public bool InLockdown
        {
            get { return m_inLockdown; }
        }

        /// <summary>
        /// Gets a flag indicating whether this device supports both 100Mbit and 1Gbit
        /// network modes, and thus implements the loopback interface.
        /// </summary>
        public unsafe Boolean SupportsLoopback
        {
            get
            {
                Boolean returnValue = false;

                lock (m_dapiResourceIdLock)
                {
                    // Invalid handle? Let the caller know by returning false.
                    if (m_dapiResourceId == IntPtr.Zero)
                        return false;


                    dr_device* handle = GetHandle();
                    // The native call returns 1 for true. Any other value is treated as false.
                    returnValue = (Module1.dr_device_has_network_loopback(handle) == 1) ? true : false;
                    GC.KeepAlive(this);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether loopback mode is active on this device.
        /// Only IsLoopbackable devices return true.
        /// To set the flag, use the UpdateDeviceSettings method.
        /// </summary>
        public unsafe Boolean LoopbackIsEnabled
        {
            get
            {
                Boolean returnValue = false;

                lock (m_dapiResourceIdLock)
                {            
                    // Invalid handle? Let the caller know by returning false.
                    if (m_dapiResourceId == IntPtr.Zero)
                        return false;

                    dr_device* handle = GetHandle();
                    returnValue = (Module1.dr_device_get_network_loopback(handle) == 1) ? true : false;
                    GC.KeepAlive(this);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether this device supports RTP stream delivery.
        /// </summary>
        public unsafe Boolean SupportsRtp
        {
            get            
            {
                Boolean returnValue = false;

                lock (m_dapiResourceIdLock)
                {
                    // Invalid device? Let the caller know by returning false.
                    if (m_dapiResourceId == IntPtr.Zero)
                        return false;


                    dr_device* handle = GetHandle();
                    returnValue = (Module1.dr_device_is_rtp_supported(handle) == 1) ? true : false;
                    GC.KeepAlive(this);
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether RTP delivery is globally enabled on this device.
        /// Only IsSupportsRtp devices return true.
        /// To set the flag, use the UpdateDeviceSettings method.
        /// </summary>
        public unsafe Boolean RtpIsEnabled
        {
            get
            {
                Boolean returnValue = false;

                lock (m_dapiResourceIdLock)
                {
                    // Invalid device? Let the caller know by returning false.
                    if (m_dapiResourceId == IntPtr.Zero)
                        return false;

                    dr_device* handle = GetHandle();
                    returnValue = (Module1.dr_device_is_rtp_enabled(handle) == 1) ? true : false;
                    GC.KeepAlive(this);
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the clock subdomain name used by this device.
        /// Clock subdomains allow a Dante deployment to have more
        /// than one PTP master clock.
        /// </summary>
        public unsafe string ClockSubDomainName
        {
            get
            {
                string returnValue = null;

                lock (m_dapiResourceIdLock)
                {
                    // Invalid device? Let the caller know by returning null.
                    if (m_dapiResourceId == IntPtr.Zero)
                        return null;

                    dr_device* handle = GetHandle();
                    sbyte* domainName = Module1.dr_device_get_clock_subdomain_name(handle);
                    
                    // Did we fail to get the clock subdomain? This can occur if the device
                    // is closing as the clock subdomain is fetched (DOB-1246). Return an 
                    // empty string in that case.
                    if (domainName == null)
                    {
                        GC.KeepAlive(this);
                        return String.Empty;
                    }
                    
                    // Construct the C# string before unlocking to avoid issues with the object
                    // being freed on another thread. DOB-1246.
                    GC.KeepAlive(this);
                    // The native string is copied while the lock is held, so the handle cannot be
                    // closed on another thread in the middle of the copy.
                    returnValue = new String(domainName);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can communicate with the device.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can communicate with the device; otherwise, <c>false</c>.
        /// </value>
        public bool CanCommunicate
        {
            get
            {
                // This read is lock-free. The handle and state are read separately, so the result
                // can be stale by the time the caller uses it.
                if (m_dapiResourceId == IntPtr.Zero)
                    return false;

                bool returnValue = (m_state == DeviceState.RequestingQuery
                    || m_state == DeviceState.Resolved
                    || m_state == DeviceState.Querying
                    || m_state == DeviceState.Active);

                GC.KeepAlive(this);

                return returnValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this device is not closed.
        /// </summary>
        public bool IsOpenOrOpening
        {
            get
            {
                switch (m_state)
                {
                    case DeviceState.RequestingOpen:
                    case DeviceState.Resolving:
                    case DeviceState.AwaitingRetry:
                    case DeviceState.RequestingQuery:
                    case DeviceState.Resolved:
                    case DeviceState.Querying:
                    case DeviceState.Active:
                        return true;

                    case DeviceState.RequestingClose:
                    case DeviceState.Closed:
                    case DeviceState.Error:
                        return false;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this device is closed.
        /// </summary>
        /// <remarks>
        /// Note that this property is never set to true on an open device - 
        /// instead the Device instance is destroyed when the device closes.
        /// </remarks>
        public bool IsClosedOrClosing
        {
            get 
            {
                switch (m_state)
                {
                    case DeviceState.Closed:
                    case DeviceState.RequestingClose:
                    case DeviceState.Error:
                        return true;

                    default:
                        return false;
                }
            }
        }


        /// <summary>
        /// Gets the state of the device.
        /// </summary>
        public DeviceState State
        {
            get { return m_state; }
            private set { m_state = value; }
        }

        /// <summary>
        /// Gets the device's number of 'virtual' network interfaces.
        /// This equal to the number of card interfaces present on the device.
        /// A number of modules currently only have a single interface, while
        /// the array interfaces have two (and some mock units have none).
        /// </summary>
        public unsafe UInt16 InterfaceCount
        {
            get
            {
                uint returnValue = 0;

                lock (m_dapiResourceIdLock)
                {
                    // Invalid device? Let the caller know by returning 0.
                    if (m_dapiResourceId == IntPtr.Zero)
                        return 0;

                    // Not active? Let the caller know by returning 0.
                    if (m_state != DeviceState.Active)
                        return 0;

                    dr_device* handle = GetHandle();
                    returnValue = Module1.dr_device_num_interfaces(handle);
                    GC.KeepAlive(this);
                }

                return (ushort)returnValue;
            }
        }

        #endregion Public Properties 
 
        #region Public methods

        /// <summary>
        /// Adds a component on the device to the list of components to update as a batch.
        /// </summary>
        /// <param name="deviceComponentId">The component of the device to update.</param>
        /// <param name="indicesToRefresh">The specific indices of the component to update.
        /// If empty, all indices will be marked for refresh.</param>
        /// <remarks>Call <see cref="MarkComponentsToUpdateAsStale">MarkComponentsToUpdateAsStale</see> 
        /// as soon as possible after all components have been added to mark the components as stale and
        /// start the process of updating them.</remarks>
        public void AddComponentToUpdateBatch(DeviceComponentId deviceComponentId, uint[] indicesToRefresh)
        {
            switch(deviceComponentId)
            {
                case DeviceComponentId.RxChannels:
                case DeviceComponentId.TxChannels:
                    TraceEvent(TraceEventType.Verbose, 0, "AddComponentToUpdateBatch {0}: " +
                        "Adding component {1}, indices {2} to update", DebugName, deviceComponentId, Module1.FormatIndexRanges(indicesToRefresh));
                    break;

                default:
                     TraceEvent(TraceEventType.Verbose, 0, "AddComponentToUpdateBatch {0}: " +
                        "Adding component {1} to update", DebugName, deviceComponentId);
                     break;
            }

            // The per-component counters are indexed by the enum value, so DeviceComponentId
            // values must stay below NumComponentIds (7).
            ++m_updateComponentCount[(int)deviceComponentId];

            // indicesToRefresh must be non-null. An empty array is counted once per component and
            // stored as is.
            for (int i = 0; i < indicesToRefresh.Length; ++i)
            {
                uint index = indicesToRefresh[i];
                // Indices at or above MaxComponentIndex (512) are still queued for refresh but are
                // not counted, because the diagnostic arrays have only 512 columns.
                if (index < MaxComponentIndex)
                    ++m_updateComponentIndexCount[(int)deviceComponentId, (int)index];
            }

            // A component can be requested again before its update is finished. So allow
            // the new requested indices to be union'd with the existing indices - but only
            // update each index one.
            lock (m_componentsToUpdate)
            {
                // Get all the indices already queued up to update for this component.
                if (m_componentsToUpdate.ContainsKey(deviceComponentId))
                {
                    // Make a list so we can insert values in a mutable way.
                    List<uint> componentIndices = new List<uint>(m_componentsToUpdate[deviceComponentId]);

                    // The input indices may contain dupes as well, so check for that.
                    for (int i = 0; i < indicesToRefresh.Length; ++i)
                    {
                        uint inputIndex = indicesToRefresh[i];
                        // List.Contains makes the merge O(n*m). This is fine for the small channel
                        // counts involved.
                        if (!componentIndices.Contains(inputIndex))
                            componentIndices.Add(inputIndex);
                    }

                    // Convert from a List back to an array for caching/storage.
                    UInt32 length = (UInt32)componentIndices.Count;
                    indicesToRefresh = new UInt32[length];
                    for (UInt32 i = 0; i < length; ++i)
                        indicesToRefresh[i] = componentIndices[(int)i];
                }

                // On the first request for a component, the caller's array is stored by reference,
                // with duplicates kept. Later calls replace it with a merged copy. For example,
                // [1,2] followed by [2,3] yields [1,2,3].
                m_componentsToUpdate[deviceComponentId] = indicesToRefresh;
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Return the number of times a component has been updated.
        /// </summary>
        /// <param name="componentId">The component to examine.</param>
        /// <returns></returns>
        public uint UpdateComponentCount(DeviceComponentId componentId)
        {
            return m_updateComponentCount[(int)componentId];
        }

        /// <summary>
        /// Return the number of times a component index has been updated.
        /// </summary>
        /// <param name="componentId">The component to examine.</param>
        /// <param name="index">The specific index of the component to examine.</param>
        /// <returns></returns>
        public uint UpdateComponentIndexCount(DeviceComponentId componentId, uint index)
        {
            if (index < MaxComponentIndex)
                return m_updateComponentIndexCount[(int)componentId, (int)index];
            return 0;
        }

        /// <summary>
        /// Return the number of times a component has been seen to be still stale.
        /// </summary>
        /// <param name="componentId">The component to examine.</param>
        /// <returns></returns>
        public uint ComponentStillStaleCount(DeviceComponentId componentId)
        {
            return m_componentStillStaleCount[(int)componentId];
        }

        /// <summary>
        /// Return the number of times a component has been marked stale.
        /// </summary>
        /// <param name="componentId">The component to examine.</param>
        /// <returns></returns>
        public uint MarkedComponentStaleCount(DeviceComponentId componentId)
        {
            return m_markComponentStaleCount[(int)componentId];
        }

        /// <summary>
        /// Return the number of times a component index has been marked stale.
        /// </summary>
        /// <param name="componentId">The component to examine.</param>
        /// <param name="index">The specific index of the component to examine.</param>
        /// <returns></returns>
        public uint MarkedComponentIndexStaleCount(DeviceComponentId componentId, uint index)
        {
            if (index < MaxComponentIndex)
                return m_markComponentIndexStaleCount[(int)componentId, (int)index];
            return 0;
        }

        /// <summary>
        /// Return the number of times a component has been updated.
        /// </summary>
        /// <param name="componentId">The component to examine.</param>
        /// <returns></returns>
        public uint ComponentUpdatedCount(DeviceComponentId componentId)
        {
            return m_componentUpdatedCount[(int)componentId];
        }

        /// <summary>
        /// Return the number of times a change flag was signaled.
        /// </summary>
        /// <param name="flag">The change flag to examine.</param>
        /// <returns></returns>
        public uint ChangeFlagCount(DeviceChangeFlag flag)
        {
            return m_changeFlagCount[(int)flag];
        }

        /// <summary>
        /// Reset all the diagnostic counts of component refreshes and change flag events.
        /// </summary>
        public void ResetDiagnosticCounts()
        {
            for (uint i = 0; i < NumComponentIds; ++i)
            {
                m_updateComponentCount[i] = 0;
                for (uint j = 0; j < MaxComponentIndex; ++j)
                    m_updateComponentIndexCount[i, j] = 0;
                m_componentStillStaleCount[i] = 0;
                m_markComponentStaleCount[i] = 0;
                for (uint j = 0; j < MaxComponentIndex; ++j)
                    m_markComponentIndexStaleCount[i, j] = 0;
                m_componentUpdatedCount[i] = 0;
            }

            ResetChangeFlagDiagnosticCounts();
        }

        /// <summary>
        /// Reset all the diagnostic counts of change flag events.
        /// </summary>
        public void ResetChangeFlagDiagnosticCounts()
        {
            for (uint i = 0; i < NumChangeFlags; ++i)
                m_changeFlagCount[i] = 0;
        }

        /// <summary>
        /// Set the filter for verbose tracing.
        /// </summary>
        /// <param name="filter">The device names (delimit with ',') or those to exclude (delimit with '!') from tracing message.</param>
        public static void SetVerboseTraceFilter(String filter)
        {
            s_verboseTraceFilter = filter;
        }

        /// <summary>
        /// Return the filter for verbose tracing.
        /// </summary>
        /// <returns>The device names (delimit with ',') or those to exclude (delimit with '!') from tracing message.</returns>
        public static String GetVerboseTraceFilter()
        {
            return s_verboseTraceFilter;
        }

        /// <summary>
        /// Return the device name.
        /// </summary>
        public string DebugName
        {
            get
            {
                DeviceNameSet deviceNames = m_names;
                // m_names is copied to a local because PerformDispose sets it to null. The local
                // avoids a null between the check and the use.
                return (deviceNames != null) ? deviceNames.BrowsedName : "<invalid device>";
            }
        }

        public string GetRequestsDiagnosticString()
        {
            return m_requests.ToString();
        }

        public String PendingRequestString
        {
            get
            {
                return "pending requests: " + m_requests.Count;
            }
        }

        /// <summary>
        /// Returns the error that caused the device to move into the <see cref="DeviceState.Error"/>
        /// state.
        /// </summary>
        /// <returns>Error that caused device to move into error state, or <see cref="Result.AUD_SUCCESS"/>
        /// if the device is not in the <see cref="DeviceState.Error"/> state.</returns>
        public unsafe String ErrorCausingErrorStateAsString
        {
            get
            {
                string errorStateReason;

                lock (m_dapiResourceIdLock)
                {
                    // Invalid handle? Let the caller know by returning the success result.
                    if (m_dapiResourceId == IntPtr.Zero)
                    {
                        errorStateReason = Module1.ResultToString(Result.AUD_SUCCESS);
                        return errorStateReason;
                    }

                    // Not in error state?
                    if (m_state != DeviceState.Error)
                    {
                        errorStateReason = Module1.ResultToString(Result.AUD_SUCCESS);
                        return errorStateReason;
                    }

                    dr_device* handle = GetHandle();
                    // The error code is read only while the device is in the Error state with a
                    // live handle. Otherwise the result is the AUD_SUCCESS text.
                    errorStateReason = Module1.ResultToString((Result)Module1.dr_device_get_error_state_error(handle));
                    GC.KeepAlive(this);
                }

                return errorStateReason;
            }
        }

        /// <summary>
        /// Return an indication of what is being attempted/actioned when the device is in
        /// an error state.
        /// </summary>
        public unsafe string ActionDuringErrorAsString
        {
            get
            {
                string error;

                lock (m_dapiResourceIdLock)
                {
                    // Invalid handle? We cannot return any meaningful information.
                    if (m_dapiResourceId == IntPtr.Zero)
                        return string.Empty;

                    // Not in error state?
                    if (m_state != DeviceState.Error)
                    {
                        return string.Empty;
                    }

                    dr_device* handle = GetHandle();
                    sbyte* errString = Module1.dr_device_get_error_state_action(handle);

                    // Did we fail to get the error string? This can occur if the device
                    // is closing while GetDeviceErrorString is running (DOB-1246). 
                    // Return an string with no details in that case.
                    if (errString == null)
                    {
                        GC.KeepAlive(this);
                        return string.Empty;
                    }

                    // Construct the C# string before unlocking to avoid issues with the object
                    // being freed on another thread. DOB-1246.
                    GC.KeepAlive(this);
                    error = new string(errString);
                }

                return error;
            }
        }

        #endregion Public methods

        #region Internal methods

        /// <summary>
        /// Gets an object that can be used to lock the requests sent for this device.
        /// </summary>
        /// <returns>Object that can be locked.</returns>
        /// <remarks>
        /// Note that this method is only for internal use. It allows the Client to access client requests
        /// and synchronize with the device in order to avoid deadlocks while determining if there are
        /// in-progress updates or not.
        /// </remarks>
        internal object GetRequestLockObject()
        {
            // The collection itself serves as the lock object, so external callers synchronize
            // with CancelRequest and DropAllRequests.
            return m_requests;
        }

        /// <summary>
        /// Returns a string representation of the stale components.
        /// </summary>
        /// <returns></returns>
        private unsafe String StaleStateToString()
        {
            StringBuilder stateString = new StringBuilder(128);
            bool needComma = false;

            // Callers must hold m_dapiResourceIdLock and have an open handle, because GetHandle
            // throws after close. Each component is queried separately.
            if (0 != Module1.dr_device_is_component_stale(GetHandle(), (dr_device_component_t)DeviceComponentId.TxChannels))
            {
                stateString.Append("TxChannels");
                needComma = true;
            }

            if (0 != Module1.dr_device_is_component_stale(GetHandle(), (dr_device_component_t)DeviceComponentId.RxChannels))
            {
                if (needComma)
                    stateString.Append(", ");
                stateString.Append("RxChannels");
                needComma = true;
            }

            if (0 != Module1.dr_device_is_component_stale(GetHandle(), (dr_device_component_t)DeviceComponentId.TxLabels))
            {
                if (needComma)
                    stateString.Append(", ");
                stateString.Append("TxLabels");
                needComma = true;
            }

            if (0 != Module1.dr_device_is_component_stale(GetHandle(), (dr_device_component_t)DeviceComponentId.TxFlows))
            {
                if (needComma)
                    stateString.Append(", ");
                stateString.Append("TxFlows");
                needComma = true;
            }

            if (0 != Module1.dr_device_is_component_stale(GetHandle(), (dr_device_component_t)DeviceComponentId.RxFlows))
            {
                if (needComma)
                    stateString.Append(", ");
                stateString.Append("RxFlows");
                needComma = true;
            }

            if (0 != Module1.dr_device_is_component_stale(GetHandle(), (dr_device_component_t)DeviceComponentId.Properties))
            {
                if (needComma)
                    stateString.Append(", ");
                stateString.Append("Properties");
            }

            GC.KeepAlive(this);
            return stateString.ToString();
        }

        /// <summary>
        /// Processes a set of device change flags.
        /// </summary>
        /// <param name="changeFlags">Set of all device <see cref="DeviceChangeFlag">change flags</see> 
        /// returned from the event.</param>
        internal void HandleChanged(UInt32 changeFlags)
        {
            TraceEvent(TraceEventType.Verbose, 0,
                "HandleChanged {0}: [{1}] ({2})", this.DebugName, ChangeFlagsToString((int)changeFlags), (m_dapiResourceId != IntPtr.Zero) ? "open" : "closed");

            // Flags that arrive after the device has closed are traced but not counted or acted
            // on. The refresh calls below need a live handle.
            if (m_dapiResourceId != IntPtr.Zero)
            {
                // The order in which we evaluate these flag bits determines the action
                // taken on the device if more than one is present.

                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.TxChannels)) != 0)
                {
                    // Each ++ below indexes m_changeFlagCount by the flag's enum value. This
                    // relies on every DeviceChangeFlag value being below NumChangeFlags (18), or
                    // the increment throws IndexOutOfRangeException.
                    ++m_changeFlagCount[(int)DeviceChangeFlag.TxChannels];
                    RefreshTxChannels();
                }

                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.RxChannels)) != 0)
                {
                    ++m_changeFlagCount[(int)DeviceChangeFlag.RxChannels];
                    RefreshRxChannels();
                }

                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.TxLabels)) != 0)
                {
                    ++m_changeFlagCount[(int)DeviceChangeFlag.TxLabels];
                    RefreshTxNames();
                }

                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.TxFlows)) != 0)
                    ++m_changeFlagCount[(int)DeviceChangeFlag.TxFlows];

                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.RxFlows)) != 0)
                    ++m_changeFlagCount[(int)DeviceChangeFlag.RxFlows];                

                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.Properties)) != 0)
                {
                    ++m_changeFlagCount[(int)DeviceChangeFlag.Properties];
                    RefreshProperties();
                }
                
                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.DisplayGroups)) != 0)
                    ++m_changeFlagCount[(int)DeviceChangeFlag.DisplayGroups];
                
                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.Name)) != 0)
                {
                    ++m_changeFlagCount[(int)DeviceChangeFlag.Name];
                    TraceEvent(TraceEventType.Information, 0, "DR_DEVICE_CHANGE_FLAG_NAME {0}: {1}.", DebugName, ChangeFlagsToString((int)changeFlags));
                    m_names.Refresh();
                }

                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.State)) != 0)
                {
                    ++m_changeFlagCount[(int)DeviceChangeFlag.State];
                    // This runs after the channel, label and property refreshes above. If a
                    // notification carries both data and state flags, the caches are reloaded
                    // before UpdateState sees the new state.
                    RefreshDeviceStateFromDapi();
                }

                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.Stale)) != 0)
                {
                    ++m_changeFlagCount[(int)DeviceChangeFlag.Stale];
                    lock (m_dapiResourceIdLock)
                    {
                        if (m_dapiResourceId != IntPtr.Zero)
                            TraceEvent(TraceEventType.Verbose, 0, "DR_DEVICE_CHANGE_FLAG_STALE {0}: [{1}]", DebugName, StaleStateToString());
                    }
                }

                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.Status)) != 0)
                {
                    ++m_changeFlagCount[(int)DeviceChangeFlag.Status];
                    RefreshStatus();
                }

                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.Addresses)) != 0)
                    ++m_changeFlagCount[(int)DeviceChangeFlag.Addresses];

                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.RxFlowErrorFlags)) != 0)
                {
                    ++m_changeFlagCount[(int)DeviceChangeFlag.RxFlowErrorFlags];
                    TraceEvent(TraceEventType.Information, 0, "DR_DEVICE_CHANGE_FLAG_RXFLOW_ERROR_FLAGS {0}: {1}.", DebugName, ChangeFlagsToString((int)changeFlags));
                }
                
                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.RxFlowEarlyPackets)) != 0)
                    ++m_changeFlagCount[(int)DeviceChangeFlag.RxFlowEarlyPackets];
                
                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.RxFlowLatePackets)) != 0)
                    ++m_changeFlagCount[(int)DeviceChangeFlag.RxFlowLatePackets];
                
                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.RxFlowDroppedPackets)) != 0)
                    ++m_changeFlagCount[(int)DeviceChangeFlag.RxFlowDroppedPackets];
                
                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.RxFlowOutOfOrderPackets)) != 0)
                    ++m_changeFlagCount[(int)DeviceChangeFlag.RxFlowOutOfOrderPackets];
                
                if ((changeFlags & ChangeFlagBit(DeviceChangeFlag.RxFlowMaxLatency)) != 0)
                {
                    ++m_changeFlagCount[(int)DeviceChangeFlag.RxFlowMaxLatency];
                    // Only the receive properties are re-read for a max-latency change. The other
                    // RX flow packet counters are only counted.
                    m_rxProperties.Refresh();
                }
            }
        }

        /// <summary>
        /// Returns a reference to the request collection.  Used by the plugin but otherwise not visible externally.
        /// </summary>
        protected List<Request> GetRequestCollection()
        {
            return m_requests.Requests;
        }

        protected void SetState(DeviceState newState, object stateUpdateData)
        {
            TraceEvent(TraceEventType.Verbose, 0,
                "\"{0}\": SetState {1}", DebugName, newState);
            
            m_pendingStateQueue.Enqueue(new Tuple<DeviceState, object>(newState, stateUpdateData));
            
            // m_changingState is the re-entrancy guard for the drain loop below. If it stays set
            // after an exception from a state callback, later calls only enqueue and no further
            // state change is applied.
            if(!m_changingState)
            {
                m_changingState = true;

                // Drain the queue here so that a SetState call made from inside ExitState,
                // EnterState or HandleStateChanged is only queued and is applied after the current
                // transition finishes, in order. Transitions never nest. A state equal to the
                // current one is dropped without any callbacks.
                while (m_pendingStateQueue.Count > 0) 
                {
                    Tuple<DeviceState, object> stateUpdate = m_pendingStateQueue.Dequeue();
                    DeviceState newStateInner = stateUpdate.Item1;
                    Object stateUpdateDataInner = stateUpdate.Item2;

                    DeviceState oldState = m_state;
                    if (oldState != newStateInner)
                    {
                        ExitState(oldState, newStateInner, stateUpdateDataInner);
                        EnterState(oldState, newStateInner, stateUpdateDataInner);
                        // m_state is assigned only after both ExitState and EnterState have run.
                        // During those callbacks, State still reports the old state.
                        m_state = newStateInner;

                        // Runs after m_state is updated, so handlers that read State or
                        // CanCommunicate see the new state.
                        HandleStateChanged(oldState, newStateInner);
                    }
                }
                m_changingState = false;
            }
        }

        protected void SetState(DeviceState newState)
        {
            SetState(newState, null);
        }

        /// <summary>
        /// Handles when the state of the device changes.
        /// </summary>
        /// <param name="oldState">The old state.</param>
        /// <param name="newState">The new state.</param>
        protected virtual void HandleStateChanged(DeviceState oldState, DeviceState newState)
        {
            // The same four states define CanCommunicate. Keep this set in step with that property
            // so that the change notification matches what it reports.
            bool oldStateCanCommunicate = (oldState == DeviceState.RequestingQuery
                        || oldState == DeviceState.Resolved
                        || oldState == DeviceState.Querying
                        || oldState == DeviceState.Active);
            bool newStateCanCommunicate = (newState == DeviceState.RequestingQuery
                         || newState == DeviceState.Resolved
                         || newState == DeviceState.Querying
                         || newState == DeviceState.Active);

            if (oldStateCanCommunicate != newStateCanCommunicate)
                HandleCanCommunicateChanged();

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Handles when the device's ability to communicate changes.
        /// </summary>
        protected virtual void HandleCanCommunicateChanged()
        {
        }

        /// <summary>
        /// Handles when the device is renamed.
        /// </summary>
        /// <param name="oldName">The old name.</param>
        protected virtual void HandleRenamed(string oldName)
        {
        }

        /// <summary>
        /// Perform any actions necessary before the device is closed.
        /// </summary>
        protected virtual void PerformCloseActions()
        {
            // Cancel any pending requests.
            DropAllRequests();

            // Discard any component updates that haven't started.
            m_componentsToUpdate.Clear();

            // Invalidate data caches.
            m_names.Invalidate();
            // PerformCloseActions dereferences m_txProperties and m_rxProperties. Both must be
            // non-null by the time the device is closed while open.
            m_txProperties.Invalidate();
            m_rxProperties.Invalidate();
            InvalidateAllChannels();
        }

        protected unsafe void MarkComponentsToUpdateAsStale(BlankRequest request)
        {
            if (request == null)
            {
                TraceEvent(TraceEventType.Error, 0, "\"{0}\": " +
                    "MarkComponentsToUpdateAsStale: null request", DebugName);
                return;
            }

            // Batches are rejected until capabilities are established. The queued components are
            // left in place, so a later call can still mark them.
            if (!m_capabilitiesEstablished)
            {
                TraceEvent(TraceEventType.Warning, 0, "MarkComponentsForUpdateAsStale {0}: " +
                    "device's capabilities have not been queried.", DebugName);
                request.ProcessResponse(Result.AUD_ERR_INVALIDSTATE);
                return;
            }

            lock (m_dapiResourceIdLock)
            {
                dr_device* handle = (dr_device*)m_dapiResourceId.ToPointer();
                if (handle == null)
                {
                    TraceEvent(TraceEventType.Warning, 0, "MarkComponentsForUpdateAsStale {0}: " +
                        "device has been invalidated.", DebugName);
                    request.ProcessResponse(Result.AUD_ERR_INVALIDSTATE);
                    GC.KeepAlive(this);
                    return;
                }

                // Lock order here is m_dapiResourceIdLock, then m_componentsToUpdate. Any other
                // path that takes both locks should use the same order to avoid deadlock.
                lock(m_componentsToUpdate)
                {
                    // Mark the components that need to be updated as stale
                    foreach (KeyValuePair<DeviceComponentId, uint[]> component in m_componentsToUpdate)
                    {
                        DeviceComponentId deviceComponentId = component.Key;
                        uint[] indicesToRefresh = component.Value;
                        switch (deviceComponentId)
                        {
                            case DeviceComponentId.TxChannels:
                                // Mark the component stale
                                for (int i = 0; i < indicesToRefresh.Length; ++i)
                                {
                                    uint index = indicesToRefresh[i];
                                    // The stale call below runs for every index. Only the
                                    // diagnostic count is bounded by MaxComponentIndex.
                                    if (index < MaxComponentIndex)
                                        ++m_markComponentIndexStaleCount[(int)DeviceComponentId.TxChannels, index];
                                    TxChannelMarkStale(index);
                                }
                                TraceEvent(TraceEventType.Verbose, 0, "MarkComponentsForUpdateAsStale {0}: TxChannels {1}", DebugName, Module1.FormatIndexRanges(indicesToRefresh));
                                break;

                            case DeviceComponentId.RxChannels:
                                for (int i = 0; i < indicesToRefresh.Length; ++i)
                                {
                                    uint index = indicesToRefresh[i];
                                    if (index < MaxComponentIndex)
                                        ++m_markComponentIndexStaleCount[(int)DeviceComponentId.RxChannels, index];
                                    RxChannelMarkStale(index);
                                }
                                TraceEvent(TraceEventType.Verbose, 0, "MarkComponentsForUpdateAsStale {0}: RxChannels {1}", DebugName, Module1.FormatIndexRanges(indicesToRefresh));
                                break;

                            case DeviceComponentId.TxLabels:
                            case DeviceComponentId.TxFlows:
                            case DeviceComponentId.RxFlows:
                            case DeviceComponentId.Properties:
                                TraceEvent(TraceEventType.Verbose, 0, "MarkComponentsForUpdateAsStale {0}: {1}", DebugName, deviceComponentId);
                                // These components are marked as a whole, so any indices queued
                                // for them are ignored.
                                MarkEntireComponentAsStale(handle, deviceComponentId);
                                break;

                            default:
                                TraceEvent(TraceEventType.Error, 0, "MarkComponentsForUpdateAsStale {0}: unhandled component {1}.", DebugName, deviceComponentId);
                                break;
                        }
                    }

                    // Discard the components that need to be updated since we have finished marking
                    // them as stale.
                    m_componentsToUpdate.Clear();
                }
            }

            // Success is reported once all queued components have been marked stale and the queue
            // has been cleared. The re-read itself completes later.
            request.ProcessResponse(Result.AUD_SUCCESS);
            GC.KeepAlive(this);
        }

        #endregion Internal methods

        #region Request processing methods

        /// <summary>
        /// Close and ReleaseManagedResources both check for IntPtr.Zero under the lock before
        /// closing. This makes them idempotent, so calling them repeatedly is harmless.
        /// </summary>
        private unsafe void Close()
        {
            lock (m_dapiResourceIdLock)
            {
                if (m_dapiResourceId == IntPtr.Zero)
                    return;

                TraceEvent(TraceEventType.Verbose, 0, "Close {0}", DebugName);

                // Stop any outstanding requests.
                PerformCloseActions();

                // Close the Dante API device object.
                IntPtr dapiResourceId = m_dapiResourceId;
                // The pointer is closed before it is deregistered and zeroed. Until
                // m_dapiResourceId is cleared inside this lock, other locked readers cannot
                // observe the gap.
                Module1.dr_device_close((dr_device*)dapiResourceId.ToPointer());

                // Remove the device from the device object lookup.
                Instances.Deregister(m_dapiResourceId);

                m_dapiResourceId = IntPtr.Zero;
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Closes the device.
        /// </summary>
        /// <param name="request">Request to process as a response.</param>
        protected void Close(CloseRequest request)
        {
            if (request == null)
            {
                TraceEvent(TraceEventType.Error, 0, "Close: null request");
            }
            else
            {
                Close();
                request.ProcessResponse(Result.AUD_SUCCESS);
            }
        }

        /// <summary>
        /// Opens the device with the given browsed name.
        /// </summary>
        /// <param name="request">Request to process as a response.</param>
        protected void OpenRemote(OpenRemoteRequest request)
        {
            if (request == null)
            {
                TraceEvent(TraceEventType.Error, 0, "OpenRemote: null request");
            }
            else
            {
                UInt32 result = OpenRemote(request.BrowsedName, request.IsInManagedDomain);
                request.ProcessResponse((Result)result);
            }
        }

        /// <summary>
        /// Reopens the device using its <see cref="DeviceNameSet.BrowsedName">browsed name</see>.
        /// <para>Use this method when the device's current name was browsed on the network, but
        /// is not the desired name of the device. This name resolves the device, but if multiple
        /// versions of the device are present or if the device has been renamed, resolution issues may occur.
        /// It will stop any streams currently being received from this device, and restart any configured subscriptions.</para>
        /// </summary>
        /// <param name="request">Request to process as a response.</param>
        /// <remarks>Dante API request: dr_device_reopen_remote</remarks>
        protected void ReopenRemote(ReopenRemoteRequest request)
        {
            if (request == null)
            {
                TraceEvent(TraceEventType.Error, 0, "ReopenRemote: null request");
                return;
            }
        
            TraceEvent(TraceEventType.Verbose, 0, "ReopenRemote {0}", DebugName);
            string originalName = m_names.BrowsedName;

            lock (m_dapiResourceIdLock)
            {
                // Close the current handle so we can open it again.
                if (m_dapiResourceId != IntPtr.Zero)
                    Close();

                // The old handle is closed before OpenRemote under the same lock, so no reader
                // sees two handles. The rename check below compares against the browsed name
                // captured before closing.
                UInt32 result = OpenRemote(request.BrowsedName, request.IsInManagedDomain);

                // If we were able to reopen, handle a rename. Note that the device state
                // queried change flag will still occur, so all the channel and flow info
                // will be updated as well.
                if (result == (uint)Result.AUD_SUCCESS && !string.IsNullOrEmpty(originalName))
                {
                    if (!request.BrowsedName.Equals(originalName))
                        HandleRenamed(originalName);
                }

                request.ProcessResponse((Result)result);
            }
        }

        /// <summary>
        /// Renames the device on the network and opens it again under its new name.
        /// </summary>
        /// <param name="request">Request to process as a response.</param>
        /// <remarks>Dante API request: dr_device_close_rename, which closes the device's handle</remarks>
        protected unsafe void RenameRemote(RenameRemoteRequest request)
        {
            if (request == null)
            {
                TraceEvent(TraceEventType.Error, 0, "RenameRemote: null request");
                return;
            }

            TraceEvent(TraceEventType.Verbose, 0, "RenameRemote {0}", DebugName);
            string originalName = m_names.BrowsedName;

            lock (m_dapiResourceIdLock)
            {
                uint result = (uint)Result.AUD_ERR_INVALIDSTATE;
                if (m_dapiResourceId != IntPtr.Zero)
                {
                    PerformCloseActions();
                    using (var marshalContext = new msclr.interop.marshal_context())
                    {
                        result = Module1.dr_device_close_rename(GetHandle(), marshalContext.marshal_as(request.Name));
                    }

                    // The Dante API has closed the handle, renamed or not.
                    Instances.Deregister(m_dapiResourceId);
                    m_dapiResourceId = IntPtr.Zero;
                }

                if (result == (uint)Result.AUD_SUCCESS)
                {
                    result = OpenRemote(request.Name, request.IsInManagedDomain);
                    if (result == (uint)Result.AUD_SUCCESS && !request.Name.Equals(originalName))
                        HandleRenamed(originalName);
                }

                request.ProcessResponse((Result)result);
            }
        }

        /// <summary>
        /// The handles of the device's transmit channels, as the Dante API lists them; null while
        /// it lists none (the device is closed or not queried).
        /// </summary>
        protected unsafe IntPtr[] GetTxChannelHandles()
        {
            lock (m_dapiResourceIdLock)
            {
                ushort count = 0;
                dr_txchannel** channels = null;
                if (m_dapiResourceId == IntPtr.Zero || Module1.dr_device_get_txchannels(GetHandle(), &count, &channels) != (uint)Result.AUD_SUCCESS)
                    return null;

                var handles = new IntPtr[count];
                for (int i = 0; i < count; ++i)
                    handles[i] = new IntPtr(channels[i]);
                GC.KeepAlive(this);
                return handles;
            }
        }

        /// <summary>
        /// The handles of the device's receive channels, as the Dante API lists them; null while
        /// it lists none (the device is closed or not queried).
        /// </summary>
        protected unsafe IntPtr[] GetRxChannelHandles()
        {
            lock (m_dapiResourceIdLock)
            {
                ushort count = 0;
                dr_rxchannel** channels = null;
                if (m_dapiResourceId == IntPtr.Zero || Module1.dr_device_get_rxchannels(GetHandle(), &count, &channels) != (uint)Result.AUD_SUCCESS)
                    return null;

                var handles = new IntPtr[count];
                for (int i = 0; i < count; ++i)
                    handles[i] = new IntPtr(channels[i]);
                GC.KeepAlive(this);
                return handles;
            }
        }

        /// <summary>
        /// Sets the subscriptions of the batch's receive channels (a blank one clears a channel's) in one
        /// Dante API call, and answers the request with its result.
        /// </summary>
        protected unsafe void SetSubscriptions(BatchDanteSubscriptionRequest request)
        {
            if (request == null)
            {
                TraceEvent(TraceEventType.Error, 0, "SetSubscriptions: null request");
                return;
            }

            lock (m_dapiResourceIdLock)
            {
                uint result = (uint)Result.AUD_ERR_INVALIDSTATE;
                if (m_dapiResourceId != IntPtr.Zero)
                {
                    var subscriptions = request.SubscriptionsByRxChannel;
                    var batch = (dr_batch_subscription*)request.AllocateResources(subscriptions.Count).ToPointer();
                    int index = 0;
                    foreach (var pair in subscriptions)
                    {
                        batch[index].rxchannel = pair.Key.DanteId;
                        CopyName(pair.Value.ChannelNameChars, batch[index].channel);
                        CopyName(pair.Value.DeviceNameChars, batch[index].device);
                        index++;
                    }
                    result = Module1.dr_device_set_subscriptions(GetHandle(), (ushort)subscriptions.Count, batch);
                }
                GC.KeepAlive(this);
                request.ProcessResponse(result);
            }
        }

        /// <summary>
        /// Copies a name into a 32-byte field of a batch entry, cut to 31 characters and ended; none gives "".
        /// </summary>
        private static unsafe void CopyName(sbyte* name, sbyte* field)
        {
            int length = 0;
            while (name != null && length < 31 && name[length] != 0)
            {
                field[length] = name[length];
                length++;
            }
            field[length] = 0;
        }

        /// <summary>
        /// Cancels an outstanding routing API request.
        /// </summary>
        /// <param name="request">request to cancel.</param>
        /// <param name="isTimeOut">true if request timed out before being cancelled, false otherwise.</param>
        /// <remarks>Processes the request with either an <see cref="Result.PRIRORA_ERR_CANCELLED_TIMEDOUT"/> if it
        /// timed out, and <see cref="Result.PRIRORA_ERR_CANCELLED"/> otherwise.</remarks>
        /// <remarks>Dante API request: dr_device_responder_cancel</remarks>
        protected unsafe void CancelRequest(Request request, [MarshalAs(UnmanagedType.U1)] bool isTimeOut)
        {
            TraceEvent(TraceEventType.Verbose, 0, "CancelRequest {0}: cancelling {1}.", DebugName, request);

            lock (m_dapiResourceIdLock)
            {
                // The nested lock order is m_dapiResourceIdLock, then m_requests. DropAllRequests
                // holds m_requests and calls this method, which then takes m_dapiResourceIdLock,
                // which is the opposite order.
                lock (m_requests)
                {
                    dr_device* handle = (dr_device*)m_dapiResourceId.ToPointer();

                    // Cancel the request with the DAPI, if the request is still active (if we've
                    // already received a response, this step would fail with invalid request,
                    // as the API request id would be invalid).
                    if (handle != null && 0 != Module1.dr_device_is_request_active(handle, request.Id))
                    {
                        uint cancelResult = Module1.dr_device_cancel_request(handle, request.Id);
                        if (cancelResult != (uint)Result.AUD_SUCCESS)
                        {
                            TraceEvent(TraceEventType.Error, 0, "CancelRequest {0}: failed to cancel active request {1}: {2}.", DebugName, request, Module1.ResultToString((Result)cancelResult));
                        }
                    }

                    // The request is always removed and answered, even when the native cancel
                    // fails or the device has no handle.
                    m_requests.Remove(request);

                    // A timeout is reported as PRIRORA_ERR_CANCELLED_TIMEDOUT and an explicit cancel as
                    // PRIRORA_ERR_CANCELLED.
                    Result processReturn = isTimeOut ? Result.PRIRORA_ERR_CANCELLED_TIMEDOUT : Result.PRIRORA_ERR_CANCELLED;
                    request.ProcessResponse(processReturn);
                } // end lock
            } // end lock

            GC.KeepAlive(this);
        }
        #endregion Request processing methods

        #region Private methods

        /// <summary>
        /// Gets the Dante API device pointer for this device.
        /// </summary>
        /// <returns>The Dante API device pointer.</returns>
        /// <exception cref="ObjectDisposedException">The device has been closed.</exception>
        private unsafe dr_device* GetHandle()
        {
            // Callers must hold m_dapiResourceIdLock. This throws ObjectDisposedException rather
            // than returning a null pointer after close.
            dr_device* handle = (dr_device*)m_dapiResourceId.ToPointer();
            if (handle == null)
                throw new ObjectDisposedException("Routing device");
            return handle;
        }

        /// <summary>
        /// Closes the Dante API device and removes it from the device registry.
        /// </summary>
        private unsafe void ReleaseManagedResources()
        {
            lock (m_dapiResourceIdLock)
            {
                if (m_dapiResourceId == IntPtr.Zero)
                    return;
                IntPtr dapiResourceId = m_dapiResourceId;
                Module1.dr_device_close((dr_device*)dapiResourceId.ToPointer());
                Instances.Deregister(m_dapiResourceId);
                m_dapiResourceId = IntPtr.Zero;
            }

            GC.KeepAlive(this);
        }

        private unsafe void MarkEntireComponentAsStale(dr_device* handle, DeviceComponentId deviceComponentId)
        {
            // A component that the native layer already reports as stale is not marked again. It
            // is counted as still stale instead, so the two counters separate new marks from
            // repeats.
            if (0 != Module1.dr_device_is_component_stale(handle, (dr_device_component_t)deviceComponentId))
            {
                TraceEvent(TraceEventType.Verbose, 0, 
                    "MarkEntireComponentAsStale {0}: {1} is still stale.", DebugName, deviceComponentId);
                ++m_componentStillStaleCount[(int)deviceComponentId];
            }
            else
            {
                TraceEvent(TraceEventType.Verbose, 0, 
                    "MarkEntireComponentAsStale {0}: marking {1} stale.", DebugName, deviceComponentId);

                ++m_markComponentStaleCount[(int)deviceComponentId];
                Module1.dr_device_mark_component_stale(handle, (dr_device_component_t)deviceComponentId);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Internally updates the device state to match that reported by the DAPI.
        /// Will cause callback to UpdateState if the state is different from current one.
        /// </summary>
        private unsafe void RefreshDeviceStateFromDapi()
        {
            lock (m_dapiResourceIdLock)
            {
                if (m_dapiResourceId == IntPtr.Zero)
                {
                    TraceEvent(TraceEventType.Error, 0, "\"{0}\": Cannot get device state when closed", DebugName);
                }
                else
                {
                    dr_device* handle = GetHandle();

                    // The reason passed is 0, and the native state value is cast directly to
                    // DeviceState. This requires the two enumerations to share numeric values.
                    UpdateState(0, (DeviceState)Module1.dr_device_get_state(handle));

                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Device status flags that mark a device as unlicensed or in lockdown.
        /// </summary>
        private const uint UnlicensedStatusFlag = 2;
        private const uint LockdownStatusFlag = 4;

        /// <summary>
        /// Re-reads whether the device is unlicensed or in lockdown.
        /// </summary>
        private unsafe void RefreshStatus()
        {
            uint statusFlags = 0;
            uint result = Module1.dr_device_get_status_flags(GetHandle(), &statusFlags);
            if (result != (uint)Result.AUD_SUCCESS)
            {
                TraceEvent(TraceEventType.Warning, 0, "RefreshStatus {0}: failed with {1}.", DebugName, Module1.ResultToString((Result)result));
                GC.KeepAlive(this);
                return;
            }

            m_unlicensed = (statusFlags & UnlicensedStatusFlag) != 0;
            m_inLockdown = (statusFlags & LockdownStatusFlag) != 0;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Opens the device with the given browsed name on the configured network interfaces and
        /// registers it under its new Dante API resource ID.
        /// </summary>
        /// <returns>The Dante API result.</returns>
        private unsafe uint OpenRemote(string browsedName, bool isInManagedDomain)
        {
            lock (m_dapiResourceIdLock)
            {
                TraceEvent(TraceEventType.Verbose, 0, "OpenRemote {0}", browsedName);
                ++m_openAttemptsCount;

                uint result;
                using (var marshalContext = new msclr.interop.marshal_context())
                {
                    dr_device_open* config = Module1.dr_device_open_config_new(marshalContext.marshal_as(browsedName));
                    ManagerInterface[] networkInterfaces = FetchConfiguredNetworkInterfaces();
                    // The configured interfaces come in network order: primary first, then secondary.
                    if (networkInterfaces != null)
                    {
                        for (uint i = 0; i < networkInterfaces.Length; ++i)
                        {
                            fixed (char* interfaceName = networkInterfaces[i].Name)
                            {
                                Module1.dr_device_open_config_enable_interface_by_name(config, i, interfaceName);
                            }
                        }
                    }

                    dr_device* handle = null;
                    result = Module1.dr_device_open_with_config(m_devices.GetDevicesHandle(), config, &handle);
                    Module1.dr_device_open_config_free(config);

                    if (result == (uint)Result.AUD_SUCCESS)
                    {
                        m_dapiResourceId = new IntPtr(handle);
                        Instances.Register(m_dapiResourceId, this);
                        m_resolvedInManagedDomain = isInManagedDomain;
                        m_names = new DeviceNameSet(m_dapiResourceId, browsedName);
                        m_txProperties = new DeviceTxProperties(m_dapiResourceId);
                        m_rxProperties = new DeviceRxProperties(m_dapiResourceId);
                    }
                    else
                    {
                        TraceEvent(TraceEventType.Warning, 0, "OpenRemote {0}: failed with {1}.", browsedName, Module1.ResultToString((Result)result));
                    }
                }

                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Completes the tracked request with this Dante API request ID. Responses for IDs not
        /// tracked are traced and dropped.
        /// </summary>
        internal unsafe void HandleRequestResponse(void* requestId, uint result)
        {
            lock (m_requests)
            {
                Request request = m_requests.GetById(requestId);
                if (request == null)
                {
                    TraceEvent(TraceEventType.Warning, 0, "HandleRequestResponse {0}: no request for the response ({1}).", DebugName, Module1.ResultToString((Result)result));
                    return;
                }

                m_requests.Remove(request);
                request.ProcessResponse(result);
            }
        }

        private void DropAllRequests()
        {
            lock (m_requests)
            {
                // CancelRequest removes entries from m_requests while this loop runs. The loop
                // depends on All returning a separate list rather than the live collection.
                foreach (Request request in m_requests.All)
                    CancelRequest(request, false);
            }
        }

        private void RefreshProperties()
        {
            m_names.Refresh();
            m_txProperties.Refresh();
            m_rxProperties.Refresh();
        }

        #endregion Private methods

        #region IDisposable Members

        /// <summary>
        /// Releases the device. When disposing, all requests are dropped and managed references
        /// are released; otherwise only the Dante API device is closed.
        /// </summary>
        /// <param name="disposing"><c>true</c> when called from <see cref="Dispose()"/>.</param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                PerformDispose();
            }
            else
            {
                // The finalizer path only closes the native handle. Managed members may already
                // have been finalized, so no requests or caches are touched.
                ReleaseManagedResources();
            }
        }

        /// <summary>
        /// Closes the device and releases all requests that have been issued to it.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // The finalizer is suppressed only after Dispose(true) completes. If disposal throws,
            // the finalizer still closes the handle.
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Members
    }
}
