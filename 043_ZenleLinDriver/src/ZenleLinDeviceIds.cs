/*
 * Exposes two fixed Id64 values, each built from an eight-byte array, through one enumerable.
 */
namespace ZenleLin.Driver
{
    using System.Collections.Generic;
    using SolteRen;

    internal static class ZenleLinDeviceIds
    {
        private static readonly Id64 FirstDeviceId = new Id64(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x06, 0x2d, 0x15, 0x11 });

        private static readonly Id64 SecondDeviceId = new Id64(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x06, 0x2d, 0x93, 0x21 });

        /// <summary>
        /// An iterator, so each enumeration yields FirstDeviceId and then SecondDeviceId afresh.
        /// </summary>
        public static IEnumerable<Id64> All
        {
            get
            {
                yield return FirstDeviceId;
                yield return SecondDeviceId;
            }
        }
    }
}
