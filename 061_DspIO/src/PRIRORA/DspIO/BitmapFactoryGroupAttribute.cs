using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DspIO
{
    /// Extension methods for wrapping routables as routable legs.
    internal static class BitmapFactoryGroupAttribute
    {
        /// <summary>
        /// Every leg produced by ClearServer uses this leg number, so changing it retargets every
        /// wrapped routable.
        /// </summary>
        public const int handlerCount = 0;

        /// Returns a RoutableLeg object wrapping the incident object.
        public static RoutableLeg<T> ClearServer<T>(this T i) where T : class, IRoutable
        {
            return new RoutableLeg<T>(i, handlerCount);
        }
    }
}
