/*
 * Holds the vendor identifier that tags and routes these messages, and the command codes carried
 * in the second payload byte.
 */
using SolteRen.ConMon;

namespace PRIRORA.DanteZenbeniaVendor.Implementation
{
    public static class Constants
    {
        /// <summary>
        /// Builds a new VendorId on every read.
        /// </summary>
        public static VendorId ZenbeniaVendorId => new VendorId(new byte[] { 0x44, 0x69, 0x67, 0x69, 0x63, 0x6f });

        public enum Command : byte
        {
            SetMicPre = 0x01,
            GetMicPre = 0x02,
            GetAllPre = 0x03,
            GetVer = 0x04,
            StartUpdate = 0x05,
            UpdateCode = 0x06,
            UpdateFpga = 0x07,
            FinishUpdate = 0x08
        }
    }
}
