/*
 * Holds two fixed Id64 values and yields them in order, the top router id then the router lock id.
 * Each enumeration of AttachConnection starts a fresh iterator, so callers can enumerate it
 * repeatedly.
 */
using System.Collections.Generic;

using SolteRen;

namespace ZenleLin.Driver
{
    internal static class RegistryLoader
    {
        private static readonly Id64 _topRouterId = new Id64(new byte[] { 0, 0, 0, 0, 6, 45, 21, 17 });
        private static readonly Id64 _routerLockId = new Id64(new byte[] { 0, 0, 0, 0, 6, 45, 147, 33 });

        public static IEnumerable<Id64> AttachConnection
        {
            get
            {
                yield return _topRouterId;
                yield return _routerLockId;
            }
        }
    }
}
