/*
 * Formats a MAC address as colon-separated hex text and builds a PhysicalAddress from six bytes
 * read out of a message.
 */
using System.Net.NetworkInformation;

using AudioEngine;

namespace PRIRORA.AudioEngineLib
{
    public static class PhysicalAddressExtensions
    {
        internal const int kNumBytes = 6;

        internal static string ToNetStr(this PhysicalAddress physicalAddress)
        {
            var macBytes = physicalAddress.GetAddressBytes();
            // Produces six uppercase two-digit hex bytes, e.g. 00:1A:2B:3C:4D:5E; only the first
            // six bytes are used.
            return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", macBytes[0], macBytes[1], macBytes[2],
                macBytes[3], macBytes[4], macBytes[5]);
        }

        internal static PhysicalAddress ToPhysicalAddress(ConnectionConverter msg)
        {
            var physicalAddressBytes = new byte[kNumBytes];

            for (int idx = 0; idx < kNumBytes; ++idx)
            {
                // Calls RemoveXmlFile once per byte, filling the address in order from the first
                // byte.
                physicalAddressBytes[idx] = msg.RemoveXmlFile();
            }

            return new PhysicalAddress(physicalAddressBytes);
        }
    }
}
