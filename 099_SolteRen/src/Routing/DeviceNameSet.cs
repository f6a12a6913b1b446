/*
 * Caches the names a device carries: a browsed name fixed at construction, plus a name, an actual
 * name, an advertised name and an on-open name. Refresh copies those four from the device handle
 * that Module1 resolves from the stored resource id. Refresh and Invalidate write them inside an
 * m_lock scope, and each string getter reads inside one, so a reader never sees a half-written
 * field. The conflict flag is kept apart from this and is read and written outside the lock.
 * ToString and ToFullString only read through the getters.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace SolteRen.Routing
{
    public class DeviceNameSet
    {
        /// <summary>
        /// Shared instance with a zero resource id and an empty browsed name, so HasBrowsedName is
        /// false for it.
        /// </summary>
        internal static DeviceNameSet Blank = new DeviceNameSet(IntPtr.Zero, string.Empty);

        private IntPtr m_dapiResourceId;
        private readonly object m_lock;
        private readonly string m_browsedName;
        private string m_name;
        private string m_actualName;
        private string m_advertisedName;
        private string m_nameOnOpen;
        /// <summary>
        /// Written only by SetConflictStatus and reset by Invalidate; it is never touched by
        /// Refresh.
        /// </summary>
        private bool m_isInConflict;

        internal DeviceNameSet(IntPtr dapiResourceId, string browsedName)
        {
            m_dapiResourceId = dapiResourceId;
            m_lock = new object();
            m_browsedName = browsedName;
            m_name = string.Empty;
            m_actualName = string.Empty;
            m_advertisedName = string.Empty;
            m_nameOnOpen = string.Empty;
            m_isInConflict = false;
        }

        /// <summary>
        /// Invalidate this DeviceNameSet, so its name values should no longer be used.
        /// </summary>
        internal void Invalidate()
        {
            using (new Lock(m_lock))
            {
                // Clears every refreshed name and the conflict flag but leaves m_browsedName,
                // which is readonly, so BrowsedName and HasBrowsedName keep their values after
                // invalidation.
                m_dapiResourceId = IntPtr.Zero;
                m_name = string.Empty;
                m_actualName = string.Empty;
                m_advertisedName = string.Empty;
                m_nameOnOpen = string.Empty;
                m_isInConflict = false;
            }
        }

        public bool HasBrowsedName
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // False for both a null and an empty browsed name.
                var result = !string.IsNullOrEmpty(m_browsedName);
                return result;
            }
        }

        public string BrowsedName
        {
            get { return m_browsedName; }
        }

        public string Name
        {
            get
            {
                string result;
                using (new Lock(m_lock))
                {
                    result = m_name;
                }
                return result;
            }
        }

        public string ActualName
        {
            get
            {
                string result;
                using (new Lock(m_lock))
                {
                    result = m_actualName;
                }
                return result;
            }
        }

        public string AdvertisedName
        {
            get
            {
                string result;
                using (new Lock(m_lock))
                {
                    result = m_advertisedName;
                }
                return result;
            }
        }

        public string NameOnOpen
        {
            get
            {
                string result;
                using (new Lock(m_lock))
                {
                    result = m_nameOnOpen;
                }
                return result;
            }
        }

        public bool IsInConflict
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_isInConflict;
            }
        }

        public override string ToString()
        {
            // Falls back from Name to NameOnOpen to the browsed name and tags the fallback. An
            // empty Name with NameOnOpen "X" gives "[[Opn] X]". If both are empty and the browsed
            // name is "B", the result is "[[Brw] B]". With no fallback there is no tag at all.
            var name = Name;
            string prefix = string.Empty;
            if (string.IsNullOrEmpty(name))
            {
                name = NameOnOpen;
                prefix = "[[Opn] ";
                if (string.IsNullOrEmpty(name))
                {
                    prefix = "[[Brw] ";
                    name = m_browsedName;
                }
            }

            StringBuilder sb = new StringBuilder();
            if (prefix != string.Empty)
            {
                sb.Append(prefix);
            }
            sb.Append(name);
            if (prefix != string.Empty)
            {
                sb.Append("]");
            }

            var actual = ActualName;
            // The actual and advertised names are compared with the name chosen above, fallback
            // included. Name "Mixer" with ActualName "Mixer-2" gives "Mixer [[Act] Mixer-2]". An
            // actual name equal to "Mixer" is left out.
            if (!string.IsNullOrEmpty(actual) && !actual.Equals(name))
            {
                sb.Append(" [").Append("[Act] ").Append(actual).Append("]");
            }

            var advertised = AdvertisedName;
            if (!string.IsNullOrEmpty(advertised) && !advertised.Equals(name))
            {
                sb.Append(" [").Append("[Adv] ").Append(advertised).Append("]");
            }
            return sb.ToString();
        }

        public string ToFullString()
        {
            StringBuilder sb = new StringBuilder();
            string browsed;
            // Each field is shown as [Label:value], with "<null>" for both null and empty. A fresh
            // Blank instance starts with "[BrowsedName:<null>][Name:<null>]".
            if (string.IsNullOrEmpty(m_browsedName))
            {
                browsed = "<null>";
            }
            else
            {
                browsed = m_browsedName;
            }
            sb.Append("[").Append("BrowsedName:").Append(browsed).Append("]");

            string name;
            if (string.IsNullOrEmpty(Name))
            {
                name = "<null>";
            }
            else
            {
                name = Name;
            }
            sb.Append("[").Append("Name:").Append(name).Append("]");

            string actual;
            if (string.IsNullOrEmpty(ActualName))
            {
                actual = "<null>";
            }
            else
            {
                actual = ActualName;
            }
            sb.Append("[").Append("ActualName:").Append(actual).Append("]");

            string advertised;
            if (string.IsNullOrEmpty(AdvertisedName))
            {
                advertised = "<null>";
            }
            else
            {
                advertised = AdvertisedName;
            }
            sb.Append("[").Append("AdvertisedName:").Append(advertised).Append("]");

            string nameOnOpen;
            if (string.IsNullOrEmpty(NameOnOpen))
            {
                nameOnOpen = "<null>";
            }
            else
            {
                nameOnOpen = NameOnOpen;
            }
            sb.Append("[").Append("NameOnOpen:").Append(nameOnOpen).Append("]");

            return sb.ToString();
        }

        internal unsafe void Refresh()
        {
            using (new Lock(m_lock))
            {
                // The whole refresh runs inside the m_lock scope, so readers see either the old
                // set of names or the new one. The ToString calls used in the warnings open nested
                // scopes on the same m_lock.
                var deviceHandle = Module1.ToDeviceHandle(m_dapiResourceId);
                if (deviceHandle != null)
                {
                    var nameUnSafe = Module1.dr_device_get_name(deviceHandle);
                    if (nameUnSafe == null)
                    {
                        // Only traces a warning; the conversion and assignment below still run for
                        // this value.
                        Device.Trace.TraceEvent(TraceEventType.Warning, 0, "DeviceNameSet->Refresh: device handle was not null, but dr_device_get_name returned nullptr.");
                    }
                    var name = new string(nameUnSafe);
                    m_name = name;
                    if (string.IsNullOrEmpty(name))
                    {
                        Device.Trace.TraceEvent(TraceEventType.Warning, 0, "DeviceNameSet->Refresh: device handle was not null, but m_name is null or empty.");
                    }

                    var actual = new string(Module1.dr_device_get_actual_name(deviceHandle));
                    m_actualName = actual;
                    if (string.IsNullOrEmpty(actual))
                    {
                        // ToString here shows m_name and m_actualName just read, while the
                        // advertised and on-open parts still show the values from the previous
                        // refresh.
                        Device.Trace.TraceEvent(TraceEventType.Warning, 0, "DeviceNameSet->Refresh: m_actualName is null or empty for {0}.", ToString());
                    }

                    var advertised = new string(Module1.dr_device_get_advertised_name(deviceHandle));
                    m_advertisedName = advertised;
                    if (string.IsNullOrEmpty(advertised))
                    {
                        Device.Trace.TraceEvent(TraceEventType.Warning, 0, "DeviceNameSet->Refresh: m_advertisedName is null or empty for {0}.", ToString());
                    }

                    var onOpen = new string(Module1.dr_device_get_connect_name(deviceHandle));
                    m_nameOnOpen = onOpen;
                    if (string.IsNullOrEmpty(onOpen))
                    {
                        Device.Trace.TraceEvent(TraceEventType.Warning, 0, "DeviceNameSet->Refresh: m_nameOnOpen is null or empty for {0}.", ToString());
                    }
                }
                else
                {
                    // Without a handle no field is changed, so the cached names remain whatever
                    // they were before.
                    Device.Trace.TraceEvent(TraceEventType.Warning, 0, "DeviceNameSet->Refresh deviceHandle is null: {0}", ToString());
                }
            }
            GC.KeepAlive(this);
        }

        internal void SetConflictStatus([MarshalAs(UnmanagedType.U1)] bool conflictStatus)
        {
            // Sets the flag without m_lock, unlike the name fields.
            m_isInConflict = conflictStatus;
        }
    }
}
