/*
 * Wraps one native devices structure. The constructor creates it, registers the object in the
 * static Instances registry under its handle, hooks the device-changed callback and applies the
 * request limit. Later calls convert m_handle back to the native pointer, and a zero handle marks
 * an object whose creation failed or whose handle was released. Dispose or the finalizer deletes
 * the native structure once, deregisters it and zeroes the handle. GC.KeepAlive after native calls
 * keeps the finalizer from deleting the structure while a call still uses it.
 */
using System;
using System.Diagnostics;

namespace SolteRen
{
    namespace Routing
    {
        public abstract class Devices : IDisposable
        {
            public static Version RoutingVersion = new Version(4, 0, 0);

            /// <summary>
            /// Creates the native devices handle, registers this object for its device callbacks
            /// and sets the request limit; the handle stays zero when the library refuses.
            /// </summary>
            protected unsafe Devices(DapiEnvironment dapiEnvironment, UInt32 requestLimit)
            {
                dr_devices* devicesHandle = null;
                UInt32 result = Module1.dr_devices_new_dapi(dapiEnvironment.Dapi, &devicesHandle);
                if (result != (UInt32)Result.AUD_SUCCESS)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0,
                        "Failed to create devices structure with {0}", Module1.ResultToString((SolteRen.Result)(int)result));
                    return;
                }

                m_handle = new IntPtr(devicesHandle);
                Instances.Register(m_handle, this);
                Module1.dr_devices_set_device_changed_callback(devicesHandle, Module1.OnRoutingDeviceChanged);
                Module1.dr_devices_set_request_limit(devicesHandle, requestLimit);
                // The limit is read back rather than taken from the argument, so RequestLimit
                // reports whatever value the native side kept.
                m_requestLimit = Module1.dr_devices_get_request_limit(devicesHandle);
            }

            public UInt32 RequestLimit
            {
                get { return m_requestLimit; }
            }

            private void Destroy()
            {
                ReleaseHandle();
            }

            internal unsafe dr_devices* GetDevicesHandle()
            {
                return (dr_devices*)m_handle.ToPointer();
            }

            protected static void SetTrace(System.Diagnostics.TraceSource traceSource)
            {
                s_traceSource = traceSource;
            }

            protected unsafe void SetRequestLimit(SolteRen.ValueRequest<UInt32> request)
            {
                dr_devices* devicesHandle = (dr_devices*)m_handle.ToPointer();

                // A zero handle, from failed creation or after Dispose, answers the request with
                // AUD_ERR_INVALIDSTATE without touching native code.
                if (devicesHandle == null)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0,
                        "SetRequestLimit failed: Devices object has been invalidated.");

                    request.ProcessResponse(Result.AUD_ERR_INVALIDSTATE);
                    return;
                }

                // An unchanged limit succeeds at once without a native call.
                if (request.Value == m_requestLimit)
                {
                    request.ProcessResponse(Result.AUD_SUCCESS);
                    return;
                }

                Module1.dr_devices_set_request_limit(devicesHandle, request.Value);
                {
                    m_requestLimit = Module1.dr_devices_get_request_limit(devicesHandle);

                    // Success needs the read-back value to equal the request. For example, asking
                    // for 64 and reading back 32 leaves m_requestLimit at 32 and answers
                    // AUD_ERR_RANGE.
                    if (m_requestLimit == request.Value)
                    {
                        s_traceSource.TraceEvent(TraceEventType.Information, 0,
                            "Routing request limit is now {0}.", request.Value);

                        request.ProcessResponse(Result.AUD_SUCCESS);
                    }
                    else
                    {
                        s_traceSource.TraceEvent(TraceEventType.Warning, 0,
                            "Routing request limit of {0} was not accepted ({1} instead).", request.Value, m_requestLimit);

                        request.ProcessResponse(Result.AUD_ERR_RANGE);
                    }
                }
                GC.KeepAlive(this);
            }

            protected unsafe UInt32 PendingRequestCount
            {
                get
                {
                    dr_devices* devicesHandle = (dr_devices*)m_handle.ToPointer();

                    if (devicesHandle == null)
                    {
                        s_traceSource.TraceEvent(TraceEventType.Error, 0,
                            "PendingRequestCount::get failed: Devices object has been invalidated.");

                        // An invalidated object reports 0 pending requests, the same as an idle
                        // one, so callers can't tell the two apart from this value.
                        return 0;
                    }

                    UInt32 value = Module1.dr_devices_num_requests_pending(devicesHandle);
                    GC.KeepAlive(this);

                    return value;
                }
            }

            /// <summary>
            /// A second call finds m_handle zero and does nothing. A failed native delete is only
            /// traced: the handle is still deregistered and zeroed, so it is never deleted twice.
            /// </summary>
            private unsafe void ReleaseHandle()
            {
                if (m_handle != IntPtr.Zero)
                {
                    UInt32 result = Module1.dr_devices_delete((dr_devices*)m_handle.ToPointer());

                    if (result != (UInt32)Result.AUD_SUCCESS)
                    {
                        var args = new Object[1];
                        string resultText = Module1.ResultToString((SolteRen.Result)(int)result);
                        args[0] = resultText;

                        s_traceSource.TraceEvent(TraceEventType.Error, 0,
                            "Failed to delete devices structure with {0}", args);
                    }

                    Instances.Deregister(m_handle);
                    m_handle = IntPtr.Zero;
                }
                GC.KeepAlive(this);
            }

            /// <summary>
            /// Both paths end in ReleaseHandle, so the native structure is released whether the
            /// object is disposed or only finalized.
            /// </summary>
            protected virtual void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    Destroy();
                }
                else
                {
                    ReleaseHandle();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~Devices()
            {
                Dispose(false);
            }

            private IntPtr m_handle;
            /// <summary>
            /// Holds the limit last read back from the native structure; it stays 0 if creation
            /// failed.
            /// </summary>
            private UInt32 m_requestLimit;

            private static System.Diagnostics.TraceSource s_traceSource;
            /// <summary>
            /// Process-wide map from native handle to Devices object, shared by every instance and
            /// filled by the constructor.
            /// </summary>
            internal static DeviceRegistry Instances = new DeviceRegistry(IntPtrEqualityComparer.Instance);
        }
    }
}
