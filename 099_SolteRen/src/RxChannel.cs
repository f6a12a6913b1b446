/*
 * Wraps one native receive channel behind an IntPtr handle and exposes its name, mute,
 * subscription details, staleness and connection counts. Native accesses take m_lock and check the
 * subclass's Invalidated flag before converting m_id to the native pointer. ClearHandle zeroes
 * m_id under the same lock, so it cannot race a call in progress. Invalidated reads fall back to
 * empty or default values, except the connection counts, which throw. Change requests run through
 * ProcessRequest, and RefreshProperties raises the change events after the lock is released.
 */
using System;
using System.Diagnostics;

using SolteRen.Routing;

namespace SolteRen
{
    namespace Routing
    {
        //-------------------------------------------------------------------------------------------

        /// <summary>Represents a channel on a device, from which audio can be received.</summary>
        public abstract class RxChannel : Channel, IDisposable
        {
            /// <summary>
            /// Shared by all RxChannel instances and set by subclasses through SetTrace; the error
            /// paths trace through it.
            /// </summary>
            private static System.Diagnostics.TraceSource s_traceSource;
            private IntPtr m_id;
            /// <summary>
            /// Guards m_id and the diagnostic counters that are updated inside it.
            /// </summary>
            private Object m_lock;
            /// <summary>
            /// Diagnostic counters. MarkChannelAsStale counts native stale marks. RefreshProperties
            /// counts every call and the calls that found the channel stale. ResetDiagnosticCounts
            /// sets all three back to 0.
            /// </summary>
            private UInt32 m_markedStaleCount;
            private UInt32 m_refreshPropertiesCount;
            private UInt32 m_foundStaleCount;

            /// <summary>
            /// Wraps the Dante API channel behind the handle.
            /// </summary>
            protected RxChannel(IntPtr id)
            {
                m_id = id;
                m_lock = new Object();
            }

            static protected System.Diagnostics.TraceSource TraceSource
            {
                get { return s_traceSource; }
            }

            static protected void SetTrace(System.Diagnostics.TraceSource traceSource)
            {
                s_traceSource = traceSource;
            }

            /// <summary>
            /// Clearing under m_lock waits for any native call holding the lock to finish before
            /// the handle goes to zero.
            /// </summary>
            private void ClearHandle()
            {
                lock (m_lock)
                {
                    m_id = IntPtr.Zero;
                }
            }

            public override unsafe string Name
            {
                get
                {
                    lock (m_lock)
                    {
                        // Holding the lock across the check and the native call stops ClearHandle
                        // from zeroing the handle between them.
                        if (!Invalidated)
                        {
                            String result;
                            // The native char data is copied into a managed string here, so the
                            // result stays valid after the lock is released.
                            result = new string(Module1.dr_rxchannel_get_name((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer()));
                            // Keeps this channel reachable until after the native call has
                            // returned.
                            GC.KeepAlive(this);
                            return result;
                        }

                        // An invalidated channel reads as an empty name, not null.
                        return string.Empty;
                    }
                }
            }

            public override unsafe bool MuteStatus
            {
                get
                {
                    lock (m_lock)
                    {
                        if (!Invalidated)
                        {
                            Byte result;
                            // Only a native value of exactly 1 means muted; 0 and any other value
                            // read as false.
                            result = (Byte)(Module1.dr_rxchannel_is_muted((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer()) == 1 ? 1 : 0);
                            GC.KeepAlive(this);
                            return result != 0;
                        }

                        return false;
                    }
                }
            }

            public unsafe string SubscriptionName
            {
                get
                {
                    lock (m_lock)
                    {
                        if (!Invalidated)
                        {
                            sbyte* subscription =
                                Module1.dr_rxchannel_get_subscription((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer());
                            GC.KeepAlive(this);

                            // A null native pointer and an invalidated channel both give null, so
                            // callers cannot tell them apart from this value.
                            if (subscription != null)
                            {
                                string result = new string(subscription);
                                return result;
                            }

                            return null;
                        }

                        return null;
                    }
                }
            }

            public unsafe UInt32 SubscriptionLatency
            {
                get
                {
                    lock (m_lock)
                    {
                        if (!Invalidated)
                        {
                            UInt32 result;
                            // Read from the native latency getter. It is 0 when invalidated, the
                            // same value a real zero would give.
                            result = Module1.dr_rxchannel_get_subscription_latency_us((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer());
                            GC.KeepAlive(this);
                            return result;
                        }

                        return 0;
                    }
                }
            }

            public unsafe bool CanSubscribeToHostDevice
            {
                get
                {
                    lock (m_lock)
                    {
                        if (!Invalidated)
                        {
                            Byte result;
                            // As with MuteStatus, only an exact native 1 counts as true.
                            result = (Byte)(Module1.dr_rxchannel_can_subscribe_to_self((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer()) == 1 ? 1 : 0);
                            GC.KeepAlive(this);
                            return result != 0;
                        }

                        return false;
                    }
                }
            }

            public unsafe SolteRen.RxStatus SubscriptionStatus
            {
                get
                {
                    lock (m_lock)
                    {
                        if (!Invalidated)
                        {
                            SolteRen.RxStatus result;
                            // The native status is cast directly to RxStatus; an invalidated
                            // channel gives RxStatus.None instead.
                            result = (SolteRen.RxStatus)Module1.dr_rxchannel_get_status((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer());
                            GC.KeepAlive(this);
                            return result;
                        }

                        return SolteRen.RxStatus.None;
                    }
                }
            }

            public override unsafe void RefreshProperties()
            {
                lock (m_lock)
                {
                    // Counted before the invalidation check, so calls on a disposed channel still
                    // raise RefreshPropertiesCount.
                    m_refreshPropertiesCount++;

                    // An invalidated channel returns here, so no events are raised for it.
                    if (Invalidated)
                        return;

                    // Here any nonzero native value counts as stale, while IsStale requires
                    // exactly 1. For example, a native 2 raises FoundStaleCount, but IsStale reads
                    // false.
                    if (Module1.dr_rxchannel_is_stale((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer()) != 0)
                    {
                        m_foundStaleCount++;
                    }
                }

                // Events are raised after the lock is released, so handlers run without m_lock
                // held. Copying the delegate first means a handler removed on another thread
                // cannot leave a null to invoke.
                System.EventHandler copy =
                    NameChanged;

                if (copy != null)
                    copy(this, System.EventArgs.Empty);

                // The device tells a subscription change as an RX channels change, which refreshes
                // the channels.
                System.EventHandler subscriptionCopy = SubscriptionChanged;
                if (subscriptionCopy != null)
                    subscriptionCopy(this, System.EventArgs.Empty);

                GC.KeepAlive(this);
            }

            /// <summary>
            /// Returns IntPtr.Zero in two cases: silently for an invalidated channel, and with a
            /// traced error when the native call gives null.
            /// </summary>
            public unsafe IntPtr GetHostDeviceHandle()
            {
                lock (m_lock)
                {
                    if (Invalidated)
                        return IntPtr.Zero;

                    dr_rxchannel* thisHandle = (dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer();
                    IntPtr result = new IntPtr(Module1.dr_rxchannel_get_device(thisHandle));

                    if (result == IntPtr.Zero)
                    {
                        s_traceSource.TraceEvent(TraceEventType.Error, 0,
                            "SolteRen.Routing.RxChannel.GetHostDeviceHandle: got NULL IntPtr");
                    }

                    GC.KeepAlive(this);
                    return result;
                }
            }

            public event System.EventHandler NameChanged;

            public event System.EventHandler SubscriptionChanged;

            /// <summary>
            /// Gives the channel this name, or back its default name; the device tells the change
            /// as an RX channels change, which refreshes the channels.
            /// </summary>
            protected unsafe void SetName(ApplyStringRequest request)
            {
                // ProcessRequest runs the lambda synchronously under m_lock, and GetHandle inside
                // it is only reached after the Invalidated check. A request already disposed has a
                // null StringChars, so it sends the same null name as RemoveName.
                ProcessRequest(request, () => Module1.dr_rxchannel_set_name(GetHandle(), request.StringChars));
            }

            protected unsafe void RemoveName(BlankRequest request)
            {
                ProcessRequest(request, () => Module1.dr_rxchannel_set_name(GetHandle(), null));
            }

            /// <summary>
            /// Places the channel in the RENSAVIA67 flow of the SDP descriptor of the subscription's guid, at
            /// its slot.
            /// </summary>
            protected unsafe void SetRensavia67Subscription(Rensavia67SubscriptionRequest request)
            {
                // The marshalled guid lives only inside this using block. It stays valid for the
                // native call because ProcessRequest invokes the lambda before returning, and it
                // is released right after.
                using (var marshalContext = new msclr.interop.marshal_context())
                {
                    ProcessRequest(request, () => Module1.dr_rxchannel_set_rensavia67_subscription(GetHandle(),
                        marshalContext.marshal_as(request.Subscription.SdpGuid), request.Subscription.Slot));
                }
            }

            /// <summary>
            /// Makes the Dante API call on the channel's handle and answers the request with its
            /// result; an invalidated channel answers AUD_ERR_INVALIDSTATE.
            /// </summary>
            private void ProcessRequest(Request request, Func<UInt32> call)
            {
                // A null request can't be answered, so it is only traced and dropped.
                if (request == null)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0}: null request", DebugName);
                    return;
                }

                // This default stands when the lambda is skipped, so no native call is made for an
                // invalidated channel.
                UInt32 result = (UInt32)SolteRen.Result.AUD_ERR_INVALIDSTATE;
                lock (m_lock)
                {
                    if (!Invalidated)
                        result = call();
                }
                // Keeps this object reachable until the native call above has returned.
                GC.KeepAlive(this);
                // The response is processed outside the lock, so whatever ProcessResponse triggers
                // does not run with m_lock held.
                request.ProcessResponse(result);
            }

            public uint MarkedStaleCount
            {
                get { return m_markedStaleCount; }
            }

            public uint RefreshPropertiesCount
            {
                get { return m_refreshPropertiesCount; }
            }

            public uint FoundStaleCount
            {
                get { return m_foundStaleCount; }
            }

            /// <summary>
            /// Clears all three counters together; nothing native changes.
            /// </summary>
            public void ResetDiagnosticCounts()
            {
                m_foundStaleCount = 0;
                m_refreshPropertiesCount = 0;
                m_markedStaleCount = 0;
            }

            internal override unsafe void MarkChannelAsStale()
            {
                lock (m_lock)
                {
                    // Stale marks on an invalidated channel are neither sent nor counted.
                    if (!Invalidated)
                    {
                        m_markedStaleCount++;
                        Module1.dr_rxchannel_mark_stale((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer());
                    }
                }
                GC.KeepAlive(this);
            }

            /// <summary>
            /// Null when invalidated or when the native side returns no device name; otherwise a
            /// managed copy.
            /// </summary>
            protected unsafe string SubscriptionDeviceName
            {
                get
                {
                    lock (m_lock)
                    {
                        if (!Invalidated)
                        {
                            sbyte* result =
                                Module1.dr_rxchannel_get_subscription_device((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer());
                            GC.KeepAlive(this);

                            if (result != null)
                                return new string(result);

                            return null;
                        }

                        return null;
                    }
                }
            }

            /// <summary>
            /// Same null rules as SubscriptionDeviceName, for the channel part of the subscription.
            /// </summary>
            protected unsafe string SubscriptionChannelName
            {
                get
                {
                    lock (m_lock)
                    {
                        if (!Invalidated)
                        {
                            sbyte* result =
                                Module1.dr_rxchannel_get_subscription_channel((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer());
                            GC.KeepAlive(this);

                            if (result != null)
                                return new string(result);

                            return null;
                        }

                        return null;
                    }
                }
            }

            /// <summary>
            /// Takes no lock and makes no Invalidated check. Callers must already hold m_lock and
            /// have checked, as ProcessRequest does; otherwise they get whatever m_id holds, which
            /// is zero after ClearHandle.
            /// </summary>
            internal unsafe dr_rxchannel* GetHandle()
            {
                return (dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer();
            }

            /// <summary>
            /// Returns 0 when invalidated, which callers receive like any other id.
            /// </summary>
            internal override unsafe ushort DanteId
            {
                get
                {
                    lock (m_lock)
                    {
                        if (!Invalidated)
                        {
                            UInt16 result;
                            result = Module1.dr_rxchannel_get_id((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer());
                            GC.KeepAlive(this);
                            return result;
                        }

                        return 0;
                    }
                }
            }

            internal override unsafe bool IsStale
            {
                get
                {
                    lock (m_lock)
                    {
                        if (!Invalidated)
                        {
                            Byte result;
                            // Exactly 1 reads as stale; RefreshProperties uses the looser nonzero
                            // test.
                            result = (Byte)(Module1.dr_rxchannel_is_stale((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer()) == 1 ? 1 : 0);
                            GC.KeepAlive(this);
                            return result != 0;
                        }

                        return false;
                    }
                }
            }

            internal unsafe Byte AvailableConnections
            {
                get
                {
                    lock (m_lock)
                    {
                        // Unlike the other getters, the connection counts throw
                        // ObjectDisposedException instead of returning a default, so callers must
                        // handle invalidated channels.
                        if (Invalidated)
                            throw new System.ObjectDisposedException("RxChannel has been disposed, so available connections can not be obtained");

                        Byte result = Module1.dr_rxchannel_get_connections_available((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer());

                        GC.KeepAlive(this);

                        return result;
                    }
                }
            }

            internal unsafe Byte ActiveConnections
            {
                get
                {
                    lock (m_lock)
                    {
                        if (Invalidated)
                            throw new System.ObjectDisposedException("RxChannel has been disposed, so active connections can not be obtained");

                        Byte result = Module1.dr_rxchannel_get_connections_active((dr_rxchannel*)((IntPtr)m_id.ToPointer()).ToPointer());

                        GC.KeepAlive(this);

                        return result;
                    }
                }
            }

            /// <summary>
            /// Disposing only zeroes the handle; nothing native is released here, and the
            /// non-disposing path does nothing.
            /// </summary>
            protected virtual void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    ClearHandle();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        };

        //-------------------------------------------------------------------------------------------
    }
}
