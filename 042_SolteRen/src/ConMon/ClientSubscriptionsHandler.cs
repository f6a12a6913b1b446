/*
 * Wraps a native client handle, held as an IntPtr, and the Client that owns it: subscribe and
 * unsubscribe requests go to that Client, while subscription state is read straight from native
 * code through Module1. Each native read takes m_lock and checks the handle first, returning 0,
 * null or false once it has been cleared. Invalidate clears the handle under the same lock, so
 * after Invalidate, Destroy or Dispose the readers stop reaching native code. The change handler
 * and trace source are only stored here.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace SolteRen.ConMon
{

    public class ClientSubscriptionsHandler : IDisposable
    {

        /// <summary>
        /// Leaves m_client unset, so the Request methods need an instance built with the internal
        /// constructor.
        /// </summary>
        public ClientSubscriptionsHandler()
        {
            m_dapiClientResourceId = (IntPtr)0;
            m_trace = null;
            m_changesHandlerDelegate = null;
        }

        /// <summary>
        /// The subscriptions of the given client, whose native handle it is; subscription requests
        /// go through that client.
        /// </summary>
        internal ClientSubscriptionsHandler(Client client, IntPtr dapiClientResourceId)
            : this()
        {
            m_client = client;
            m_dapiClientResourceId = dapiClientResourceId;
        }

        /// <summary>
        /// Passes the request unchanged to the owning client; unlike the readers below it takes no
        /// lock and does not look at the handle.
        /// </summary>
        public void RequestSubscribe(SubscriptionRequest request)
        {
            m_client.Subscribe(request);
        }

        public void RequestUnsubscribe(SubscriptionRequest request)
        {
            m_client.Unsubscribe(request);
        }

        public void RequestGlobalSubscribe(GlobalSubscriptionRequest request)
        {
            m_client.GlobalSubscribe(request);
        }

        public void RequestGlobalUnsubscribe(GlobalSubscriptionRequest request)
        {
            m_client.GlobalUnsubscribe(request);
        }

        private unsafe void Destroy()
        {
            if (m_dapiClientResourceId.ToPointer() != null)
            {
                Invalidate();
            }
        }

        public IHandlesClientSubscriptionsChanges ChangeHandler
        {
            get
            {
                return m_changesHandlerDelegate;
            }
            set
            {
                m_changesHandlerDelegate = value;
            }
        }

        public unsafe ushort MaxSubscriptions
        {
            get
            {
                lock (m_lock)
                {
                    if (m_dapiClientResourceId.ToPointer() != null)
                    {
                        // The handle is read and used inside the lock, so Invalidate cannot clear
                        // it partway through this call.
                        return Module1.conmon_client_max_subscriptions((conmon_client*)m_dapiClientResourceId);
                    }
                    return 0;
                }
            }
        }

        public unsafe List<ClientSubscription> AllSubscriptions
        {
            get
            {
                var list = new List<ClientSubscription>();
                lock (m_lock)
                {
                    if (m_dapiClientResourceId.ToPointer() != null)
                    {
                        // Every slot from 0 to max minus one is probed and empty slots come back
                        // as null pointers, so the list can be shorter than the maximum; with a
                        // maximum of 4 and only slots 1 and 3 filled, two wrappers are returned.
                        ushort maxSubscriptions = Module1.conmon_client_max_subscriptions((conmon_client*)m_dapiClientResourceId);
                        
                        for (int index = 0; index < maxSubscriptions; index++)
                        {
                            conmon_client_subscription* nativeSubscriptionPtr = Module1.conmon_client_subscription_at_index((conmon_client*)m_dapiClientResourceId, (ushort)index);
                            if (nativeSubscriptionPtr != null)
                            {
                                // create a ClientSubscription wrapper from native pointer
                                IntPtr intPtr = new IntPtr(nativeSubscriptionPtr);
                                // add it to the list
                                list.Add(new ClientSubscription(intPtr));
                            }
                        }
                        
                        return list;
                    }
                    // A cleared handle gives null rather than an empty list, so callers must
                    // handle both results.
                    return null;
                }
            }
        }

        public unsafe ClientSubscription GetSubscription(ChannelType channelType, string deviceName)
        {
            lock (m_lock)
            {
                if (m_dapiClientResourceId.ToPointer() != null)
                {
                    // Builds a wrapper from the client handle, the channel type and the device
                    // name; this method itself does no native lookup.
                    return new ClientSubscription(m_dapiClientResourceId, channelType, deviceName);
                }
                return null;
            }
        }

        public unsafe bool IsGloballySubscribedOnChannel(ChannelType channelType)
        {
            lock (m_lock)
            {
                if (m_dapiClientResourceId.ToPointer() != null)
                {
                    // The channel type is passed as its ushort value, and any nonzero native
                    // result counts as subscribed.
                    return Module1.conmon_client_is_subscribed_global((conmon_client*)m_dapiClientResourceId, (ushort)channelType) != 0;
                }
                return false;
            }
        }

        internal void SetTraceSource(TraceSource trace)
        {
            m_trace = trace;
        }

        internal unsafe void Invalidate()
        {
            lock (m_lock)
            {
                // Because readers hold the same lock, one that is already running finishes with
                // the old handle before it is cleared.
                m_dapiClientResourceId = (IntPtr)0;
            }
        }

        /// <summary>
        /// Only the disposing path clears the handle; a call with false does nothing.
        /// </summary>
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                if (m_dapiClientResourceId.ToPointer() != null)
                {
                    this.Invalidate();
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        // must be a void*, because it's opaque to managed world
        private IntPtr m_dapiClientResourceId;

        private TraceSource m_trace;

        private IHandlesClientSubscriptionsChanges m_changesHandlerDelegate;

        private Client m_client;

        // for thread-safety
        private object m_lock = new object();

    }

}
