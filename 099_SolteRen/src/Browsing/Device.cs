/*
 * Tracks each browsed network device as one long-lived managed object tied to a native browse
 * handle. A static registry maps live handles to devices, and a separate list holds devices whose
 * handle was dropped. RevalidateOrBuild takes each newly reported handle: it revives a dropped
 * device, re-points a live one, or builds a new one, then refreshes the cached fields. A
 * per-instance lock guards each device's handle and cached state, and native reads go through the
 * handle and fall back to defaults once it is zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using SolteRen;
using SolteRen.Browsing;

namespace SolteRen.Browsing
{
    public class Device : NetworkNode
    {
        /// <summary>
        /// Maps each live native handle to its device; an entry is added on construction or
        /// revalidation and removed on invalidation or handle replacement.
        /// </summary>
        private static DeviceRegistry3 ValidInstances = new DeviceRegistry3(IntPtrEqualityComparer.Instance);
        /// <summary>
        /// Devices whose handle was zeroed by Invalidate, kept so a later browse report for the
        /// same device reuses the object. Access locks on the list itself.
        /// </summary>
        private static List<Device> InvalidatedInstances = new List<Device>();

        /// <summary>
        /// Native browse handle, cast to db_browse_device* for library calls and zero once
        /// invalidated. Writes happen under m_dapiResourceIdLock.
        /// </summary>
        private nint m_dapiResourceId;
        private object m_dapiResourceIdLock;
        private InstanceId m_danteInstanceId;
        private Id64 m_manufacturerId;
        /// <summary>
        /// The manufacturer id bytes read as a null-terminated string, set together with
        /// m_manufacturerId.
        /// </summary>
        private string m_manufacturerIdCharsAsString;
        private Id64 m_conMonVendorId;
        private Id64 m_modelId;
        private string m_name;
        private string m_defaultName;
        private string m_routerInfo;
        private DateTime m_initialDiscoveryTime;
        private DateTime m_lastRefreshTime;
        /// <summary>
        /// Set by Refresh when a previously known instance id stops being reported, and cleared
        /// when one is reported again.
        /// </summary>
        private bool m_lostContact;

        /// <summary>
        /// Looks up by handle only, so it returns null for an invalidated device because its old
        /// handle was deregistered.
        /// </summary>
        internal static Device GetValidDevice(nint dapiResourceId)
        {
            return ValidInstances.Get(dapiResourceId);
        }

        /// <summary>
        /// Maps a handle reported by browsing to a device object. Invalidated devices are searched
        /// first, then valid ones, matching on current name, default name or the library's
        /// same-device test, and the first match wins. built is true only when a new Device was
        /// created, and null is returned for incomplete browse data.
        /// </summary>
        internal static unsafe Device RevalidateOrBuild(nint dapiResourceId, ref bool built)
        {
            built = false;
            var devName = Module1.GetDeviceName(dapiResourceId);
            var defName = Module1.GetDefaultName(dapiResourceId);
            if (devName == null || String.IsNullOrEmpty(defName))
            {
                // Broken browse data for whatever reason.
                return null;
            }
            // Iterates a copy, so Revalidate can remove the device from the list mid-loop. The
            // names compared are the last values Refresh cached before invalidation.
            foreach (var dev in GetAllInvalidatedDevices())
            {
                if (String.Equals(dev.Name, devName) || String.Equals(dev.DefaultName, defName) || Module1.IsSameDanteDevice(dev, dapiResourceId))
                {
                    dev.Revalidate(dapiResourceId);
                    dev.Refresh();
                    return dev;
                }
            }
            // A live device that matches by handle or identity is re-pointed to the new handle,
            // which moves its registry entry.
            foreach(var dev in ValidInstances.All)
            {
                if (dev.m_dapiResourceId == dapiResourceId || String.Equals(dev.Name, devName) || String.Equals(dev.DefaultName, defName) || Module1.IsSameDanteDevice(dev, dapiResourceId))
                {
                    dev.ReplaceDapiResourceId(dapiResourceId);
                    dev.Refresh();
                    return dev;
                }
            }

            // Checked only before building a new device; a matched existing device is accepted
            // without this check.
            var instanceId = Module1.GetInstanceId(dapiResourceId);
            if (instanceId == null || instanceId.DanteDeviceId == null)
            {
                // Broken browse data for whatever reason.
                return null;
            }

            built = true;
            // The constructor registers the new device in ValidInstances.
            var result = new Device(dapiResourceId);
            result.Refresh();
            return result;
        }

        /// <summary>
        /// Returns a snapshot array, so later registry changes do not affect a caller that is
        /// iterating it.
        /// </summary>
        public static IEnumerable<Device> GetAllValidDevices()
        {
            return ValidInstances.All;
        }

        /// <summary>
        /// Copied under the list lock so callers can iterate while devices are revalidated or
        /// invalidated.
        /// </summary>
        public static IEnumerable<Device> GetAllInvalidatedDevices()
        {
            lock (InvalidatedInstances)
            {
                return InvalidatedInstances.ToArray();
            }
        }

        public DateTime InitialDiscoveryTime { get { return m_initialDiscoveryTime; } }

        public DateTime LastRefreshTime { get { return m_lastRefreshTime; } }

        public bool InContact { get { return !m_lostContact; } }

        public bool LostContact { get { return m_lostContact; } }

        /// <summary>
        /// True once Invalidate has zeroed the handle.
        /// </summary>
        public override bool IsInvalidated { get { lock (m_dapiResourceIdLock) { return !DapiResourceIdIsValid; } } }

        /// <summary>
        /// Depends on Refresh having fetched router info, so it is false before the first refresh
        /// that gets a non-empty value.
        /// </summary>
        public bool IsDanteEnabled { get { return !String.IsNullOrEmpty(RouterInfo); } }

        public string Name { get { lock (m_dapiResourceIdLock) { return m_name; } } }

        public string DefaultName { get { lock (m_dapiResourceIdLock) { return m_defaultName; } } }

        /// <summary>
        /// The handle is read under the lock, so Invalidate cannot zero it during the native call,
        /// and 0 is returned when it is already zero. GC.KeepAlive keeps this object reachable
        /// until the native call has returned.
        /// </summary>
        public unsafe BrowseTypes AvailableBrowseTypesOnAllNetworks
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    var p = (db_browse_device*)m_dapiResourceId;
                    if (p != null)
                    {
                        var result = (BrowseTypes)Module1.db_browse_device_get_browse_types(p);
                        GC.KeepAlive(this);
                        return result;
                    }
                    GC.KeepAlive(this);
                }
                return (BrowseTypes)0;
            }
        }

        /// <summary>
        /// Same pattern as AvailableBrowseTypesOnAllNetworks; Version.Null is returned both for an
        /// invalidated device and when the library gives a null pointer.
        /// </summary>
        public unsafe Version ArcpVersion
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    var p = (db_browse_device*)m_dapiResourceId;
                    if (p != null)
                    {
                        var v = Module1.db_browse_device_get_arcp_version(p);
                        GC.KeepAlive(this);
                        return v != null ? new Version(*v) : Version.Null;
                    }
                    GC.KeepAlive(this);
                }
                return Version.Null;
            }
        }

        public unsafe Version ArcpMinVersion
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    var p = (db_browse_device*)m_dapiResourceId;
                    if (p != null)
                    {
                        var v = Module1.db_browse_device_get_arcp_min_version(p);
                        GC.KeepAlive(this);
                        return v != null ? new Version(*v) : Version.Null;
                    }
                    GC.KeepAlive(this);
                }
                return Version.Null;
            }
        }

        public string RouterInfo { get { lock (m_dapiResourceIdLock) { return m_routerInfo; } } }

        public unsafe Version RouterVersion
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    var p = (db_browse_device*)m_dapiResourceId;
                    if (p != null)
                    {
                        var v = Module1.db_browse_device_get_router_version(p);
                        GC.KeepAlive(this);
                        return v != null ? new Version(*v) : Version.Null;
                    }
                    GC.KeepAlive(this);
                }
                return Version.Null;
            }
        }

        public InstanceId DanteInstanceId { get { lock (m_dapiResourceIdLock) { return m_danteInstanceId; } } }

        public Id64 ConMonVendorId { get { lock (m_dapiResourceIdLock) { return m_conMonVendorId; } } }

        public Id64 ManufacturerId { get { lock (m_dapiResourceIdLock) { return m_manufacturerId; } } }

        public string ManufacturerIdCharsAsString { get { lock (m_dapiResourceIdLock) { return m_manufacturerIdCharsAsString; } } }

        public Id64 ModelId { get { lock (m_dapiResourceIdLock) { return m_modelId; } } }

        /// <summary>
        /// Returns 0 without a native call when the device is invalidated.
        /// </summary>
        public unsafe UInt16 SafeModeVersion
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    var p = (db_browse_device*)m_dapiResourceId;
                    if (p != null)
                    {
                        var result = Module1.db_browse_device_get_safe_mode_version(p);
                        GC.KeepAlive(this);
                        return result;
                    }
                    GC.KeepAlive(this);
                }
                return 0;
            }
        }

        public unsafe UInt16 UpgradeModeVersion
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    var p = (db_browse_device*)m_dapiResourceId;
                    if (p != null)
                    {
                        var result = Module1.db_browse_device_get_upgrade_mode_version(p);
                        GC.KeepAlive(this);
                        return result;
                    }
                    GC.KeepAlive(this);
                }
                return 0;
            }
        }

        /// <summary>
        /// Calls the library's reconfirm with fixed arguments 0 and 1 and passes its code through;
        /// an invalidated device returns 5 without calling the library.
        /// </summary>
        public unsafe uint Reconfirm()
        {
            lock (m_dapiResourceIdLock)
            {
                var p = (db_browse_device*)m_dapiResourceId;
                if (p != null)
                {
                    var result = Module1.db_browse_device_reconfirm(p, 0, 1);
                    GC.KeepAlive(this);
                    return result;
                }
                GC.KeepAlive(this);
            }
            return 5;
        }

        /// <summary>
        /// Like Reconfirm, with a single fixed argument of 0 and the same return of 5 for an
        /// invalidated device.
        /// </summary>
        public unsafe uint Reresolve()
        {
            lock (m_dapiResourceIdLock)
            {
                var p = (db_browse_device*)m_dapiResourceId;
                if (p != null)
                {
                    var result = Module1.db_browse_device_reresolve(p, 0);
                    GC.KeepAlive(this);
                    return result;
                }
                GC.KeepAlive(this);
            }
            return 5;
        }

        /// <summary>
        /// Builds a trace string such as Device [id][DDI null][name][default][in contact]. The
        /// state bracket tests invalidation before lost contact, so an invalidated device never
        /// shows a contact state.
        /// </summary>
        public override string ToString()
        {
            using (new Lock(m_dapiResourceIdLock))
            {
                var result = new StringBuilder();
                result.Append("Device [").Append(NetworkNodeId).Append("][");
                if (DanteInstanceId == null)
                {
                    result.Append("DII null");
                }
                else if (DanteInstanceId.DanteDeviceId == null)
                {
                    result.Append("DDI null");
                }
                else
                {
                    result.Append(DanteInstanceId.DanteDeviceId);
                }
                result.Append("][").Append(Name).Append("][").Append(DefaultName).Append("]");
                if (IsInvalidated)
                {
                    result.Append("[invalidated]");
                }
                else if (m_lostContact)
                {
                    result.Append("[lost contact]");
                }
                else
                {
                    result.Append("[in contact]");
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Unlocked read of the current handle, which is zero after Invalidate.
        /// </summary>
        internal nint DapiResourceId { get { return m_dapiResourceId; } }

        /// <summary>
        /// A zero handle marks an invalidated device.
        /// </summary>
        private bool DapiResourceIdIsValid { get { return m_dapiResourceId != 0; } }

        /// <summary>
        /// Only RevalidateOrBuild creates devices. Cached identity fields start null and are filled
        /// by Refresh, and LastRefreshTime stays MinValue until then.
        /// </summary>
        private Device(nint dapiResourceId)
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
            m_initialDiscoveryTime = DateTime.Now;
            m_lastRefreshTime = DateTime.MinValue;
            m_lostContact = false;

            // Self-registers so GetValidDevice can find the device by its handle.
            ValidInstances.Register(m_dapiResourceId, this);
        }

        /// <summary>
        /// Moves the registry entry from the old handle to the new one under the device lock, so
        /// lookups by the old handle stop finding this device.
        /// </summary>
        private void ReplaceDapiResourceId(nint newDapiResourceId)
        {
            lock (m_dapiResourceIdLock)
            {
                ValidInstances.Deregister(m_dapiResourceId);
                m_dapiResourceId = newDapiResourceId;
                ValidInstances.Register(m_dapiResourceId, this);
            }
        }

        /// <summary>
        /// Reverses Invalidate: the device leaves the invalidated list and is registered under the
        /// new handle. A mismatched state is only traced as a warning, and the revalidation still
        /// goes ahead. Takes the device lock before the list lock, the same order Invalidate uses.
        /// </summary>
        internal void Revalidate(nint newDapiResourceId)
        {
            lock (m_dapiResourceIdLock)
            {
                if (!IsInvalidated)
                {
                    Browser.Trace.TraceEvent(TraceEventType.Warning, 0, "Device \"{0}\" is not invalidated.", m_name);
                }
                lock (InvalidatedInstances)
                {
                    if (!InvalidatedInstances.Remove(this))
                    {
                        Browser.Trace.TraceEvent(TraceEventType.Warning, 0, "Device \"{0}\" has been revalidated but is not in the list of invalidated devices.", m_name);
                    }
                }
                m_dapiResourceId = newDapiResourceId;
                ValidInstances.Register(m_dapiResourceId, this);
            }
        }

        /// <summary>
        /// Deregisters the handle, zeroes it and queues the device for revalidation. On an already
        /// invalidated device it only traces, so this path never adds the device to the list twice.
        /// </summary>
        internal override void Invalidate()
        {
            lock (m_dapiResourceIdLock)
            {
                if (IsInvalidated)
                {
                    Browser.Trace.TraceEvent(TraceEventType.Warning, 0, "Device \"{0}\" is not validated.", m_name);
                }
                else
                {
                    if (!ValidInstances.Deregister(m_dapiResourceId))
                    {
                        Browser.Trace.TraceEvent(TraceEventType.Warning, 0, "Device \"{0}\" has been invalidated but is not in the list of validated devices.", m_name);
                    }
                    m_dapiResourceId = 0;
                    lock (InvalidatedInstances)
                    {
                        InvalidatedInstances.Add(this);
                    }
                }
            }
        }

        internal override unsafe void Refresh()
        {
            // Does nothing for an invalidated device, so LastRefreshTime and the cached fields
            // keep their last values.
            lock (m_dapiResourceIdLock)
            {
                if (DapiResourceIdIsValid)
                {
                    m_lastRefreshTime = DateTime.Now;
                    var instanceId = Module1.GetInstanceId(m_dapiResourceId);
                    // A null instance id counts as lost contact only if one was stored before.
                    // Example: the first refresh gets null, stores null and stays in contact, and
                    // a later null also stays in contact. Once an id has been stored, a null sets
                    // m_lostContact instead and all cached fields are kept.
                    if (instanceId != null || m_danteInstanceId == null)
                    {
                        m_danteInstanceId = instanceId;
                        m_lostContact = false;
                        // Identity fields are fetched once and kept for the life of the object,
                        // including across handle changes; only the two names are re-read on every
                        // refresh.
                        if (m_manufacturerId == null)
                        {
                            var dapiResourceId = m_dapiResourceId;
                            var p = (db_browse_device*)dapiResourceId;
                            if (p != null)
                            {
                                var id = Module1.db_browse_device_get_manufacturer_id(p);
                                if (id != null)
                                {
                                    m_manufacturerId = new Id64((byte*)id);
                                    // Reads the same native bytes up to their null terminator.
                                    m_manufacturerIdCharsAsString = new string((sbyte*)id);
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
                        // Router info is fetched again on each refresh until a non-empty value
                        // arrives.
                        if (String.IsNullOrEmpty(m_routerInfo))
                        {
                            m_routerInfo = Module1.GetRouterInfo(m_dapiResourceId);
                        }
                        m_name = Module1.GetDeviceName(m_dapiResourceId);
                        m_defaultName = Module1.GetDefaultName(m_dapiResourceId);
                    }
                    else
                    {
                        // We _were_ in contact with the device, but we have now definitively lost it.
                        m_lostContact = true;
                    }
                    GC.KeepAlive(this);
                }
            }
        }
    }
}
