/*
 * Holds one shared DockingPaneTypeOutlineAttribute for EventInputAction, reached through the
 * static SelectAddin property. The private constructor blocks any other instance, and the Lazy
 * field builds this one on the first read of SelectAddin.
 */
using PRIRORA.RoutingEngine.IO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik.InputActionLib;
using System;

namespace IOActionManagement
{
    internal sealed class AspectOptionsOutlineAttribute : DockingPaneTypeOutlineAttribute<EventInputAction>
    {
        private AspectOptionsOutlineAttribute() { }

        // LOCKCACHE: A working alternative that is thread-safe and efficient after first caller.
        private static readonly System.Lazy<AspectOptionsOutlineAttribute> parentPath =
            new System.Lazy<AspectOptionsOutlineAttribute>(
                () => new AspectOptionsOutlineAttribute());

        /// <summary>
        /// Every read returns the same object, because Lazy runs the factory lambda once and caches
        /// its result.
        /// </summary>
        public static AspectOptionsOutlineAttribute SelectAddin { get { return parentPath.Value; } }
    }
}
