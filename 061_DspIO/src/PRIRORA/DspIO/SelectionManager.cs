/*
 * Wraps a routable object in a RoutableLeg at leg 0, the DefaultLeg, through an extension method.
 */
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DspIO
{
    using System.Diagnostics.CodeAnalysis;

    internal static class SelectionManager
    {
        public const int DefaultLeg = 0;

        public static RoutableLeg<T> JoinDirectory<T>(this T source)
            where T : class, IRoutable
        {
            return new RoutableLeg<T>(source, DefaultLeg);
        }
    }
}
