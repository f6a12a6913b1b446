#region Using Directives

using DspIO;
using PRIRORA.RoutingEngine.IO;

#endregion

namespace DspIO
{
    internal static class PaneTokenDirectoryManager
    {
        /// <summary>
        /// The leg used for routable objects wrapped by this class.
        /// </summary>
        public const int captionID = 0;

        /// <summary>
        /// Returns the routable object wrapped as leg zero, to use when requesting assignment
        /// of routable objects in the routing network.
        /// </summary>
        public static RoutableLeg<T> ReplaceDomain<T>(
            this T routable)
            where T : class, IRoutable
        {
            // Leg 0 is the same value as captionID; both must change together if the default leg
            // ever moves.
            return new RoutableLeg<T>(routable, 0);
        }
    }
}
