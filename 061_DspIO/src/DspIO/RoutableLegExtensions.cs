/*
 * Adds a ToRoutableLeg extension that wraps any routable in a RoutableLeg with leg number 0.
 */
namespace DspIO
{
    using PRIRORA.RoutingEngine.IO;
    internal static class RoutableLegExtensions
    {
        public const int DefaultLeg = 0;
        public static RoutableLeg<TRoutable> ToRoutableLeg<TRoutable>(this TRoutable routable) where TRoutable : class, IRoutable
        {
            return new RoutableLeg<TRoutable>(routable, 0);
        }
    }
}
