using System.Collections.Generic;
using SolteRen;

namespace ZenleLin.Driver
{
    internal static class KnownDeviceIds
    {
        private static readonly Id64 FirstDeviceId = new Id64(new byte[] {0, 0, 0, 0, 6, 45, 21, 17});

        private static readonly Id64 SecondDeviceId = new Id64(new byte[] {0, 0, 0, 0, 6, 45, 147, 33});

        /// <summary>
        /// Yields the two ids in a fixed order and builds a new sequence on each enumeration.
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
