using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SolteRen.Routing
{
    /// <summary>
    /// This object is used to connect to a particular physical device on the network.
    /// </summary>
    public abstract unsafe partial class Device : IDisposable
    {
        /// <summary>
        /// Collection of all devices
        /// </summary>
        internal static DevicesCollection Instances;

        /// <summary>
        /// The time not set
        /// </summary>
        internal static DateTime TimeNotSet;

        /// <summary>
        /// The change flag node
        /// </summary>
        private static Dictionary<int, string> s_changeFlagNames;

        /// <summary>
        /// The shared trace source for writing in SolteRen.Routing.Device.
        /// </summary>
        private static TraceSource s_traceSource;

        /// <summary>
        /// The verbose trace filter shared by all devices.
        /// </summary>
        private static string s_verboseTraceFilter;

        /// <summary>
        /// DAPI Resource Id reference.
        /// </summary>
        private IntPtr m_dapiResourceId;

        /// <summary>
        /// DAPI Resource Id lock.
        /// </summary>
        private object m_dapiResourceIdLock;

        /// <summary>
        /// The owner of this device.
        /// </summary>
        private Devices m_devices;

        /// <summary>
        /// The interface indices.
        /// </summary>
        private int[] m_osInterfaceIndices;

        /// <summary>
        /// Whether the device has been resolved within mixed mode.
        /// </summary>
        private bool m_resolvedInManagedDomain;

        /// <summary>
        /// The maximum number of requests each device allows at any time.
        /// </summary>
        private ushort PerDeviceRequestLimit;

        /// <summary>
        /// The request collection.
        /// </summary>
        private RequestCollection<Request> m_requests;

        /// <summary>
        /// The components to update.
        /// </summary>
        private Dictionary<DeviceComponentId, uint[]> m_componentsToUpdate;

        /// <summary>
        /// The open attemps count.
        /// </summary>
        private uint m_openAttemptsCount;

        /// <summary>
        /// The device state.
        /// </summary>
        private DeviceState m_state;

        /// <summary>
        /// Whether capabilities have been established since it was opened or has it been reset to its original state.
        /// </summary>
        private bool m_capabilitiesEstablished;

        /// <summary>
        /// When the capabilities were established.
        /// </summary>
        private DateTime m_capabilitiesEstablishedTime;

        /// <summary>
        /// The name set.
        /// </summary>
        private DeviceNameSet m_names;

        /// <summary>
        /// Transmission properties.
        /// </summary>
        private DeviceTxProperties m_txProperties;

        /// <summary>
        /// Receiving properties.
        /// </summary>
        private DeviceRxProperties m_rxProperties;

        /// <summary>
        /// Whether we are unlicensed.
        /// </summary>
        private bool m_unlicensed;

        /// <summary>
        /// Whether we are in lockdown mode.
        /// </summary>
        private bool m_inLockdown;

        /// <summary>
        /// The sdp sources by flow identifier
        /// </summary>
        private Dictionary<string, ushort> m_sdpFlowIdsBySdpGuid;

        /// <summary>
        /// Event storage counts for change flags
        /// </summary>
        private uint[] m_changeFlagCount;

        /// <summary>
        /// Event storage counts for components still stale.
        /// </summary>
        private uint[] m_componentStillStaleCount;

        /// <summary>
        /// Event storage counts for components
        /// </summary>
        private uint[] m_componentUpdatedCount;

        /// <summary>
        /// Event storage counts for mark component indices.
        /// </summary>
        private uint[,] m_markComponentIndexStaleCount;

        /// <summary>
        /// Event storage counts for mark components stale.
        /// </summary>
        private uint[] m_markComponentStaleCount;

        /// <summary>
        /// Event storage counts for update component indices.
        /// </summary>
        private uint[,] m_updateComponentIndexCount;

        /// <summary>
        /// Event storage counts for update all components.
        /// </summary>
        private uint[] m_updateComponentCount;

        /// <summary>
        /// The maximum component index tracked by the diagnostic counts.
        /// </summary>
        public static uint MaxComponentIndex;

        /// <summary>
        /// Refreshes the TX channels.
        /// </summary>
        protected abstract void RefreshTxChannels();

        /// <summary>
        /// Refreshes the RX channels.
        /// </summary>
        protected abstract void RefreshRxChannels();

        /// <summary>
        /// Refreshes the TX names.
        /// </summary>
        protected abstract void RefreshTxNames();

        /// <summary>
        /// Marks a TX channel as stale.
        /// </summary>
        /// <param name="index">The channel index.</param>
        protected abstract void TxChannelMarkStale(uint index);

        /// <summary>
        /// Marks an RX channel as stale.
        /// </summary>
        /// <param name="index">The channel index.</param>
        protected abstract void RxChannelMarkStale(uint index);

        /// <summary>
        /// Invalidates all channels.
        /// </summary>
        protected abstract void InvalidateAllChannels();

        /// <summary>
        /// Writes a trace event.
        /// </summary>
        /// <param name="level">The event level.</param>
        /// <param name="id">The event identifier.</param>
        /// <param name="format">The format string.</param>
        /// <param name="args">The format arguments.</param>
        protected abstract void TraceEvent(Enum level, int id, string format, params object[] args);

        /// <summary>
        /// Requests a query of the device capabilities.
        /// </summary>
        protected abstract void RequestQueryCapabilities();

        /// <summary>
        /// Requests an update of a stale component.
        /// </summary>
        /// <param name="deviceComponentId">The device component identifier.</param>
        protected abstract void RequestUpdateStaleComponent(DeviceComponentId deviceComponentId);

        /// <summary>
        /// Initializes static members of the <see cref="Device"/> class.
        /// </summary>
        static Device()
        {
            // Devices are keyed by native handle, compared by value through the IntPtr comparer.
            Instances = new DevicesCollection(IntPtrEqualityComparer.Instance);
            TimeNotSet = DateTime.MinValue;
            MaxComponentIndex = 512;

            // Keys are single bits that mirror the masks tested in HandleChanged;
            // ChangeFlagsToString joins the names in insertion order.
            s_changeFlagNames = new Dictionary<int, string>
            {
                {
                    1,
                    "TX Channels"
                },
                {
                    2,
                    "RX Channels"
                },
                {
                    4,
                    "TX Labels"
                },
                {
                    8,
                    "TX Flows"
                },
                {
                    16,
                    "RX Flows"
                },
                {
                    32,
                    "Properties"
                },
                {
                    128,
                    "Name"
                },
                {
                    256,
                    "State"
                },
                {
                    512,
                    "Stale"
                },
                {
                    1024,
                    "Status"
                },
                {
                    2048,
                    "Addresses"
                },
                {
                    4096,
                    "RX Flow Error Flags"
                },
                {
                    8192,
                    "RX Flow Early Packets"
                },
                {
                    16384,
                    "RX Flow Late Packets"
                },
                {
                    32768,
                    "RX Flow Dropped Packets"
                },
                {
                    65536,
                    "RX Flow Out Of Order Packets"
                },
                {
                    131072,
                    "RX Flow Max Latency"
                }
            };

            s_verboseTraceFilter = string.Empty;
        }

        /// <summary>
        /// Changes the flags to a string.
        /// </summary>
        /// <param name="changeFlags">The flags.</param>
        /// <returns>The string</returns>
        private string ChangeFlagsToString(int changeFlags)
        {
            // Tracks whether a name has been written yet, so separators go only between names; for
            // example 0x3 gives "TX Channels, RX Channels".
            var flag = false;
            var stringBuilder = new StringBuilder();
            flag = false;

            foreach (var keyValuePair in s_changeFlagNames)
            {
                if ((keyValuePair.Key & changeFlags) != 0)
                {
                    if (flag)
                    {
                        stringBuilder.Append(", ");
                    }
                    else
                    {
                        flag = true;
                    }

                    stringBuilder.Append(keyValuePair.Value);
                }
            }

            if (flag)
            {
                return stringBuilder.ToString();
            }

            // No known bit set, including a value of zero, produces "none".
            return "none";
        }

        /// <summary>
        /// Gets all open devices.
        /// </summary>
        /// <returns>Collection of all devices.</returns>
        public static IEnumerable<Device> GetAllOpenDevices()
        {
            return Instances.All;
        }

        /// <summary>
        /// Gets the number of open devices.
        /// </summary>
        /// <returns>
        /// The open device count.
        /// </returns>
        public static int GetOpenDeviceCount()
        {
            return Instances.Count;
        }

        /// <summary>
        /// Gets the device by handle.
        /// </summary>
        /// <param name="dapiResourceId">The device handle.</param>
        /// <returns>A device object if a matching handle was found</returns>
        public static Device GetByHandle(IntPtr dapiResourceId)
        {
            return Instances.Get(dapiResourceId);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Device"/> class.
        /// </summary>
        /// <param name="osInterfaceIndices">The interface indices.</param>
        /// <param name="devices">The owner of this device.</param>
        protected Device(int[] osInterfaceIndices, Devices devices)
        {
            m_dapiResourceId = IntPtr.Zero;
            m_dapiResourceIdLock = new object();
            m_devices = devices;
            m_osInterfaceIndices = osInterfaceIndices;
            // At most four requests are in flight per device; HasRequestSpace compares against
            // this.
            PerDeviceRequestLimit = 4;
            m_requests = new RequestCollection<Request>();
            m_componentsToUpdate = new Dictionary<DeviceComponentId, uint[]>();
            m_openAttemptsCount = 0U;
            m_state = DeviceState.Closed;
            m_capabilitiesEstablished = false;
            m_capabilitiesEstablishedTime = TimeNotSet;
            // The placeholder name set keeps DebugName usable before the device is opened; CleanUp
            // later sets it to null, after which DebugName reports an invalid device.
            m_names = new DeviceNameSet(IntPtr.Zero, string.Empty);
            m_txProperties = null;
            m_rxProperties = null;
            m_unlicensed = false;
            m_inLockdown = false;
            m_sdpFlowIdsBySdpGuid = new Dictionary<string, ushort>();
            // Seven slots, one per component id from 0 to 6, the range UpdateStaleComponents
            // walks.
            m_updateComponentCount = new uint[7];
            // MaxComponentIndex is read here, so changing it later affects only devices created
            // afterwards, and the bound checks against it would then disagree with older tables.
            m_updateComponentIndexCount = new uint[7, (int)MaxComponentIndex];
            m_componentStillStaleCount = new uint[7];
            m_markComponentStaleCount = new uint[7];
            m_markComponentIndexStaleCount = new uint[7, (int)MaxComponentIndex];
            m_componentUpdatedCount = new uint[7];
            // Indexed by DeviceChangeFlag, so that enum's values must stay below 18.
            m_changeFlagCount = new uint[18];
        }

        /// <summary>
        /// Sets the trace.
        /// </summary>
        /// <param name="traceSource">The trace source.</param>
        protected static void SetTrace(TraceSource traceSource)
        {
            s_traceSource = traceSource;
        }

        /// <summary>
        /// Gets the device collection.
        /// </summary>
        /// <returns>The devices</returns>
        protected static Dictionary<IntPtr, Device>.ValueCollection GetDeviceCollection()
        {
            return Instances.ValueCollection;
        }

        /// <summary>
        /// Clears all managed objects from memory.
        /// </summary>
        private void CleanUp()
        {
            // Close takes the same lock again; a thread can re-enter a lock it already holds, so
            // this does not deadlock.
            lock (m_dapiResourceIdLock)
            {
                if (m_dapiResourceId != IntPtr.Zero)
                {
                    Close();
                }

                // Cleared after Close, because Close still uses the names and properties to
                // invalidate them.
                m_names = null;
                m_txProperties = null;
                m_rxProperties = null;
                m_devices = null;
            }
        }

        /// <summary>
        /// Gets the trace source.
        /// </summary>
        /// <value>
        /// The trace.
        /// </value>
        internal static TraceSource Trace
        {
            get
            {
                return s_traceSource;
            }
        }

        /// <summary>
        /// Gets the <see cref="Device"/> resource Id.
        /// </summary>
        /// <returns>The Device Id</returns>
        public IntPtr GetResourceId()
        {
            return m_dapiResourceId;
        }

        /// <summary>
        /// Determines whether this instance has space for more requests.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the device can request more; otherwise, <c>false</c>.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasRequestSpace()
        {
            // The count is read without taking the request lock, so the answer can be out of date
            // by the time it is used.
            return (m_requests.Count < PerDeviceRequestLimit);
        }

        /// <summary>
        /// Gets a copy of the current requests.
        /// </summary>
        /// <returns>The list of all current requests</returns>
        public List<Request> GetAllActiveRequests()
        {
            return m_requests.All;
        }

        /// <summary>
        /// Gets a value indicating whether this device is open.
        /// </summary>
        public bool IsOpen
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_dapiResourceId != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Gets the device handle.
        /// </summary>
        /// <value>
        /// The device handle.
        /// </value>
        public IntPtr DapiResourceId
        {
            get
            {
                return m_dapiResourceId;
            }
        }

        /// <summary>
        /// Determines whether the device has been resolved in the managed Domain.
        /// </summary>
        /// <value>
        /// <c>true</c> if [resolved in managed domain]; otherwise, <c>false</c>.
        /// </value>
        public bool ResolvedInManagedDomain
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_resolvedInManagedDomain;
            }
        }

        /// <summary>
        /// Gets the device open attempts count.
        /// </summary>
        /// <value>
        /// The open attempts count.
        /// </value>
        public uint OpenAttemptsCount
        {
            get
            {
                return m_openAttemptsCount;
            }
        }

        /// <summary>
        /// Determines whether the device has queried capabilities.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the capabilities have been queried; otherwise, <c>false</c>.
        /// </value>
        public bool CapabilitiesQueried
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_capabilitiesEstablished;
            }
        }

        /// <summary>
        /// Gets the time when the capabilities where queried.
        /// </summary>
        /// <value>
        /// The capabilities established time.
        /// </value>
        public DateTime CapabilitiesEstablishedTime
        {
            get
            {
                return m_capabilitiesEstablishedTime;
            }
        }

        /// <summary>
        /// Gets the name set for this device.
        /// </summary>
        /// <value>
        /// The name set.
        /// </value>
        public DeviceNameSet Names
        {
            get
            {
                return m_names;
            }
        }

        /// <summary>
        /// Gets the number of RX channels on the device.
        /// </summary>
        /// <value>
        /// The receive channel count.
        /// </value>
        public ushort RxChannelCount
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    // A closed device, or one that is not yet Active, reports zero channels
                    // instead of calling the native layer.
                    if (m_dapiResourceId == IntPtr.Zero)
                    {
                        return 0;
                    }

                    if (m_state != DeviceState.Active)
                    {
                        return 0;
                    }

                    // A non-zero IntPtr cannot turn into a null pointer, so this check guards only
                    // the cast.
                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    if (handle == null)
                    {
                        throw new ObjectDisposedException("Routing device");
                    }

                    var count = Module1.dr_device_num_rxchannels(handle);
                    return count;
                }
            }
        }

        /// <summary>
        /// Gets the number of TX channels on the device.
        /// </summary>
        /// <value>
        /// The transmission channel count.
        /// </value>
        public ushort TxChannelCount
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    if (m_dapiResourceId == IntPtr.Zero)
                    {
                        return 0;
                    }

                    if (m_state != DeviceState.Active)
                    {
                        return 0;
                    }

                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    if (handle == null)
                    {
                        throw new ObjectDisposedException("Routing device");
                    }

                    var count = Module1.dr_device_num_txchannels(handle);
                    return count;
                }
            }
        }

        /// <summary>
        /// Gets the TX properties.
        /// </summary>
        /// <value>
        /// The TX properties.
        /// </value>
        public DeviceTxProperties TxProperties
        {
            get
            {
                return m_txProperties;
            }
        }

        /// <summary>
        /// Gets the RX properties.
        /// </summary>
        /// <value>
        /// The receive properties.
        /// </value>
        public DeviceRxProperties RxProperties
        {
            get
            {
                return m_rxProperties;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Device"/> is unlicensed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if unlicensed; otherwise, <c>false</c>.
        /// </value>
        public bool Unlicensed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_unlicensed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [in lockdown].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [in lockdown]; otherwise, <c>false</c>.
        /// </value>
        public bool InLockdown
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_inLockdown;
            }
        }

        /// <summary>
        /// Gets a value indicating whether loopback is supported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if supports loopback; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsLoopback
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    if (m_dapiResourceId == IntPtr.Zero)
                    {
                        return false;
                    }

                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    if (handle == null)
                    {
                        throw new ObjectDisposedException("Routing device");
                    }

                    // Only a native result of exactly 1 counts as true; any other non-zero value
                    // reads as false.
                    var flag = (byte)(Module1.dr_device_has_network_loopback(handle) == 1U ? 1 : 0);
                    return flag != 0;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether loopback is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [loopback is enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool LoopbackIsEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    if (m_dapiResourceId == IntPtr.Zero)
                    {
                        return false;
                    }

                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    if (handle == null)
                    {
                        throw new ObjectDisposedException("Routing device");
                    }

                    var flag = (byte)(Module1.dr_device_get_network_loopback(handle) == 1U ? 1 : 0);
                    return flag != 0;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [supports RTP].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [supports RTP]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsRtp
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    if (m_dapiResourceId == IntPtr.Zero)
                    {
                        return false;
                    }

                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    if (handle == null)
                    {
                        throw new ObjectDisposedException("Routing device");
                    }

                    var flag = (byte)(Module1.dr_device_is_rtp_supported(handle) == 1U ? 1 : 0);
                    return flag != 0;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether RTP is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if RTP is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool RtpIsEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    if (m_dapiResourceId == IntPtr.Zero)
                    {
                        return false;
                    }

                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    if (handle == null)
                    {
                        throw new ObjectDisposedException("Routing device");
                    }

                    var flag = (byte)(Module1.dr_device_is_rtp_enabled(handle) == 1U ? 1 : 0);
                    return flag != 0;
                }
            }
        }

        /// <summary>
        /// Gets the clock subdomain name.
        /// </summary>
        /// <value>
        /// The name of the clock sub-domain.
        /// </value>
        public string ClockSubDomainName
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    if (m_dapiResourceId == IntPtr.Zero)
                    {
                        return null;
                    }

                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    if (handle == null)
                    {
                        throw new ObjectDisposedException("Routing device");
                    }

                    // A null native string is returned as empty, while a closed device returns
                    // null, so callers can tell the two apart.
                    var subDomain = Module1.dr_device_get_clock_subdomain_name(handle);

                    if (subDomain == null)
                    {
                        return string.Empty;
                    }

                    var result = new string(subDomain);
                    return result;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can communicate.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can communicate; otherwise, <c>false</c>.
        /// </value>
        public bool CanCommunicate
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // This is read without the resource lock, so the value can change right after it
                // is returned.
                if (!(m_dapiResourceId != IntPtr.Zero))
                {
                    return false;
                }

                DeviceState state;
                state = m_state;
                bool result;

                switch (state)
                {
                    case DeviceState.Resolved:
                    case DeviceState.Querying:
                    case DeviceState.Active:
                        result = true;
                        break;
                    case DeviceState.Deleting:
                    case DeviceState.Error:
                    case DeviceState.Resolving:
                        result = false;
                        break;
                    default:
                        result = false;
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the <see cref="Device"/> state.
        /// </summary>
        /// <value>
        /// The device state.
        /// </value>
        public DeviceState State
        {
            get
            {
                return m_state;
            }
        }

        /// <summary>
        /// Gets the interface count.
        /// </summary>
        /// <value>
        /// The interface count.
        /// </value>
        public ushort InterfaceCount
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    if (m_dapiResourceId == IntPtr.Zero)
                    {
                        return 0;
                    }

                    if (m_state != DeviceState.Active)
                    {
                        return 0;
                    }

                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    if (handle == null)
                    {
                        throw new ObjectDisposedException("Routing device");
                    }

                    var count = Module1.dr_device_num_interfaces(handle);
                    return count;
                }
            }
        }

        /// <summary>
        /// Adds a component to update batch.
        /// </summary>
        /// <param name="deviceComponentId">The device component identifier.</param>
        /// <param name="indicesToRefresh">The indices.</param>
        public void AddComponentToUpdateBatch(DeviceComponentId deviceComponentId, uint[] indicesToRefresh)
        {
            // Records requested indices for a component; a repeated index for the same component
            // is merged rather than duplicated, while a new component simply takes the given
            // array.
            int index1;
            TraceEvent(TraceEventType.Verbose, 0, "AddComponentToUpdateBatch {0}: Adding component {1} to update", new object[]
            {
                DebugName,
                deviceComponentId
            });
            // The component id is used directly as an array index; values outside 0 to 6 throw
            // IndexOutOfRangeException. A null array throws at the loop below, after this counter
            // has already been bumped.
            ++m_updateComponentCount[(int)deviceComponentId];

            for (index1 = 0; index1 < indicesToRefresh.Length; ++index1)
            {
                var indicesToRefresh1 = indicesToRefresh[index1];

                // Indices of 512 or more are still queued but are not counted, because the counter
                // table has only MaxComponentIndex columns.
                if (indicesToRefresh1 < MaxComponentIndex)
                {
                    ++m_updateComponentIndexCount[(int)deviceComponentId, (int)indicesToRefresh1];
                }
            }

            lock (m_componentsToUpdate)
            {
                // When the component is new, the caller's array is stored by reference, so later
                // changes by the caller show up in the batch.
                var numArray = indicesToRefresh;

                if (m_componentsToUpdate.ContainsKey(deviceComponentId))
                {
                    // Merging keeps the existing order and appends only unseen indices; for
                    // example [3,5] merged with [5,7] gives [3,5,7]. Duplicates inside the first
                    // array stored are not removed.
                    var uintList = new List<uint>(m_componentsToUpdate[deviceComponentId]);

                    for (index1 = 0; index1 < indicesToRefresh.Length; ++index1)
                    {
                        var uint1 = indicesToRefresh[index1];

                        if (!uintList.Contains(uint1))
                        {
                            uintList.Add(uint1);
                        }
                    }

                    var uint1_1 = (uint)uintList.Count;
                    numArray = new uint[(int)uint1_1];

                    for (uint index2 = 0U; index2 < uint1_1; ++index2)
                    {
                        numArray[(int)index2] = uintList[(int)index2];
                    }
                }

                m_componentsToUpdate[deviceComponentId] = numArray;
            }
        }

        /// <summary>
        /// Updates the component count.
        /// </summary>
        /// <param name="componentId">The device component identifier.</param>
        /// <returns>How many times the component has been updated</returns>
        public uint UpdateComponentCount(DeviceComponentId componentId)
        {
            return m_updateComponentCount[(int)componentId];
        }

        /// <summary>
        /// Updates the component index count.
        /// </summary>
        /// <param name="componentId">The device component identifier.</param>
        /// <param name="index">The index.</param>
        /// <returns>How many times the index has been updated</returns>
        public uint UpdateComponentIndexCount(DeviceComponentId componentId, uint index)
        {
            // Indices past the table are answered with zero rather than throwing, matching the way
            // they are skipped when counted.
            if (index >= MaxComponentIndex)
            {
                return 0U;
            }

            return m_updateComponentIndexCount[(int)componentId, (int)index];
        }

        /// <summary>
        /// Components still stale count.
        /// </summary>
        /// <param name="componentId">The device component identifier.</param>
        /// <returns>How many times the component has been still stale</returns>
        public uint ComponentStillStaleCount(DeviceComponentId componentId)
        {
            return m_componentStillStaleCount[(int)componentId];
        }

        /// <summary>
        /// Marked components stale count.
        /// </summary>
        /// <param name="componentId">The device component identifier.</param>
        /// <returns>How many times the component has been marked stale</returns>
        public uint MarkedComponentStaleCount(DeviceComponentId componentId)
        {
            return m_markComponentStaleCount[(int)componentId];
        }

        /// <summary>
        /// Marked component index stale count.
        /// </summary>
        /// <param name="componentId">The device component identifier.</param>
        /// <param name="index">The index.</param>
        /// <returns>How many times the index has been marked stale</returns>
        public uint MarkedComponentIndexStaleCount(DeviceComponentId componentId, uint index)
        {
            // Same bound as the counting side: indices of 512 or more were never counted, so zero
            // is returned.
            if (index >= MaxComponentIndex)
            {
                return 0U;
            }

            return m_markComponentIndexStaleCount[(int)componentId, (int)index];
        }

        /// <summary>
        /// Computes the component updated count.
        /// </summary>
        /// <param name="componentId">The device component identifier.</param>
        /// <returns>How many times the component has been computed updated</returns>
        public uint ComponentUpdatedCount(DeviceComponentId componentId)
        {
            return m_componentUpdatedCount[(int)componentId];
        }

        /// <summary>
        /// Changes the change count.
        /// </summary>
        /// <param name="flag">The flag.</param>
        /// <returns>How many times the flag has changed</returns>
        public uint ChangeFlagCount(DeviceChangeFlag flag)
        {
            return m_changeFlagCount[(int)flag];
        }

        /// <summary>
        /// Resets the diagnostic counts.
        /// </summary>
        public void ResetDiagnosticCounts()
        {
            // Resets all seven per-component counters together with their 512 index slots.
            for (uint index1 = 0U; index1 < 7U; ++index1)
            {
                m_updateComponentCount[(int)index1] = 0U;

                uint index2;

                for (index2 = 0U; index2 < MaxComponentIndex; ++index2)
                {
                    m_updateComponentIndexCount[(int)index1, (int)index2] = 0U;
                }

                m_componentStillStaleCount[(int)index1] = 0U;
                m_markComponentStaleCount[(int)index1] = 0U;

                for (index2 = 0U; index2 < MaxComponentIndex; ++index2)
                {
                    m_markComponentIndexStaleCount[(int)index1, (int)index2] = 0U;
                }

                m_componentUpdatedCount[(int)index1] = 0U;
                // Only the first seven change-flag counters are reset here; the full set of 18 is
                // cleared by ResetChangeFlagDiagnosticCounts.
                m_changeFlagCount[(int)index1] = 0U;
            }
        }

        /// <summary>
        /// Resets the change flag diagnostic counts.
        /// </summary>
        public void ResetChangeFlagDiagnosticCounts()
        {
            // 18 matches the size of m_changeFlagCount set in the constructor.
            for (uint index = 0U; index < 18U; ++index)
            {
                m_changeFlagCount[(int)index] = 0U;
            }
        }

        /// <summary>
        /// Sets the verbose trace filter.
        /// </summary>
        /// <param name="filter">The new verbose filter.</param>
        public static void SetVerboseTraceFilter(string filter)
        {
            s_verboseTraceFilter =  filter;
        }

        /// <summary>
        /// Gets the verbose trace filter.
        /// </summary>
        /// <returns>The current filter</returns>
        public static string GetVerboseTraceFilter()
        {
            return s_verboseTraceFilter;
        }

        /// <summary>
        /// Gets the name of the debug.
        /// </summary>
        /// <value>
        /// The name of the debug.
        /// </value>
        public string DebugName
        {
            get
            {
                var names = m_names;
                string result;

                if (names != null)
                {
                    result = names.BrowsedName;
                }
                else
                {
                    result = "<invalid device>";
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the requests diagnostic string.
        /// </summary>
        /// <returns>A string representation of all requests</returns>
        public string GetRequestsDiagnosticString()
        {
            return m_requests.ToString();
        }

        /// <summary>
        /// Gets the pending requests.
        /// </summary>
        /// <value>
        /// The pending requests.
        /// </value>
        public string PendingRequestString
        {
            get
            {
                return "pending requests: " + Convert.ToString(m_requests.Count);
            }
        }

        /// <summary>
        /// Gets a string description of the error that caused the device to enter the error state.
        /// </summary>
        /// <value>
        /// The error causing error state as string.
        /// </value>
        public string ErrorCausingErrorStateAsString
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    if (m_dapiResourceId == IntPtr.Zero)
                    {
                        // A closed device, or one not in Error, reports the success description
                        // rather than a stale error.
                        return Module1.GetResultDescription(Result.AUD_SUCCESS);
                    }

                    if (m_state != DeviceState.Error)
                    {
                        return Module1.GetResultDescription(Result.AUD_SUCCESS);
                    }

                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    if (handle == null)
                    {
                        throw new ObjectDisposedException("Routing device");
                    }

                    // The native error value is converted to the managed Result enum only for its
                    // description.
                    var result = Module1.GetResultDescription((Result)(int)Module1.dr_device_get_error_state_error(handle));
                    return result;
                }
            }
        }

        /// <summary>
        /// Gets a string description of the action the device was performing (the place)
        /// when it detected an error.
        /// </summary>
        /// <value>
        /// The action during error as string.
        /// </value>
        public string ActionDuringErrorAsString
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    if (m_dapiResourceId == IntPtr.Zero)
                    {
                        return string.Empty;
                    }

                    if (m_state != DeviceState.Error)
                    {
                        return string.Empty;
                    }

                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    if (handle == null)
                    {
                        throw new ObjectDisposedException("Routing device");
                    }

                    var sbyteString = Module1.dr_device_get_error_state_action(handle);

                    string result;

                    if (sbyteString != null)
                    {
                        result = new string(sbyteString);
                    }
                    else
                    {
                        result = string.Empty;
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Gets the request lock object.
        /// </summary>
        /// <returns>Object</returns>
        internal object GetRequestLockObject()
        {
            // Callers that lock this object share the lock that CancelRequest and DropAllRequests
            // take on the request collection.
            return m_requests;
        }

        /// <summary>
        /// Dispatches one change notification; each set bit bumps its own diagnostic counter and,
        /// for some bits, refreshes the matching cached part. Bits are tested in ascending order,
        /// so with 0x101 the TX channels refresh before the state is re-read. Bit 64 is neither
        /// counted nor named, and unknown bits are ignored.
        /// </summary>
        internal void HandleChanged(uint changeFlags)
        {
            // A notification arriving after Close has cleared the handle is dropped, so nothing
            // here refreshes objects that Close has already invalidated.
            if (m_dapiResourceId == IntPtr.Zero)
            {
                return;
            }
                
            // ChangeFlagsToString lists every set bit, not only the one being handled, so the same
            // full list shows up in each trace below.
            TraceEvent(TraceEventType.Verbose, 0, "HandleChanged {0}: {1}.", this.DebugName, this.ChangeFlagsToString((int)changeFlags));

            if ((changeFlags & 1U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.TX_CHANNEL];
                RefreshTxChannels();
            }

            if ((changeFlags & 2U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.RX_CHANNEL];
                RefreshRxChannels();
            }

            if ((changeFlags & 4U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.TX_LABEL];
                RefreshTxNames();
            }

            if ((changeFlags & 8U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.TX_FLOW];
            }

            if ((changeFlags & 16U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.RX_FLOW];
            }

            if ((changeFlags & 32U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.PROPERTIES];
                RefreshProperties();
            }
                
            if ((changeFlags & 128U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.NAME];

                TraceEvent(TraceEventType.Information, 0, "DR_DEVICE_CHANGE_FLAG_NAME {0}: {1}.", new object[]
                {
                    this.DebugName,
                    this.ChangeFlagsToString((int)changeFlags)
                });
                m_names.Refresh();
            }

            if ((changeFlags & 256U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.STATE];
                RefreshDeviceStateFromDapi();
            }

            if ((changeFlags & 512U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.ALLSTALE];
            }

            if ((changeFlags & 1024U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.STATUS];
                RefreshStatus();
            }

            if ((changeFlags & 2048U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.ADDRESSES];
            }

            if ((changeFlags & 4096U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.RX_FLOW_ERROR_FLAGS];

                TraceEvent(TraceEventType.Information, 0, "DR_DEVICE_CHANGE_FLAG_RXFLOW_ERROR_FLAGS {0}: {1}.", new object[]
                {
                    this.DebugName,
                    this.ChangeFlagsToString((int)changeFlags)
                });
            }

            if ((changeFlags & 8192U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.RX_FLOW_EARLY_PACKETS];
            }

            if ((changeFlags & 16384U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.RX_FLOW_LATE_PACKETS];
            }

            if ((changeFlags & 32768U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.RX_FLOW_DROPPED_PACKETS];
            }

            if ((changeFlags & 65536U) != 0U)
            {
                ++m_changeFlagCount[(int)DeviceChangeFlag.RX_FLOW_OUTOFORDER_PACKETS];
            }

            // The last bit is tested inversely so that it can return early; any bit added after it
            // needs a positive test placed above this one, or it will be skipped whenever this bit
            // is clear.
            if ((changeFlags & 131072U) == 0U)
            {
                return;
            }

            ++m_changeFlagCount[(int)DeviceChangeFlag.RX_FLOW_MAX_LATENCY];
            // This refreshes only the RX properties, while the Properties bit (32) refreshes
            // names, TX and RX together.
            m_rxProperties.Refresh();
        }

        /// <summary>
        /// Gets the request collection.
        /// </summary>
        /// <returns>A list of all Requests</returns>
        protected List<Request> GetRequestCollection()
        {
            return m_requests.Requests;
        }

        /// <summary>
        /// Called when the state gets changed.
        /// </summary>
        /// <param name="oldState">The old state.</param>
        /// <param name="newState">The new state.</param>
        protected virtual void HandleStateChanged(DeviceState oldState, DeviceState newState)
        {
            TraceEvent(TraceEventType.Verbose, 0, "'{0}': Device state is now {1}, (was {2}).", new object[]
            {
                DebugName,
                newState,
                oldState
            });

            // Resolved, Querying and Active count as able to communicate; this matches the switch
            // in CanCommunicate and must stay in step with it.
            byte flag1;
            switch (oldState)
            {
                case DeviceState.Resolved:
                case DeviceState.Querying:
                case DeviceState.Active:
                    flag1 = 1;
                    break;
                case DeviceState.Deleting:
                case DeviceState.Error:
                case DeviceState.Resolving:
                    flag1 = 0;
                    break;
                default:
                    flag1 = 0;
                    break;
            }

            byte flag2;
            switch (newState)
            {
                case DeviceState.Resolved:
                case DeviceState.Querying:
                case DeviceState.Active:
                    flag2 = 1;
                    break;
                case DeviceState.Deleting:
                case DeviceState.Error:
                case DeviceState.Resolving:
                    flag2 = 0;
                    break;
                default:
                    flag2 = 0;
                    break;
            }

            // HandleCanCommunicateChanged fires only when the transition crosses the communicate
            // boundary; for example Resolved to Active does not fire it, but Active to Error does.
            if ((int)flag1 != (int)flag2)
            {
                HandleCanCommunicateChanged();
            }

            // Reaching Resolved starts the capability query, and reaching Active pulls any
            // components the native layer reports as stale.
            switch (newState)
            {
                case DeviceState.Resolved:
                    RequestQueryCapabilities();
                    break;
                case DeviceState.Active:
                    UpdateStaleComponents();
                    break;
            }
        }

        /// <summary>
        /// Handles the can communicate changed.
        /// </summary>
        protected virtual void HandleCanCommunicateChanged()
        {
        }

        /// <summary>
        /// Called when the device is closing with the resource identifier.
        /// </summary>
        /// <param name="resourceId">The resource identifier.</param>
        protected virtual void HandleClosing(IntPtr resourceId)
        {
        }

        /// <summary>
        /// Called once the device has been renamed.
        /// </summary>
        /// <param name="oldName">The previous name.</param>
        protected virtual void HandleRenamed(string oldName)
        {
        }

        /// <summary>
        /// Marks components stale to request for update.
        /// </summary>
        /// <param name="request">The request.</param>
        protected void MarkComponentsToUpdateAsStale(BlankRequest request)
        {
            // A null request cannot be answered, so it is only logged; every non-null request
            // always gets exactly one ProcessResponse.
            if (request == null)
            {
                TraceEvent(TraceEventType.Error, 0, "'{0}': MarkComponentsToUpdateAsStale: null request", new object[]
                {
                    DebugName
                });
                return;
            }

            // Stale-marking needs established capabilities, which are set only by a successful
            // query and cleared on Close; without them the request fails with AUD_ERR_INVALIDSTATE
            // and the pending batch is kept.
            if (!m_capabilitiesEstablished)
            {
                TraceEvent(TraceEventType.Warning, 0, "MarkComponentsForUpdateAsStale {0}: device's capabilities have not been queried.", new object[]
                {
                    DebugName
                });
                request.ProcessResponse(Result.AUD_ERR_INVALIDSTATE);
            }
            else
            {
                // The resource lock is taken first and the batch lock inside it;
                // AddComponentToUpdateBatch takes only the batch lock, so the two never take the
                // locks in opposite order.
                using (new Lock(m_dapiResourceIdLock))
                {
                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    // A zero handle means the device was closed after capabilities were checked;
                    // the batch is kept for a later attempt.
                    if (handle == null)
                    {
                        TraceEvent(TraceEventType.Warning, 0, "MarkComponentsForUpdateAsStale {0}: device has been invalidated.", new object[]
                        {
                            DebugName
                        });
                        request.ProcessResponse(Result.AUD_ERR_INVALIDSTATE);
                    }
                    else
                    {
                        using (new Lock(m_componentsToUpdate))
                        {
                            foreach (var keyValuePair in m_componentsToUpdate)
                            {
                                var key = keyValuePair.Key;
                                var componentsToUpdate = keyValuePair.Value;

                                // Channels are marked stale one index at a time, while labels,
                                // flows and properties are marked as a whole component and the
                                // index list is ignored.
                                switch (key)
                                {
                                    case DeviceComponentId.TxChannels:
                                        for (var index = 0; index < componentsToUpdate.Length; ++index)
                                        {
                                            var uint1 = componentsToUpdate[index];
                                            // Indices at or above MaxComponentIndex (512) are
                                            // still marked stale but are left out of the per-index
                                            // counter, which only has 512 slots.
                                            if (uint1 < MaxComponentIndex)
                                            {
                                                // The literal first indices 0 and 1 assume
                                                // TxChannels and RxChannels have the numeric values
                                                // 0 and 1.
                                                ++m_markComponentIndexStaleCount[0, (int)uint1];
                                            }

                                            TxChannelMarkStale(uint1);
                                        }

                                        break;
                                    case DeviceComponentId.RxChannels:
                                        for (var index = 0; index < componentsToUpdate.Length; ++index)
                                        {
                                            var uint1 = componentsToUpdate[index];
                                            if (uint1 < MaxComponentIndex)
                                            {
                                                ++m_markComponentIndexStaleCount[1, (int)uint1];
                                            }

                                            RxChannelMarkStale(uint1);
                                        }

                                        break;
                                    case DeviceComponentId.TxLabels:
                                    case DeviceComponentId.TxFlows:
                                    case DeviceComponentId.RxFlows:
                                    case DeviceComponentId.Properties:
                                        MarkEntireComponentAsStale(handle, key);
                                        break;
                                    default:
                                        TraceEvent(TraceEventType.Error, 0, "MarkComponentsForUpdateAsStale {0}: unhandled component {1}.", new object[]
                                        {
                                            DebugName,
                                            key
                                        });
                                        break;
                                }
                            }

                            // The batch is cleared after all entries are processed; entries added
                            // while this runs wait on the same lock and start the next batch.
                            m_componentsToUpdate.Clear();
                        }

                        request.ProcessResponse(Result.AUD_SUCCESS);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a remote device.
        /// </summary>
        /// <param name="request">The request.</param>
        protected void OpenRemote(OpenRemoteRequest request)
        {
            // A null request is only logged, because there is nothing to answer.
            if (request == null)
            {
                TraceEvent(TraceEventType.Error, 0, "OpenRemote: null request", new object[0]);
            }
            else
            {
                var result = OpenRemote(request.BrowsedName, request.IsInManagedDomain);
                request.ProcessResponse((Result)(int)result);
            }
        }

        /// <summary>
        /// Closes an opened remote device.
        /// </summary>
        protected void Close()
        {
            // The whole teardown runs under the resource lock, so property getters never see a
            // half-closed device; Close on an already closed device does nothing.
            lock (m_dapiResourceIdLock)
            {
                if (!(m_dapiResourceId != IntPtr.Zero))
                {
                    return;
                }

                TraceEvent(TraceEventType.Verbose, 0, "Close {0}", new object[]
                {
                    DebugName
                });
                // Overrides are notified while the handle is still valid, before any state is torn
                // down.
                HandleClosing(m_dapiResourceId);
                // Moving to Closed first means later Deleting or Error reports are ignored by
                // SetDeviceState.
                SetDeviceState(DeviceState.Closed);
                // Pending requests are cancelled through the native handle, so this must run
                // before dr_device_close releases it.
                DropAllRequests();
                InvalidateAllChannels();
                m_names.Invalidate();
                // m_txProperties and m_rxProperties start as null in the constructor and are
                // assumed to be set by the time a device is open.
                m_txProperties.Invalidate();
                m_rxProperties.Invalidate();
                // Clearing this makes MarkComponentsToUpdateAsStale refuse work until a new
                // capability query succeeds after reopening.
                m_capabilitiesEstablished = false;
                m_capabilitiesEstablishedTime = TimeNotSet;
                Module1.dr_device_close((dr_device*)m_dapiResourceId.ToPointer());
                // Deregistration uses the old handle value, so it must happen before the field is
                // zeroed; after that IsOpen reports false.
                Instances.Deregister(m_dapiResourceId);
                m_dapiResourceId = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reopens a remote device.
        /// </summary>
        /// <param name="request">The request.</param>
        protected void ReopenRemote(ReopenRemoteRequest request)
        {
            if (request == null)
            {
                TraceEvent(TraceEventType.Error, 0, "ReopenRemote: null request", new object[0]);
            }
            else
            {
                TraceEvent(TraceEventType.Verbose, 0, "ReopenRemote {0}", new object[]
                {
                    DebugName
                });
                // The name is captured before Close so a rename can be detected once the reopen
                // succeeds.
                var name = m_names.Name;
                lock (m_dapiResourceIdLock)
                {
                    if (m_dapiResourceId != IntPtr.Zero)
                    {
                        Close();
                    }

                    var handle = OpenRemote(request.BrowsedName, request.IsInManagedDomain);

                    // A zero result is treated as success; HandleRenamed is called only then, and
                    // only when the browsed name differs from the old one.
                    if (handle == 0U)
                    {
                        if (!request.BrowsedName.Equals(name))
                        {
                            HandleRenamed(name);
                        }
                    }
                    
                    // The native result code is passed through unchanged as the request result.
                    request.ProcessResponse((Result)(int)handle);
                }
            }
        }

        /// <summary>
        /// Cancel the specified request with a known timeout status.
        /// </summary>
        /// <param name="request">The request to cancel.</param>
        /// <param name="isTimeOut">Is the request timeout.</param>
        /// <param name="removeFromRequestCollection">Should it be removed from the request collection.</param>
        private void CancelRequest(Request request, [MarshalAs(UnmanagedType.U1)] bool isTimeOut, [MarshalAs(UnmanagedType.U1)] bool removeFromRequestCollection)
        {
            // Cancels in the native layer only when the request is still active there, then always
            // completes the request as aborted or timed out.
            TraceEvent(TraceEventType.Verbose, 0, "CancelRequest {0}: cancelling {1}.", new object[]
            {
                DebugName,
                request
            });

            lock (m_dapiResourceIdLock)
            {
                // With a closed device the handle is null and the native cancel is skipped, but
                // the request is still completed below.
                var handle = (dr_device*)m_dapiResourceId.ToPointer();

                if (handle != null && Module1.dr_device_is_request_active(handle, request.Id) != 0U)
                {
                    var num = Module1.dr_device_cancel_request(handle, request.Id);

                    // A failed native cancel is only traced; the request is still removed and
                    // completed, so the caller does not wait on it.
                    if (num != 0U)
                    {
                        var str = Module1.GetResultDescription((Result)(int)num);

                        TraceEvent(TraceEventType.Error, 0, "CancelRequest {0}: failed to cancel active request {1}: {2}.", new object[]
                        {
                            DebugName,
                            request,
                            str
                        });
                    }
                }
            }

            // DropAllRequests passes false here because it is enumerating the collection, and
            // removing items during that loop would break the enumeration; it clears the
            // collection afterwards.
            if (removeFromRequestCollection)
            {
                lock (m_requests)
                {
                    m_requests.Remove(request);
                }
            }

            // Completion happens outside the resource lock, so a response handler can call back
            // into this device without holding it.
            request.ProcessResponse(!isTimeOut ? Result.AUD_ERR_ABORTED : Result.AUD_ERR_TIMEDOUT);
        }

        /// <summary>
        /// Cancel the specified request.
        /// </summary>
        /// <param name="request">The request to cancel.</param>
        /// <param name="isTimeOut">Is the request timeout.</param>
        protected void CancelRequest(Request request, [MarshalAs(UnmanagedType.U1)] bool isTimeOut)
        {
            CancelRequest(request, isTimeOut, true);
        }

        /// <summary>
        /// Marks whole component as stale.
        /// </summary>
        /// <param name="handle">The device handle.</param>
        /// <param name="deviceComponentId">The device component identifier.</param>
        private void MarkEntireComponentAsStale(dr_device* handle, DeviceComponentId deviceComponentId)
        {
            // A component that is already stale is not marked again; the separate counters tell
            // repeat requests apart from new marks.
            if (Module1.dr_device_is_component_stale(handle, (dr_device_component_t)deviceComponentId) != 0U)
            {
                TraceEvent(TraceEventType.Verbose, 0, "MarkEntireComponentAsStale {0}: {1} is still stale.", new object[]
                {
                    DebugName,
                    deviceComponentId
                });
                var componentStillStaleCount = m_componentStillStaleCount;
                var index = (int)deviceComponentId;
                componentStillStaleCount[index] = componentStillStaleCount[index] + 1U;
            }
            else
            {
                TraceEvent(TraceEventType.Verbose, 0, "MarkEntireComponentAsStale {0}: marking {1} stale.", new object[]
                {
                    DebugName,
                    deviceComponentId
                });
                var markComponentStaleCount = m_markComponentStaleCount;
                var index = (int)deviceComponentId;
                markComponentStaleCount[index] = markComponentStaleCount[index] + 1U;
                Module1.dr_device_mark_component_stale(handle, (dr_device_component_t)deviceComponentId);
            }
        }

        /// <summary>
        /// Refreshes the device state, calling internally the result of dr_device_get_state.
        /// </summary>
        /// <remarks>
        /// This method throws.
        /// </remarks>
        private void RefreshDeviceStateFromDapi()
        {
            lock (m_dapiResourceIdLock)
            {
                if (m_dapiResourceId == IntPtr.Zero)
                {
                    TraceEvent(TraceEventType.Error, 0, "'{0}': Cannot get device state when closed", new object[]
                    {
                        DebugName
                    });
                }
                else
                {
                    var handle = (dr_device*)m_dapiResourceId.ToPointer();

                    if (handle == null)
                    {
                        throw new ObjectDisposedException("Routing device");
                    }

                    SetDeviceState((DeviceState)Module1.dr_device_get_state(handle));
                }
            }
        }

        /// <summary>
        /// Sets the state of the device.
        /// </summary>
        /// <param name="deviceState">The state.</param>
        private void SetDeviceState(DeviceState deviceState)
        {
            // Keeps the previous state so HandleStateChanged gets both ends of the transition.
            var deviceState1 = m_state;

            // A repeated state is a no-op, so HandleStateChanged and its follow-up requests only
            // run on a real change.
            if (deviceState1 == deviceState)
            {
                return;
            }

            // Once Closed, a late Deleting or Error report is ignored, so a closed device stays
            // Closed and is not moved into Error after Close.
            if (deviceState1 == DeviceState.Closed)
            {
                switch (deviceState)
                {
                    case DeviceState.Deleting:
                    case DeviceState.Error:
                        return;
                }
            }

            // The state is stored before tracing because the Error branch reads the error strings,
            // and those return empty or success text unless m_state is already Error.
            m_state = deviceState;

            if (deviceState == DeviceState.Error)
            {
                TraceEvent(TraceEventType.Verbose, 0, "'{0}': SetDeviceState in Error state: {1}, during action \"{2}\"", new object[]
                {
                    DebugName,
                    ErrorCausingErrorStateAsString,
                    ActionDuringErrorAsString
                });
            }
            else
            {
                TraceEvent(TraceEventType.Verbose, 0, "'{0}': SetDeviceState now {1}.", new object[]
                {
                    DebugName,
                    m_state
                });
            }

            // Runs after m_state is updated, so overrides that read State or CanCommunicate see
            // the new value.
            HandleStateChanged(deviceState1, deviceState);
        }

        /// <summary>
        /// Drops all requests within the collection.
        /// </summary>
        private void DropAllRequests()
        {
            // Each request is cancelled while the collection stays locked, and the collection is
            // cleared once at the end.
            lock (m_requests)
            {
                foreach (var request in m_requests.Requests)
                {
                    CancelRequest(request, false, false);
                }

                m_requests.Clear();
            }
        }

        /// <summary>
        /// Iterates over all dr device component id components that when stale need to be updated and do so for those that are.
        /// </summary>
        private void UpdateStaleComponents()
        {
            TraceEvent(TraceEventType.Verbose, 0, "UpdateStaleComponents {0} ({1}).", new object[]
            {
                DebugName,
                PendingRequestString
            });

            // Counts how many update requests were issued, for the summary trace only.
            var num1 = 0U;

            lock (m_dapiResourceIdLock)
            {
                // Walks component ids 0 to 6, the same range used for the diagnostic arrays.
                for (var index = 0; index < 7; ++index)
                {
                    // The handle is not checked for zero here; this runs from HandleStateChanged
                    // when the device becomes Active, which comes from a state read on an open
                    // handle.
                    var handle = m_dapiResourceId;

                    if (Module1.dr_device_is_component_stale((dr_device*)handle.ToPointer(), (dr_device_component_t)index) != 0U)
                    {
                        RequestUpdateStaleComponent((DeviceComponentId)index);
                        ++num1;
                    }
                }
            }

            TraceEvent(TraceEventType.Verbose, 0, "UpdateStaleComponents {0} caused {1} requests ({2}).", new object[]
            {
                DebugName,
                num1,
                PendingRequestString
            });
        }

        /// <summary>
        /// Refreshes the component properties.
        /// </summary>
        private void RefreshProperties()
        {
            m_names.Refresh();
            m_txProperties.Refresh();
            m_rxProperties.Refresh();
        }

        /// <summary>
        /// Handles the device's response to queried capabilities.
        /// </summary>
        /// <param name="request">The request.</param>
        private void HandleQueryCapabilitiesResult(QueryCapabilitiesRequest request)
        {
            // A failed query leaves capabilities unestablished, so stale-marking keeps returning
            // AUD_ERR_INVALIDSTATE.
            if (!request.WasSuccessful)
            {
                return;
            }

            m_capabilitiesEstablished = true;
            // Local time is stored, and TimeNotSet (DateTime.MinValue) means capabilities have not
            // been established.
            var now = DateTime.Now;
            m_capabilitiesEstablishedTime = now;
        }

        #region Tear Down

        /// <summary>
        /// Releases the resources used by this device.
        /// </summary>
        /// <param name="clearManagedObjects">Whether all managed objects are to be cleared.</param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool clearManagedObjects)
        {
            // Only the managed path tears down; nothing here runs from a finalizer.
            if (clearManagedObjects)
            {
                CleanUp();
            }
        }

        /// <summary>
        /// Releases all resources used by this device.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
