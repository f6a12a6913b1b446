/*
 * Wraps a native devices structure held as a raw handle, exposing its request limit and pending
 * request count and deleting the structure on dispose. A zero handle marks an invalidated object:
 * afterwards the request limit setter answers AUD_ERR_INVALIDSTATE, the pending count returns
 * zero, and further closes do nothing. The last accepted request limit is cached so reads avoid a
 * native call.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SolteRen.Routing
{
    public abstract class Devices : IDisposable
    {
        public static readonly Version RoutingVersion = new Version(4, 0, 0);

        /// <summary>
        /// Handles are compared by pointer value, so each native structure maps to one entry.
        /// </summary>
        internal static DevicesInstanceMap Instances =
            new DevicesInstanceMap(IntPtrEqualityComparer.Instance);


        private static TraceSource s_traceSource;

        private IntPtr m_handle;

        /// <summary>
        /// Cached copy of the native limit, refreshed from native after every change attempt.
        /// </summary>
        private uint m_requestLimit;

        public unsafe uint RequestLimit
        {
            get
            {
                return m_requestLimit;
            }
        }

        private unsafe void CloseHandle()
        {
            dr_devices* routingDevices = (dr_devices*) ((IntPtr) this.m_handle).ToPointer();
            if (routingDevices != null)
            {
                // Deregistering before the native delete means the map never yields a handle whose
                // structure is already freed.
                Instances.Deregister(this.m_handle);

                if (NativeMethods.dr_devices_delete(routingDevices) != 0u)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to delete devices structure.");
                }

                // Zeroing the handle makes repeated Dispose calls no-ops and turns later calls
                // into invalid-state errors.
                this.m_handle = IntPtr.Zero;
            }
        }

        internal unsafe dr_devices* GetDevicesHandle()
        {
            return (dr_devices*) ((IntPtr) this.m_handle).ToPointer();
        }

        protected static void SetTrace(TraceSource traceSource)
        {
            s_traceSource = traceSource;
        }

        protected unsafe void SetRequestLimit(ValueRequest<uint> request)
        {
            dr_devices* routingDevices = (dr_devices*) ((IntPtr) this.m_handle).ToPointer();
            if (routingDevices == null)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "SetRequestLimit failed: Devices object has been invalidated");
                request.ProcessResponse(Result.AUD_ERR_INVALIDSTATE);
                return;
            }

            // A request matching the cached limit succeeds without touching the native structure.
            if (request.Value == m_requestLimit)
            {
                request.ProcessResponse(Result.AUD_SUCCESS);
                return;
            }

            NativeMethods.dr_devices_set_request_limit(routingDevices, request.Value);
            // The limit is read back because native code may not honour the request; asking for 64
            // and reading 32 caches 32, logs a warning and answers AUD_ERR_RANGE.
            m_requestLimit = NativeMethods.dr_devices_get_request_limit(routingDevices);
            if (m_requestLimit == request.Value)
            {
                s_traceSource.TraceEvent(TraceEventType.Information, 0, "Routing request limit is now {0}.", new object[] { request.Value });
                request.ProcessResponse(Result.AUD_SUCCESS);
                return;
            }

            s_traceSource.TraceEvent(TraceEventType.Warning, 0, "Routing request limit of {0} was not accepted ({1} instead).", new object[] { request.Value, m_requestLimit });
            request.ProcessResponse(Result.AUD_ERR_RANGE);
        }

        protected unsafe uint PendingRequestCount
        {
            get
            {
                dr_devices* routingDevices = (dr_devices*) ((IntPtr) this.m_handle).ToPointer();
                if (routingDevices == null)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "PendingRequestCount::get failed: Devices object has been invalidated");
                    // Zero here cannot be told apart from an object with nothing pending.
                    return 0u;
                }
                return NativeMethods.dr_devices_num_requests_pending(routingDevices);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The handle is closed only on the explicit disposing path.
            if (A_0)
            {
                CloseHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
