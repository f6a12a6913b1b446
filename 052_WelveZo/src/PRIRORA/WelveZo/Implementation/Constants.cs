using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Constants used throughout the PRIRORA Vendor library.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Vendor ID of PRIRORA for Dante.
        /// </summary>
        public static VendorId JalveVikId { get { return new VendorId(new byte[] { (byte)'S', (byte)'S', (byte)'L' }); } }
    }
}
