using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Extensions for creating routable control I/O legs.
    /// </summary>        
    internal static class BookmarkCollectionDatabaseEditor
    {
        #region Constants
        /// <summary>
        /// Control I/O always uses leg 0.
        /// </summary>
        public const int controlLeg = 0;
        #endregion


        /// <summary>
        /// Creates an <see cref="RoutableLeg{T}"/> based on the current instance.
        /// </summary>
        /// 
        /// <remarks>Control I/O is assumed to be at leg <value>0</value>.</remarks>
        /// 
        /// <returns>Routable control I/O corresponding to this instance.</returns>
        public static RoutableLeg<T> ExtractControl<T>(this T routable)
            where T : class, IRoutable
        {
            return new RoutableLeg<T>(routable, controlLeg);
        }

    }
}
