/*
 * Wraps one native client configuration created from a client name. The constructor marshals the
 * name into a native string held by a marshal context, passes it to the native create call and
 * keeps the returned handle. The setters forward channel switches, sent as 1 or 0, and a port
 * number straight to that handle. GetHandle lends the raw pointer to other code in the assembly.
 * Dispose(true) releases the marshaled name and then deletes the native config, while
 * Dispose(false) only deletes the config.
 */
using msclr.interop;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace SolteRen.ConMon
{

    public class ClientConfig : IDisposable
    {
        /// <summary>
        /// Set to null once the native config is deleted, which makes a second Dispose skip the
        /// delete call.
        /// </summary>
        unsafe conmon_client_config* m_handle;
        string m_name;
        /// <summary>
        /// Owns the native copy of the name that m_nameChars points into, so that pointer is valid
        /// only while this context exists.
        /// </summary>
        marshal_context m_marshalContext;
        unsafe sbyte* m_nameChars;
        uint DefaultRequestLimit;
        private uint requestLimit;

        /// <summary>
        /// A native config for a client of the given name, which is kept marshaled until Dispose.
        /// </summary>
        public unsafe ClientConfig(string name)
        {
            m_name = name;
            m_marshalContext = new marshal_context();
            m_nameChars = m_marshalContext.marshal_as(name);
            // The name pointer passed here stays valid after the call because m_marshalContext is
            // kept as a field until Dispose.
            m_handle = Module1.conmon_client_config_new(m_nameChars);
        }


        private unsafe void UnmarshalString()
        {
            marshal_context marshalContext = m_marshalContext;
            if (marshalContext != null)
            {
                // The pointer is cleared before its backing context is disposed, so no field is
                // left pointing at released name storage.
                m_nameChars = null;
                ((IDisposable)marshalContext).Dispose();
                m_marshalContext = null;
            }

            // Runs even when the context was already released, so a repeated Dispose(true) still
            // reaches the null check on the handle.
            FreeUnmanagedResourcesInner();
        }

        public string Name
        {
            get { return m_name; }
        }

        public uint RequestLimit
        {
            get { return requestLimit; }
            set { requestLimit = value; }
        }

        public unsafe void SetMeteringChannelEnabled([MarshalAs(UnmanagedType.U1)] bool state)
        {
            // The native setter takes an unsigned flag: true becomes 1 and false becomes 0.
            Module1.conmon_client_config_set_metering_channel_enabled(m_handle, (!state) ? 0u : 1u);
            // Keeps this object reachable until the native call using m_handle has returned.
            GC.KeepAlive(this);
        }

        public unsafe void SetMeteringChannelPort(ushort portNumber)
        {
            Module1.conmon_client_config_set_metering_channel_port(m_handle, portNumber);
            GC.KeepAlive(this);
        }

        public unsafe void SetAllowMeteringChannelInitFailure([MarshalAs(UnmanagedType.U1)] bool state)
        {
            Module1.conmon_client_config_allow_metering_channel_init_failure(m_handle, (!state) ? 0u : 1u);
            GC.KeepAlive(this);
        }

        public unsafe void SetSerialChannelEnabled([MarshalAs(UnmanagedType.U1)] bool state)
        {
            Module1.conmon_client_config_set_serial_channel_enabled(m_handle, (!state) ? 0u : 1u);
            GC.KeepAlive(this);
        }

        public unsafe void SetVendorBroadcastChannelEnabled([MarshalAs(UnmanagedType.U1)] bool state)
        {
            Module1.conmon_client_config_set_vendor_broadcast_channel_enabled(m_handle, (!state) ? 0u : 1u);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns the pointer without handing over ownership: it is null after disposal, and the
        /// delete stays with this class.
        /// </summary>
        internal unsafe conmon_client_config* GetHandle()
        {
            return m_handle;
        }

        private unsafe void FreeUnmanagedResourcesInner()
        {
            var handle = m_handle;

            if (handle != null)
            {
                Module1.conmon_client_config_delete(handle);
                m_handle = null;
            }

            GC.KeepAlive(this);
        }


        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The managed path frees the marshaled name and, through UnmarshalString, the
                // native config too, so it returns here.
                UnmarshalString();
                return;
            }

            FreeUnmanagedResourcesInner();
        }

        public void Dispose()
        {
            Dispose(true);
            // Both resources are already released at this point, so the finalization pass is
            // suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
