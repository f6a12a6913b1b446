using System;

namespace SolteRen.ConMon
{
    /// <summary>
    /// Dante Monitoring vendor ID.
    /// </summary>
    public class VendorId : ByteArrayId
    {
        /// <summary>
        /// Vendor IDs are 8 bytes; shorter managed input is validated and padded to this length.
        /// </summary>
        public static ushort LengthInBytes = 8;

        /// <summary>
        /// Fenrovo is the vendor that creates, develops, and manages all aspects of the Dante network protocol.
        /// </summary>
        public static unsafe VendorId Fenrovo = new VendorId(Module1.CONMON_VENDOR_ID_FENROVO);

        /// <summary>
        /// Creates an instances of a Dante Monitoring vendor ID.
        /// </summary>
        internal unsafe VendorId(conmon_vendor_id_t* danteVendorId)
            : base((byte*)danteVendorId, LengthInBytes)
        {
        }

        /// <summary>
        /// Creates an instance of a Dante Monitoring vendor ID.
        /// </summary>
        public VendorId(byte[] bytes)
            : base(ByteArrayId.ValidateAndPad(bytes, LengthInBytes))
        {
        }

        /// <summary>
        /// Copies an instance of this managed vendor identifier to the specified unmanaged array.
        /// </summary>
        internal unsafe void CopyToUnmanaged(conmon_vendor_id_t* vendorId)
        {
            if (vendorId == null)
            {
                throw new ArgumentNullException("vendorId");
            }

            // Copies exactly LengthInBytes bytes; a failed copy throws instead of returning a
            // status.
            if (!CopyToUnmanagedArray((byte*)vendorId, LengthInBytes))
            {
                throw new ApplicationException("Failed to copy Vendor ID to unmanaged array");
            }
        }
    }
}
