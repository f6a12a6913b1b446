/*
 * Owns a native dapi pointer and frees it when disposed. Dispose() calls Dispose(true), which
 * calls Invalidate only when the pointer is non-zero. Invalidate deletes the native object through
 * db_manager.dapi_delete and then stores zero. Id and Dapi both return that same pointer, Id as an
 * IntPtr and Dapi cast to dapi*. SetTrace keeps one trace source in a static field shared by all
 * instances.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SolteRen.Browsing;

namespace SolteRen
{
    /// <summary>
    /// Class representing operations that can subsequently be attempted on the network(s).
    /// </summary>
    public class DapiEnvironment : IDisposable
    {
        public static void SetTrace(TraceSource traceSource)
        {
            s_traceSource = traceSource;
        }


        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                if (Id.ToPointer() != null)
                {
                    Invalidate();
                }
            }
        }


        [return: MarshalAs(UnmanagedType.I1)]
        private unsafe bool Invalidate()
        {
            dapi* dapi = (dapi*)(Id.ToPointer());
            if (dapi == null)
            {
                return false;
            }

            db_manager.dapi_delete(dapi);

            var id = new IntPtr(0);
            // Storing zero after deletion makes a repeated Dispose do nothing and makes Dapi
            // return null rather than a freed pointer.
            m_id = id;

            return true;
        }


        internal IntPtr Id
        {
            get
            {
                return m_id;
            }
        }


        internal unsafe dapi* Dapi
        {
            get
            {
                return (dapi*)(Id.ToPointer());
            }
        }


        /// <summary>
        /// Releases the native environment held by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        private static TraceSource s_traceSource;


        private IntPtr m_id;
    }
}
