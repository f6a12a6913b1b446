using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Extension helpers for pairing a routable with a leg number; every leg made here is numbered
    /// DefaultLeg.
    /// </summary>
    internal static class RoutableExtensions
    {
        /// <summary>
        /// Leg used when wrapping a routable.
        /// </summary>
        public const int DefaultLeg = 0;

        /// <summary>
        /// Wraps a routable in a <see cref="RoutableLeg{T}"/> for its default leg.
        /// </summary>
        public static RoutableLeg<TRoutable> ToLeg<TRoutable>(this TRoutable routable) where TRoutable : class, IRoutable
        {
            // Always leg 0; a routable with several legs needs RoutableLeg built directly for any
            // other leg.
            return new RoutableLeg<TRoutable>(routable, DefaultLeg);
        }
    }
}
