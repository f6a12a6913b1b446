/*
 * Caches transmit-side latency and frames-per-packet figures read from the device handle, and
 * completes pending performance requests. The constructor calls Refresh, so the values are filled
 * in at creation whenever the resource id is non-zero. On a response the matching request is
 * removed and processed, and only then is the cache refreshed. Invalidate zeroes the id, after
 * which Refresh leaves the last values in place.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolteRen.Routing
{
    public class DeviceTxProperties
    {
        private object m_lock;
        private IntPtr m_dapiResourceId;
        private uint m_defaultLatency;
        private uint m_minimumLatency;
        private ushort m_framesPerPacket;
        /// <summary>
        /// Pending requests keyed by native request id; read and changed only inside m_lock.
        /// </summary>
        private RequestCollection<PerformanceRequest> m_performanceRequests;

        internal DeviceTxProperties(IntPtr dapiResourceId)
        {
            m_lock = new object();
            m_dapiResourceId = dapiResourceId;
            m_performanceRequests = new RequestCollection<PerformanceRequest>();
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

        public ushort FramesPerPacket
        {
            get
            {
                ushort result;
                using (new Lock(m_lock))
                {
                    result = m_framesPerPacket;
                }
                return result;
            }
        }

        internal unsafe void HandleSetMulticastPerformanceResponse(void* requestId, uint result)
        {
            using (new Lock(m_lock))
            {
                // A response with no matching pending request is dropped. Because the request is
                // removed first, a duplicate response is also dropped.
                var request = m_performanceRequests.GetById(requestId);
                if (request != null)
                {
                    m_performanceRequests.Remove(request);
                    // ProcessResponse runs before Refresh, unlike in DeviceRxProperties. Any
                    // property read during processing returns the values cached before this
                    // response.
                    request.ProcessResponse((Result)result);
                    Refresh();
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
                if (m_dapiResourceId != IntPtr.Zero)
                {
                    // Resolves the device handle again for each of the three reads rather than
                    // once.
                    m_defaultLatency = Module1.dr_device_get_tx_latency_us(Module1.ToDeviceHandle(m_dapiResourceId));
                    m_minimumLatency = Module1.dr_device_get_tx_latency_min_us(Module1.ToDeviceHandle(m_dapiResourceId));
                    m_framesPerPacket = Module1.dr_device_get_tx_fpp(Module1.ToDeviceHandle(m_dapiResourceId));
                }
            }
            GC.KeepAlive(this);
        }
    }
}
