using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SolteRen.Routing
{
    /// <summary>
    /// Every native call is made under m_lock after an Invalidated check, so the handle cannot be
    /// cleared between the check and its use.
    /// </summary>
    public abstract unsafe class TxChannel : Channel, IDisposable
    {
        protected static void SetTrace(TraceSource traceSource)
        {
            s_traceSource = traceSource;
        }

        static TraceSource s_traceSource;
        nint m_id;
        ValueType m_formats;
        string m_defaultName;
        string m_name;
        object m_lock;

        uint m_markedChannelStaleCount;
        uint m_refreshPropertiesCount;
        uint m_foundStaleCount;

        EventHandler m_nameChanged;

        /// <summary>
        /// Wraps the Dante API channel behind the handle, taking its default name, name and formats.
        /// </summary>
        protected TxChannel(IntPtr id)
        {
            m_id = id;
            m_lock = new object();
            m_defaultName = new string(Module1.dr_txchannel_get_default_name((dr_txchannel*)m_id));
            m_name = new string(Module1.dr_txchannel_get_name((dr_txchannel*)m_id));
            m_formats = new FormatSet(Module1.dr_txchannel_get_formats((dr_txchannel*)m_id));
        }

        /// <summary>
        /// Taking the lock makes clearing wait for any native call on this channel that is in
        /// progress.
        /// </summary>
        private void ClearHandle()
        {
            lock (m_lock)
            {
                m_id = IntPtr.Zero;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void raise_NameChanged(object value0, EventArgs value1)
        {
            // Copies the delegate first so a concurrent remove cannot null it between the check
            // and the call.
            EventHandler eh = m_nameChanged;
            if (eh != null)
                eh(value0, value1);
        }

        public virtual string DefaultName
        {
            get
            {
                lock (m_lock)
                {
                    return m_defaultName;
                }
            }
        }

        public override string Name
        {
            get
            {
                lock (m_lock)
                {
                    return m_name;
                }
            }
        }
        public override ValueType Formats
        {
            get
            {
                lock (m_lock)
                {
                    return m_formats;
                }
            }
        }
        public override bool MuteStatus
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool muted;
                lock (m_lock)
                {
                    // An invalidated channel reports not muted instead of touching the native
                    // handle.
                    if (Invalidated)
                        return false;

                    muted = Module1.dr_txchannel_is_muted((dr_txchannel*)m_id) == 1u;
                }
                // Keeps this object reachable until the native call has returned.
                GC.KeepAlive(this);
                return muted;
            }
        }
        public bool IsEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool enabled;
                lock (m_lock)
                {
                    if (Invalidated)
                        return false;

                    enabled = Module1.dr_txchannel_is_enabled((dr_txchannel*)m_id) == 1u;
                }
                GC.KeepAlive(this);
                return enabled;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasName(string name)
        {
            lock (m_lock)
            {
                if (Invalidated)
                    return false;

                // Throws when name is null; the comparison is ordinal and case-sensitive.
                return name.Equals(Name);
            }
        }

        public void RefreshName()
        {
            bool changed;
            lock (m_lock)
            {
                if (Invalidated)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0} RefreshName: failed to get name handle (Invalidated).", new object[]
                    {
                        DebugName,
                    });
                    return;
                }

                string previousName = m_name;
                // Reads the native name into a new managed string on each refresh, so later native
                // changes do not alter the stored value.
                m_name = new string(Module1.dr_txchannel_get_name((dr_txchannel*)m_id));
                changed = !string.Equals(m_name, previousName);
            }
            // The event fires outside the lock so handlers can read properties or call back in
            // without deadlocking; it fires only when the text actually differs.
            if (changed)
            {
                EventHandler handler = m_nameChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            GC.KeepAlive(this);
        }
        public IntPtr GetHostDeviceHandle()
        {
            IntPtr handle;
            lock (m_lock)
            {
                if (Invalidated)
                    return IntPtr.Zero;

                // Returns the device pointer as an IntPtr; zero also means the channel was
                // invalidated.
                handle = new IntPtr((void*)Module1.dr_txchannel_get_device((dr_txchannel*)m_id));
            }
            GC.KeepAlive(this);
            return handle;
        }

        public event EventHandler NameChanged
        {
            // Synchronized accessors lock on this instance, not on m_lock.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { m_nameChanged = (EventHandler)Delegate.Combine(m_nameChanged, value); }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { m_nameChanged = (EventHandler)Delegate.Remove(m_nameChanged, value); }
        }

        /// <summary>
        /// These counters are read without m_lock and can be stale.
        /// </summary>
        public uint MarkedStaleCount { get { return m_markedChannelStaleCount; } }
        public uint RefreshPropertiesCount { get { return m_refreshPropertiesCount; } }
        public uint FoundStaleCount { get { return m_foundStaleCount; } }

        public void ResetDiagnosticCounts()
        {
            // The reset is not locked, so an increment running at the same time can survive it or
            // be lost.
            m_foundStaleCount = 0;
            m_refreshPropertiesCount = 0;
            m_markedChannelStaleCount = 0;
        }

        internal override void MarkChannelAsStale()
        {
            lock (m_lock)
            {
                if (Invalidated)
                    return;

                // Counts only marks that actually reached the native handle.
                m_markedChannelStaleCount = m_markedChannelStaleCount + 1;
                Module1.dr_txchannel_mark_stale((dr_txchannel*)m_id);
            }
            GC.KeepAlive(this);
        }

        static protected TraceSource TraceSource { get { return s_traceSource; } }

        internal IntPtr GetId()
        {
            return m_id;
        }
        
        internal override ushort DanteId
        {
            get
            {
                ushort id;
                lock (m_lock)
                {
                    // Zero is returned for an invalidated channel.
                    if (Invalidated)
                        return 0;

                    id = Module1.dr_txchannel_get_id((dr_txchannel*)m_id);
                }
                GC.KeepAlive(this);
                return id;
            }
        }
        internal override bool IsStale
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool stale;
                lock (m_lock)
                {
                    if (Invalidated)
                        return false;

                    stale = Module1.dr_txchannel_is_stale((dr_txchannel*)m_id) == 1u;
                }
                GC.KeepAlive(this);
                return stale;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The handle is cleared only on explicit dispose; the finalizer path leaves it
            // untouched.
            if (disposing)
                ClearHandle();
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }   
    }
}
