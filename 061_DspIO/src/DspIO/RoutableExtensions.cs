/*
 * Wraps a routable in a RoutableLeg at token index 0, for callers with no address-derived index.
 */
namespace DspIO
{
    using PRIRORA.RoutingEngine.IO;

    internal static class RoutableExtensions
    {
        public const int DefaultTokenIndex = 0;

        public static RoutableLeg<T> ToLeg<T>(this T routable)
            where T : class, IRoutable
        {
            return new RoutableLeg<T>(routable, DefaultTokenIndex);
        }
    }
}
