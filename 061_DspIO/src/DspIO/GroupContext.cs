/*
 * Wraps any class implementing IRoutable in a RoutableLeg with index 0, so callers need no
 * registry lookup.
 */
using PRIRORA.RoutingEngine.IO;

namespace DspIO
{
    internal static class GroupContext
    {
        public const int activeManager = 0;

        public static RoutableLeg<T> DisconnectNetwork<T>(this T routable) where T : class, IRoutable
        {
            return new RoutableLeg<T>(routable, 0);
        }
    }
}
