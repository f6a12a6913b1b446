/*
 * Describes an outgoing message: an optional destination device name, a vendor id, a payload and a
 * description. When a device name is given, it is also marshalled to a native char string owned by
 * a marshal_context. DestinationDeviceNameChars points into that context's memory until Dispose
 * releases it, and after that it is null. A message built without a name has an empty name, a null
 * native pointer and nothing to release.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using msclr.interop;

namespace SolteRen.ConMon
{
    unsafe public class TxMessage : IDisposable
    {
        private string m_destinationDeviceName;
        private marshal_context m_marshalContext;
        private sbyte* m_destinationDeviceNameChars;
        private VendorId m_vendorId;
        private MessagePayload m_payload;
        private string m_description;

        /// <summary>
        /// The vendor id and the payload are required, and null for either throws
        /// ArgumentNullException. The description may be null.
        /// </summary>
        public TxMessage(VendorId vendorId, MessagePayload payload, string description)
        {
            this.m_destinationDeviceName = string.Empty;
            this.m_marshalContext = null;
            this.m_destinationDeviceNameChars = null;

            this.m_vendorId = vendorId;
            this.m_payload = payload;
            this.m_description = description;

            if (vendorId == null) throw new ArgumentNullException("vendorId");
            if (payload == null) throw new ArgumentNullException("payload");
        }

        /// <summary>
        /// A message without a description.
        /// </summary>
        public TxMessage(VendorId vendorId, MessagePayload payload)
            : this(vendorId, payload, null)
        {
        }

        /// <summary>
        /// A message for the named device, without a description.
        /// </summary>
        public TxMessage(string destinationDeviceName, VendorId vendorId, MessagePayload payload)
            : this(destinationDeviceName, vendorId, payload, null)
        {
        }

        /// <summary>
        /// A message for the named device; the name is kept in native form until the message is
        /// disposed.
        /// </summary>
        public TxMessage(string destinationDeviceName, VendorId vendorId, MessagePayload payload, string description)
            : this(vendorId, payload, description)
        {
            // This check runs after the chained constructor has already checked the vendor id and
            // the payload.
            if (destinationDeviceName == null) throw new ArgumentNullException("destinationDeviceName");

            this.m_destinationDeviceName = destinationDeviceName;
            this.m_marshalContext = new marshal_context();
            // The pointer lives only as long as m_marshalContext, so it must not be kept or used
            // after Dispose.
            this.m_destinationDeviceNameChars = this.m_marshalContext.marshal_as(destinationDeviceName);
        }

        /// <summary>
        /// Clears the pointer before disposing the context, so it is never left pointing at freed
        /// memory. It then nulls the context, so a second call does nothing.
        /// </summary>
        private void ReleaseMarshalContext()
        {
            marshal_context context = this.m_marshalContext;
            if (context != null)
            {
                this.m_destinationDeviceNameChars = null;
                ((IDisposable)context).Dispose();
                this.m_marshalContext = null;
            }
        }

        public string DestinationDeviceName
        {
            get { return this.m_destinationDeviceName; }
        }

        /// <summary>
        /// Null when no device name was given, and again after Dispose.
        /// </summary>
        public sbyte* DestinationDeviceNameChars
        {
            get { return this.m_destinationDeviceNameChars; }
        }

        public VendorId VendorId
        {
            get { return this.m_vendorId; }
        }

        public MessagePayload Payload
        {
            get { return this.m_payload; }
        }

        public string Description
        {
            get { return this.m_description; }
        }

        /// <summary>
        /// A null description appends nothing, giving "[dst: name][dscr: ]".
        /// </summary>
        public override string ToString()
        {
            string separator = "]";

            StringBuilder builder = new StringBuilder();
            builder.Append("[dst: ").Append(this.m_destinationDeviceName).Append(separator).
                Append("[dscr: ").Append(this.m_description).Append(separator);
            return builder.ToString();
        }

        /// <summary>
        /// Only the disposing path releases the context. No finalizer is declared here, so a call
        /// with false does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseMarshalContext();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
