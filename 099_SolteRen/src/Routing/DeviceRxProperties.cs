/*
 * Caches receive-side latency and frames-per-packet figures read from the device handle, and
 * completes pending performance and network-latency requests. The constructor calls Refresh, so
 * the values are filled in at creation whenever the resource id is non-zero. Each response handler
 * finds the pending request by id, removes it, refreshes the cache and then passes the result code
 * to the request. As a result, a request's response processing already sees the new values.
 * Invalidate zeroes the id, after which Refresh leaves every cached value as it was.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolteRen.Routing
{
    public class DeviceRxProperties
    {
        private object m_lock;
        private IntPtr m_dapiResourceId;
        private uint m_defaultLatency;
        private uint m_maximumLatency;
        private uint m_minimumLatency;
        private uint m_defaultNetworkLatency;
        private ushort m_preferredFramesPerPacket;
        private ushort m_minimumFramesPerPacket;

        /// <summary>
        /// Pending requests, looked up by the native request id when a response arrives. Both
        /// collections are read and changed only inside m_lock.
        /// </summary>
        private RequestCollection<PerformanceRequest> m_performanceRequests;
        private RequestCollection<NetworkLatencyRequest> m_networkLatencyRequests;

        internal DeviceRxProperties(IntPtr deviceId)
        {
            m_lock = new object();
            m_dapiResourceId = deviceId;
            m_performanceRequests = new RequestCollection<PerformanceRequest>();
            m_networkLatencyRequests = new RequestCollection<NetworkLatencyRequest>();
            // Runs after the fields are set. If the id is IntPtr.Zero, Refresh skips the reads and
            // every property returns 0, the default value.
            Refresh();
        }

        public uint DefaultLatency
        {
            get
            {
                uint result;
                using (new Lock(m_lock))
                {
                    result = m_defaultLatency;
                }
                return result;
            }
        }

        public uint MaximumLatency
        {
            get
            {
                uint result;
                using (new Lock(m_lock))
                {
                    result = m_maximumLatency;
                }
                return result;
            }
        }

        public uint MinimumLatency
        {
            get
            {
                uint result;
                using (new Lock(m_lock))
                {
                    result = m_minimumLatency;
                }
                return result;
            }
        }

        public uint DefaultNetworkLatency
        {
            get
            {
                uint result;
                using (new Lock(m_lock))
                {
                    result = m_defaultNetworkLatency;
                }
                return result;
            }
        }

        public ushort PreferredFramesPerPacket
        {
            get
            {
                ushort result;
                using (new Lock(m_lock))
                {
                    result = m_preferredFramesPerPacket;
                }
                return result;
            }
        }

        public ushort MinFramesPerPacket
        {
            get
            {
                ushort result;
                using (new Lock(m_lock))
                {
                    result = m_minimumFramesPerPacket;
                }
                return result;
            }
        }

        internal unsafe void HandleSetPerformanceResponse(void* requestId, uint result)
        {
            using (new Lock(m_lock))
            {
                // An id with no pending request is ignored. The request is removed before
                // processing, so a repeated response for the same id finds nothing and does
                // nothing.
                var request = m_performanceRequests.GetById(requestId);
                if (request != null)
                {
                    m_performanceRequests.Remove(request);
                    // Refresh runs before ProcessResponse, so values read during response
                    // processing are already updated. Its m_lock scope nests inside the one opened
                    // here.
                    Refresh();
                    // The raw uint from the native side is cast directly to Result, without a
                    // range check.
                    request.ProcessResponse((Result)result);
                }
            }
        }

        internal unsafe void HandleSetNetworkLatencyResponse(void* requestId, uint result)
        {
            using (new Lock(m_lock))
            {
                var request = m_networkLatencyRequests.GetById(requestId);
                if (request != null)
                {
                    m_networkLatencyRequests.Remove(request);
                    // Same order as the performance handler: remove, refresh, then process, so the
                    // latency the request's processing reads is current.
                    Refresh();
                    request.ProcessResponse((Result)result);
                }
            }
        }

        internal bool Invalidated
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (m_dapiResourceId == IntPtr.Zero); }
        }

        internal void Invalidate()
        {
            using (new Lock(m_lock))
            {
                m_dapiResourceId = IntPtr.Zero;
            }
        }

        internal unsafe void Refresh()
        {
            using (new Lock(m_lock))
            {
                // A zero id skips all reads, so after Invalidate the properties keep returning the
                // last values read.
                if (m_dapiResourceId != IntPtr.Zero)
                {
                    dr_device* deviceHandle = Module1.ToDeviceHandle(m_dapiResourceId);
                    m_defaultLatency = Module1.dr_device_get_rx_latency_us(deviceHandle);
                    m_maximumLatency = Module1.dr_device_get_rx_latency_max_us(deviceHandle);
                    m_minimumLatency = Module1.dr_device_get_rx_latency_min_us(deviceHandle);
                    m_defaultNetworkLatency = Module1.dr_device_get_rx_latency_network_us(deviceHandle);
                    m_preferredFramesPerPacket = Module1.dr_device_get_rx_fpp(deviceHandle);
                    m_minimumFramesPerPacket = Module1.dr_device_get_rx_fpp_min(deviceHandle);
                }
            }
            GC.KeepAlive(this);
        }
    }
}
