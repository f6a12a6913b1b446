/*
 * Keeps two fixed Id64 values, each built from an eight-byte array, and exposes them through All.
 */
namespace ZenleLin.Driver
{
    using System.Collections.Generic;
    using SolteRen;

    internal static class ZenleLinDeviceIds
    {
        private static readonly Id64 FirstId = new Id64(new byte[] { 0, 0, 0, 0, 6, 45, 21, 17 });
        private static readonly Id64 SecondId = new Id64(new byte[] { 0, 0, 0, 0, 6, 45, 147, 33 });

        /// <summary>
        /// An iterator: each enumeration yields FirstId then SecondId, the same static instances
        /// every time.
        /// </summary>
        public static IEnumerable<Id64> All
        {
            get
            {
                yield return FirstId;
                yield return SecondId;
            }
        }
    }
}
