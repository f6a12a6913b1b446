using System;
using System.Text;

using Version=SolteRen.Version;
using Id64=SolteRen.Id64;
using static Module1;


namespace SolteRen.Browsing
{
    /// <summary>
    /// Represents (at most) a single Dante device in a host network.
    /// Instances are created automatically by Device-Scoped Browse Operations (see <see cref="SolteRen.Browsing.Scope.DeviceScoped"/> and <see cref="SolteRen.Browsing.BrowseOperation.GetDevices"/>).
    /// Scoped-device browse operations are deemed corrupt if their callback is fired while any Device instances the operation has returned are not valid.
    /// </summary>
    public class Device : NetworkNode
    {
        /// <summary>
        /// Returns null when no valid instance is registered under this pointer, including after
        /// the instance was invalidated and its pointer cleared.
        /// </summary>
        internal static Device GetValidDevice(IntPtr dapiResourceId)
        {
            return ValidInstances.Get(dapiResourceId);
        }


        /// <summary>
        /// Reuses an earlier instance where possible so that callers keep one Device object per
        /// physical device across rediscovery. Invalidated instances are tried first, then valid
        /// ones, and a new instance is built only when neither matches. Returns null when the name
        /// is null, the default name is null or empty, or the resource has no instance ID with a
        /// device ID.
        /// </summary>
        internal static Device RevalidateOrBuild(IntPtr dapiResourceId, ref bool built)
        {
            // Only set to true on the path that constructs a new Device, so callers can tell a
            // fresh instance from a reused one.
            built = false;

            string name = Module1.GetDeviceName(dapiResourceId);
            string defaultName = Module1.GetDefaultName(dapiResourceId);
            // Without a name and a default name there is nothing to match on, so the resource is
            // neither matched nor built.
            if (name != null && !string.IsNullOrEmpty(defaultName))
            {
                // The first match wins, and a match on any single criterion is enough. Revalidate
                // removes the entry from InvalidatedInstances, but the loop returns immediately
                // after, so the list is never enumerated after being changed.
                foreach (Device invalidated in GetAllInvalidatedDevices())
                {
                    if (string.Equals(invalidated.Name, name) || string.Equals(invalidated.DefaultName, defaultName) || Module1.IsSameDanteDevice(invalidated, dapiResourceId))
                    {
                        // Revalidate must come before Refresh, because Refresh does nothing while
                        // the resource pointer is not registered as valid.
                        invalidated.Revalidate(dapiResourceId);
                        invalidated.Refresh();
                        return invalidated;
                    }
                }

                // Takes a snapshot array so that ReplaceDapiResourceId can change the registry
                // while the loop is still running.
                Device[] valids = ValidInstances.All;
                for (int validIndex = 0; validIndex < valids.Length; ++validIndex)
                {
                    Device valid = valids[validIndex];
                    // A valid instance may already hold this same pointer, or may be the same
                    // device reappearing under a new pointer. In both cases the resource ID is
                    // moved over to the new pointer.
                    if (valid.m_dapiResourceId == dapiResourceId || string.Equals(valid.Name, name) || string.Equals(valid.DefaultName, defaultName) || Module1.IsSameDanteDevice(valid, dapiResourceId))
                    {
                        valid.ReplaceDapiResourceId(dapiResourceId);
                        valid.Refresh();
                        return valid;
                    }
                }

                // Check that the device has a Dante instance ID before we build a device with this pointer - this reduces the risk of weird number devices on the network causing spurious device pointers.
                InstanceId danteInstanceId = Module1.GetInstanceId(dapiResourceId);
                // Both the instance ID and its device ID must be present before a Device is built.
                if (danteInstanceId != null &&
                    danteInstanceId.DanteDeviceId != null)
                {
                    built = true;
                    return new Device(dapiResourceId);
                };
            }

            return null;
        }


        /// <summary>
        /// Returns all validated Device instances.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Device> GetAllValidDevices()
        {
            return ValidInstances.All;
        }


        /// <summary>
        /// Returns all invalidated Device instances.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Device> GetAllInvalidatedDevices()
        {
            Device[] invalidatedDevices;
            // Locks on the list itself so the count and the copy see the same contents. Callers
            // receive a snapshot array, not the live list.
            lock (InvalidatedInstances)
            {
                invalidatedDevices = new Device[InvalidatedInstances.Count];
                InvalidatedInstances.CopyTo(invalidatedDevices);
            }
            return invalidatedDevices;
        }


        internal Device(IntPtr dapiResourceId)
        {
            m_dapiResourceId = dapiResourceId;
            m_dapiResourceIdLock = new object();
            m_danteInstanceId = null;
            m_manufacturerId = null;
            m_manufacturerIdCharsAsString = null;
            m_conMonVendorId = null;
            m_modelId = null;
            m_name = null;
            m_defaultName = null;
            m_routerInfo = null;
            // Set once at construction and kept when the instance is revalidated, so it marks the
            // first sighting.
            m_initialDiscoveryTime = DateTime.Now;
            // MinValue means the instance has never been refreshed.
            m_lastRefreshTime = DateTime.MinValue;
            m_lostContact = false;

            // Registration happens before Refresh, so Refresh sees the pointer as valid and fills
            // in the properties.
            ValidInstances.Register(m_dapiResourceId, this);

            Refresh();
        }


        /// <summary>
        /// Time that the device was first seen on the network by this Dante Device Facade.
        /// </summary>
        public DateTime InitialDiscoveryTime
        {
            get 
            {
                return m_initialDiscoveryTime;
            }
        }


        /// <summary>
        /// Latest time that this Device instance's properties were refreshed to reflect the latest information that the PAL provided about the device.
        /// </summary>

        public DateTime LastRefreshTime
        {
            get
            {
                return m_lastRefreshTime;
            }
        }


        /// <summary>
        /// Returns true if the device was in contact with the host end of its link on the most recent refresh.
        /// </summary>
        public bool InContact
        {
            get
            {
                // Reads the flag without the lock, so it can change right after it is read.
                return !m_lostContact;
            }
        }


        /// <summary>
        /// Returns true if the device was not in contact with the host end of its link on the most recent refresh.
        /// </summary>
        public bool LostContact
        {
            get
            {
                return m_lostContact;
            }
        }


        /// <summary>
        /// Returns true if the device represented by this instance is currently known to be in an invalid state; e.g. because a device with the same name has been discovered more recently, or due to a consistency check failure at the PAL layer.
        /// </summary>
        public override bool IsInvalidated
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    // DapiResourceIdIsValid is tested under the lock so the pointer cannot be
                    // swapped or cleared halfway through the check.
                    return !DapiResourceIdIsValid;
                }
            }
        }


        /// <summary>
        /// Returns true if the device has reported router information.
        /// </summary>
        public bool IsDanteEnabled
        {
            get
            {
                // Empty router info counts as not Dante enabled.
                return !string.IsNullOrEmpty(RouterInfo);
            }
        }


        /// <summary>
        /// The device's friendly name, as it appears in DNS.
        /// </summary>
        public override string Name
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    return m_name;
                }
            }
        }


        /// <summary>
        /// The device's default name.
        /// </summary>
        public string DefaultName
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    return m_defaultName;
                }
            }
        }


        /// <summary>
        /// Returns the device's available browse types as a bitmask, aggregated from all its links.
        /// </summary>
        public BrowseTypes AvailableBrowseTypesOnAllNetworks
        {
            get
            {
                unsafe
                {
                    lock (m_dapiResourceIdLock)
                    {
                        // After invalidation the pointer is IntPtr.Zero, so the null check below
                        // covers every invalidated device.
                        db_browse_device* device = (db_browse_device*)(m_dapiResourceId.ToPointer());
                        if (device == null)
                        {
                            // Returns no browse types when the device is invalidated.
                            return 0;
                        }
                        return (BrowseTypes) db_browse_device_get_browse_types(device);
                    }
                }
            }
        }


        /// <summary>
        /// The ARC version on the device's link on this network.
        /// </summary>
        public Version ArcpVersion
        {
            get
            {
                unsafe
                {
                    lock (m_dapiResourceIdLock)
                    {
                        db_browse_device* device = (db_browse_device*)(m_dapiResourceId.ToPointer());
                        if (device == null)
                        {
                            return Version.Null;
                        }
                        dante_version* version = db_browse_device_get_arcp_version(device);
                        if (version != null)
                        {
                            // Copies the native version into a managed Version while the lock is
                            // held, so no native pointer is kept after the lock is released.
                            var result = new Version(*version);
                            return result;
                        }
                        else
                        {
                            return Version.Null;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The minimum ARC version supported on this device's link on this network.
        /// </summary>
        public Version ArcpMinVersion
        {
            get
            {
                unsafe
                {
                    lock (m_dapiResourceIdLock)
                    {
                        db_browse_device* device = (db_browse_device*)(m_dapiResourceId.ToPointer());
                        if (device == null)
                        {
                            return Version.Null;
                        }
                        dante_version* version = db_browse_device_get_arcp_min_version(device);
                        if (version != null)
                        {
                            var result = new Version(*version);
                            return result;
                        }
                        else
                        {
                            return Version.Null;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// A string describing the device's dante_router type.
        /// </summary>
        public string RouterInfo
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    return m_routerInfo;
                }
            }
        }


        /// <summary>
        /// The version of the device's dante_router, if the device is aggregated.
        /// </summary>
        public Version RouterVersion
        {
            get
            {
                unsafe
                {
                    lock (m_dapiResourceIdLock)
                    {
                        db_browse_device* device = (db_browse_device*)(m_dapiResourceId.ToPointer());
                        if (device == null)
                        {
                            return Version.Null;
                        }
                        dante_version* version = db_browse_device_get_router_version(device);
                        if (version != null)
                        {
                            var result = new Version(*version);
                            return result;
                        }
                        else
                        {
                            return Version.Null;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The device's instance ID.
        /// </summary>
        public InstanceId DanteInstanceId
        {
            get 
            {
                lock (m_dapiResourceIdLock)
                {
                    return m_danteInstanceId;
                }
            }
        }


        /// <summary>
        /// The device's manufacturer-specific ID, as a 64-bit integer.
        /// </summary>
        public Id64 ConMonVendorId
        {
            get 
            {
                lock (m_dapiResourceIdLock)
                {
                    return m_conMonVendorId;
                }
            }
        }


        /// <summary>
        /// The device's manufacturer ID, as a 64-bit integer.
        /// </summary>
        public Id64 ManufacturerId
        {
            get 
            {
                lock (m_dapiResourceIdLock)
                {
                    return m_manufacturerId;
                }
            }
        }


        /// <summary>
        /// The device's manufacturer ID, as a text string.
        /// </summary>
        public string ManufacturerIdCharsAsString
        {
            get 
            {
                lock (m_dapiResourceIdLock)
                {
                    return m_manufacturerIdCharsAsString;
                }
            }
        }


        /// <summary>
        /// The device's model ID, as a 64-bit integer.
        /// </summary>
        public Id64 ModelId
        {
            get 
            {
                lock (m_dapiResourceIdLock)
                {
                    return m_modelId;
                }
            }
        }


        /// <summary>
        /// The device's "safe mode" firmware version.
        /// </summary>
        public ushort SafeModeVersion
        {
            get
            {
                unsafe
                {
                    lock (m_dapiResourceIdLock)
                    {
                        db_browse_device* device = (db_browse_device*)(m_dapiResourceId.ToPointer());
                        if (device == null)
                        {
                            return 0;
                        }

                        return db_browse_device_get_safe_mode_version(device);
                    }
                }
            }
        }


        /// <summary>
        /// The device's "upgrade mode" firmware version.
        /// </summary>
        public ushort UpgradeModeVersion
        {
            get
            {
                unsafe
                {
                    lock (m_dapiResourceIdLock)
                    {
                        db_browse_device* device = (db_browse_device*)(m_dapiResourceId.ToPointer());
                        if (device == null)
                        {
                            return 0;
                        }

                        return db_browse_device_get_upgrade_mode_version(device);
                    }
                }
            }
        }


        /// <summary>
        /// Triggers a reconfirmation of the device and its links, and, optionally, the links of its children.
        /// </summary>
        /// <param name="includeChildren">True if nested links (browse type 'bridged links') are to be reconfirmed.</param>
        public override uint Reconfirm(bool includeChildren)
        {
            unsafe
            {
                lock (m_dapiResourceIdLock)
                {
                    db_browse_device* device = (db_browse_device*)(m_dapiResourceId.ToPointer());
                    if (device == null)
                    {
                        // Returned in place of a native result code when the device has no
                        // resource pointer, meaning it is invalidated.
                        return 5;
                    }

                    // Converts the boolean to the 0 or 1 flag that the native call expects.
                    return db_browse_device_reconfirm(device, 0, includeChildren ? (uint)1 : (uint)0);
                }
            }
        }


        /// <summary>
        /// String representation for user interface, giving an overview of the state of the device.
        /// </summary>
        public override string ToString()
        {
            // Holds the lock for the whole build so the name, IDs and state all describe the same
            // moment. The lock is re-entrant, so the property getters called here can take it
            // again.
            lock (m_dapiResourceIdLock)
            {
                var resultBuilder = new StringBuilder();
                resultBuilder.Append("Device [").Append(NetworkNodeId).Append("][");
                if (DanteInstanceId == null)
                {
                    resultBuilder.Append("DII null");
                }
                else if (DanteInstanceId.DanteDeviceId == null)
                {
                    resultBuilder.Append("DDI null");
                }
                else
                {
                    resultBuilder.Append(DanteInstanceId.DanteDeviceId);
                }
                resultBuilder.Append("][").Append(Name).Append("][").Append(DefaultName).Append("]");
                if (IsInvalidated)
                {
                    resultBuilder.Append("[invalidated]");
                }
                else if(m_lostContact)
                {
                    resultBuilder.Append("[lost contact]");
                }
                else
                {
                    resultBuilder.Append("[in contact]");
                }

                return resultBuilder.ToString();
            }
        }


        /// <summary>
        /// Moves the registry key from the old pointer to the new one under the instance lock, so
        /// getters never see a pointer that is missing from the registry.
        /// </summary>
        private void ReplaceDapiResourceId(IntPtr newDapiResourceId)
        {
            lock (m_dapiResourceIdLock)
            {
                ValidInstances.Deregister(m_dapiResourceId);
                m_dapiResourceId = newDapiResourceId;
                ValidInstances.Register(m_dapiResourceId, this);
            }
        }


        /// <summary>
        /// A zero resource pointer marks an invalidated device.
        /// </summary>
        private bool DapiResourceIdIsValid
        {
            get
            {
                return m_dapiResourceId != IntPtr.Zero;
            }
        }


        internal IntPtr DapiResourceId
        {
            get
            {
                // Read without the lock, so the value may already be out of date when it is used.
                return m_dapiResourceId;
            }
        }


        /// <summary>
        /// Gives an invalidated instance a new native pointer and moves it from the invalidated
        /// list back into the valid registry. Inconsistent state is only traced, and the swap goes
        /// ahead anyway.
        /// </summary>
        internal void Revalidate(IntPtr newDapiResourceId)
        {
            lock (m_dapiResourceIdLock)
            {
                if (!IsInvalidated)
                {
                    Browser.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Device \"{0}\" is not invalidated.", this.m_name);
                }

                lock (InvalidatedInstances)
                {
                    if (!InvalidatedInstances.Remove(this))
                    {
                        Browser.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Device \"{0}\" has been revalidated but is not in the list of invalidated devices.", this.m_name);
                    }
                }

                m_dapiResourceId = newDapiResourceId;
                ValidInstances.Register(m_dapiResourceId, this);
            }
        }


        /// <summary>
        /// Clears the native pointer so every native getter returns its fallback value. The
        /// instance is kept in InvalidatedInstances so it can be matched and revalidated later.
        /// </summary>
        internal override void Invalidate()
        {
            lock (m_dapiResourceIdLock)
            {
                if (IsInvalidated)
                {
                    Browser.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Device \"{0}\" is not validated.", this.m_name);
                }
                else
                {
                    if (!ValidInstances.Deregister(m_dapiResourceId))
                    {
                        Browser.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Device \"{0}\" has been invalidated but is not in the list of validated devices.", this.m_name);
                    }

                    // Zeroing the pointer is what makes IsInvalidated true.
                    m_dapiResourceId = IntPtr.Zero;

                    lock (InvalidatedInstances)
                    {
                        InvalidatedInstances.Add(this);
                    }
                }
            }
        }


        /// <summary>
        /// Does nothing when the pointer is not valid, so an invalidated device keeps its last
        /// known values, including its name, for later matching.
        /// </summary>
        internal override void Refresh()
        {
            lock (m_dapiResourceIdLock)
            {
                if (DapiResourceIdIsValid)
                {
                    DateTime refreshTime = DateTime.Now;
                    m_lastRefreshTime = refreshTime;

                    InstanceId danteInstanceId = Module1.GetInstanceId(m_dapiResourceId);
                    if (danteInstanceId == null)
                    {
                        // Lost contact is only reported for a device that has been in contact
                        // before. A device whose instance ID was never seen stays marked as in
                        // contact.
                        if (m_danteInstanceId != null) m_lostContact = true; // if we've seen it on the network, it can't still have contact
                    }
                    else
                    {
                        // Got contact!
                        m_danteInstanceId = danteInstanceId;
                        m_lostContact = false;

                        // some attributes are only set when the device is in contact although the resource pointer continues to exist
                        if (m_manufacturerId == null)
                        {
                            unsafe
                            {
                                IntPtr dapiResourceId = m_dapiResourceId;
                                db_browse_device* device = (db_browse_device*)(dapiResourceId.ToPointer());
                                if (device != null)
                                {
                                    sbyte* manufacturerId = (sbyte*)db_browse_device_get_manufacturer_id(device);
                                    if (manufacturerId != null)
                                    {
                                        m_manufacturerId = new Id64((byte*)manufacturerId);
                                        // The same native buffer is read twice, once as raw bytes
                                        // for the Id64 and once as a string.
                                        m_manufacturerIdCharsAsString = new string(manufacturerId);
                                    }
                                }
                            }
                        }

                        if (m_modelId == null)
                        {
                            m_modelId = Module1.GetModelId(m_dapiResourceId);
                        }

                        if (m_conMonVendorId == null)
                        {
                            m_conMonVendorId = Module1.GetVendorId(m_dapiResourceId);
                        }

                        if (string.IsNullOrEmpty(m_routerInfo))
                        {
                            m_routerInfo = Module1.GetRouterInfo(m_dapiResourceId);
                        }

                        m_name = Module1.GetDeviceName(m_dapiResourceId); // Friendly name: "Set Device Name" operation can change this, and the network can also change it if there's a name clash
                        m_defaultName = Module1.GetDefaultName(m_dapiResourceId);
                    }
                }
            }
        }


        /// <summary>
        /// Keyed by native resource pointer. A Device is found either here or in
        /// InvalidatedInstances, never in both, as long as Register succeeds.
        /// </summary>
        private static DeviceRegistry3 ValidInstances = new DeviceRegistry3(IntPtrEqualityComparer.Instance);
        private static System.Collections.Generic.List<Device> InvalidatedInstances = new System.Collections.Generic.List<Device>();

        private IntPtr m_dapiResourceId;
        private object m_dapiResourceIdLock;
        private InstanceId m_danteInstanceId;
        private Id64 m_manufacturerId;
        private string m_manufacturerIdCharsAsString;
        private Id64 m_conMonVendorId;
        private Id64 m_modelId;
        private string m_name;
        private string m_defaultName;
        private string m_routerInfo;
        private DateTime m_initialDiscoveryTime;
        private DateTime m_lastRefreshTime;
        private bool m_lostContact;
    }
}
