/*
 * Wraps one native transmit-channel handle, caching its default name, name, formats and labels and
 * forwarding other queries and changes to Module1 calls. Every native call runs under m_lock after
 * checking Invalidated, and ClearHandle zeroes the handle under the same lock, so a call never
 * sees the handle cleared part-way through. When Invalidated is true, queries return false, zero
 * or IntPtr.Zero, and requests are answered with AUD_ERR_INVALIDSTATE. RefreshName and
 * RefreshLabels reread native state and raise their events after leaving the lock. One static
 * TraceSource, set through SetTrace, serves all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SolteRen.Routing
{
    public abstract unsafe class TxChannel : Channel, IDisposable
    {
        /// <summary>
        /// SetTrace must have run before any path that traces, such as an invalidated RefreshName
        /// or a null request, because those paths call s_traceSource directly.
        /// </summary>
        protected static void SetTrace(TraceSource traceSource)
        {
            s_traceSource = traceSource;
        }

        static TraceSource s_traceSource;
        nint m_id;
        /// <summary>
        /// Holds the FormatSet read in the constructor, boxed as a ValueType.
        /// </summary>
        ValueType m_formats;
        string m_defaultName;
        string m_name;
        object m_lock;

        /// <summary>
        /// Diagnostic counters exposed through the properties below; MarkChannelAsStale is what
        /// increments m_markedChannelStaleCount.
        /// </summary>
        uint m_markedChannelStaleCount;
        uint m_refreshPropertiesCount;
        uint m_foundStaleCount;

        EventHandler m_nameChanged;
        Dictionary<int, string> m_labels = new Dictionary<int, string>();

        /// <summary>
        /// Wraps the Dante API channel behind the handle, taking its default name, name and formats.
        /// </summary>
        protected TxChannel(IntPtr id)
        {
            m_id = id;
            m_lock = new object();
            // The native strings are copied into managed strings here. Afterwards, Name changes
            // only through RefreshName, while DefaultName and Formats keep these values.
            m_defaultName = new string(Module1.dr_txchannel_get_default_name((dr_txchannel*)m_id));
            m_name = new string(Module1.dr_txchannel_get_name((dr_txchannel*)m_id));
            m_formats = new FormatSet(Module1.dr_txchannel_get_formats((dr_txchannel*)m_id));
        }

        private void ClearHandle()
        {
            lock (m_lock)
            {
                // Because this takes m_lock, it waits for any native call in progress on the
                // handle to finish before zeroing it.
                m_id = IntPtr.Zero;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void raise_NameChanged(object value0, EventArgs value1)
        {
            // Copying the delegate first keeps a concurrent remove from making it null between the
            // check and the call.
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
                    // An invalidated channel reports unmuted, which callers cannot tell apart from
                    // a channel that really is unmuted.
                    if (Invalidated)
                        return false;

                    // Only a native return of exactly 1 counts as muted.
                    muted = Module1.dr_txchannel_is_muted((dr_txchannel*)m_id) == 1u;
                }
                // Keeps this object reachable until the native call has returned, so it is not
                // collected while its handle is in use.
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

                // Name takes m_lock again, which works because Monitor locks are reentrant. The
                // comparison is ordinal and case-sensitive, and a null name throws.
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
                m_name = new string(Module1.dr_txchannel_get_name((dr_txchannel*)m_id));
                // For example, a previous name "Ch1" with a native reply of "Ch1" raises no event,
                // while a reply of "Mic" raises one.
                changed = !string.Equals(m_name, previousName);
            }
            // Handlers run after m_lock has been released by this method, so they can read the
            // channel's properties freely.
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
        /// <summary>
        /// The channel's labels as last read, by label index. A refresh replaces the dictionary,
        /// it never changes one already handed out.
        /// </summary>
        public Dictionary<int, string> Labels
        {
            get
            {
                lock (m_lock)
                {
                    return m_labels;
                }
            }
        }

        /// <summary>
        /// Raised outside the lock when a refresh read other labels than before.
        /// </summary>
        public event EventHandler LabelsChanged;

        public void RefreshLabels()
        {
            bool changed;
            lock (m_lock)
            {
                if (Invalidated)
                    return;

                var labels = new Dictionary<int, string>();
                uint count = Module1.dr_txchannel_get_num_labels((dr_txchannel*)m_id);
                for (uint i = 0; i < count; ++i)
                {
                    sbyte* label = Module1.dr_txchannel_get_label_at_index((dr_txchannel*)m_id, i);
                    // Indexes whose label pointer is null are skipped, so keys can have gaps: with
                    // three labels and index 1 null, the keys are 0 and 2.
                    if (label != null)
                        labels[(int)i] = new string(label);
                }
                // Except compares key-value pairs, so changed text at the same index counts. For
                // example, old {0:"A"} and new {0:"B"} have equal counts, but Except yields
                // {0:"B"}. Since m_labels starts empty, the first refresh reports a change only if
                // at least one label was read.
                changed = labels.Count != m_labels.Count || labels.Except(m_labels).Any();
                m_labels = labels;
            }
            if (changed)
                LabelsChanged?.Invoke(this, EventArgs.Empty);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Makes the label the channel's only label. The device tells the change as a TX labels
        /// change, which refreshes the labels.
        /// </summary>
        protected void SetLabel(ApplyStringRequest request)
        {
            // The lambda reads m_id when ProcessRequest invokes it under m_lock, not when the
            // lambda is created.
            ProcessRequest(request, () => Module1.dr_txchannel_set_label((dr_txchannel*)m_id, request.StringChars));
        }

        protected void RemoveLabel(BlankRequest request)
        {
            // Removes every label in one native call; of the request, only its response is used.
            ProcessRequest(request, () => Module1.dr_txchannel_remove_labels((dr_txchannel*)m_id));
        }

        /// <summary>
        /// Gives the channel this name, or back its default name; the device tells the change as a
        /// TX labels change, which refreshes the name.
        /// </summary>
        protected void SetName(ApplyStringRequest request)
        {
            ProcessRequest(request, () => Module1.dr_txchannel_set_name((dr_txchannel*)m_id, request.StringChars));
        }

        protected void RemoveName(BlankRequest request)
        {
            ProcessRequest(request, () => Module1.dr_txchannel_set_name((dr_txchannel*)m_id, null));
        }

        /// <summary>
        /// Makes the Dante API call on the channel's handle and answers the request with its
        /// result; an invalidated channel answers AUD_ERR_INVALIDSTATE.
        /// </summary>
        private void ProcessRequest(Request request, Func<uint> call)
        {
            // A null request is only traced: no native call is made and nothing is answered.
            if (request == null)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0}: null request", DebugName);
                return;
            }

            // This default stays when Invalidated is true, so the request is still answered even
            // though no native call was made.
            uint result = (uint)Result.AUD_ERR_INVALIDSTATE;
            lock (m_lock)
            {
                // The native call runs inside the lock, so ClearHandle cannot zero the handle
                // during it.
                if (!Invalidated)
                    result = call();
            }
            GC.KeepAlive(this);
            // The response is sent after the lock is released, so handling it does not hold
            // m_lock.
            request.ProcessResponse(result);
        }

        public IntPtr GetHostDeviceHandle()
        {
            IntPtr handle;
            lock (m_lock)
            {
                // Callers must check for IntPtr.Zero, which is returned for an invalidated
                // channel.
                if (Invalidated)
                    return IntPtr.Zero;

                handle = new IntPtr((void*)Module1.dr_txchannel_get_device((dr_txchannel*)m_id));
            }
            GC.KeepAlive(this);
            return handle;
        }

        public event EventHandler NameChanged
        {
            // Synchronized locks on the instance itself, not on m_lock, so adds and removes are
            // serialised with each other but not with the refresh methods.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { m_nameChanged = (EventHandler)Delegate.Combine(m_nameChanged, value); }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { m_nameChanged = (EventHandler)Delegate.Remove(m_nameChanged, value); }
        }

        public uint MarkedStaleCount { get { return m_markedChannelStaleCount; } }
        public uint RefreshPropertiesCount { get { return m_refreshPropertiesCount; } }
        public uint FoundStaleCount { get { return m_foundStaleCount; } }

        /// <summary>
        /// Clears all three counters; nothing else in this class resets them.
        /// </summary>
        public void ResetDiagnosticCounts()
        {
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

                // Only calls that reach the native mark are counted; calls on an invalidated
                // channel are not.
                m_markedChannelStaleCount = m_markedChannelStaleCount + 1;
                Module1.dr_txchannel_mark_stale((dr_txchannel*)m_id);
            }
            GC.KeepAlive(this);
        }

        static protected TraceSource TraceSource { get { return s_traceSource; } }

        /// <summary>
        /// Returns the raw handle without locking; after ClearHandle it is IntPtr.Zero.
        /// </summary>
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
                    // An invalidated channel reports id 0.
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
                    // An invalidated channel never reports itself as stale.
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
            // Only the explicit Dispose path clears the handle; a call with disposing false does
            // nothing here.
            if (disposing)
                ClearHandle();
        }
        public void Dispose()
        {
            this.Dispose(true);
            // Tells the runtime not to run a finalizer for this object once it has been disposed
            // explicitly.
            GC.SuppressFinalize(this);
        }   
    }
}
