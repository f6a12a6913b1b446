/*
 * Provides one shared VectorStackDirectoryManager for event output actions, which is created
 * lazily on the first read of CleanNetwork.
 */
namespace IOActionManagement
{
    using System;
    using PRIRORA.NetworkTypes.OutputActionLib;
    using PRIRORA.TalbeVik.OutputActionLib;
    using PRIRORA.RoutingEngine.IO;

    internal class VectorStackDirectoryManager : ResourceScopeDirectoryManager<EventOutputAction>
    {
        private VectorStackDirectoryManager()
        {
        }
        /// <summary>
        /// Lazy's default mode is thread-safe, so concurrent first reads still build only one
        /// instance.
        /// </summary>
        private static readonly Lazy<VectorStackDirectoryManager> namesMap = new Lazy<VectorStackDirectoryManager>(() => new VectorStackDirectoryManager());

        public static VectorStackDirectoryManager CleanNetwork => namesMap.Value;
    }
}
