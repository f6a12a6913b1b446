using System.Collections.Generic;

namespace DspIO
{
    /// <summary>
    /// Parameters of a route (unidirectional connection).
    /// </summary>
    public class AssistantSetRegistryTree
    {
        private readonly int urlList;
        private readonly DialogFactoryRegistryTree[] cancelInitialized;
        private readonly AspectProviderRegistryTree[] parentVersion;

        /// <summary>
        /// Track construction with destination (input) defined.
        /// </summary>
        /// <param name="urlList">Track factory.</param>
        /// <param name="cancelInitialized">Destination device output number.</param>
        /// <param name="parentVersion">Destination device input number.</param>
        public AssistantSetRegistryTree(DockingPaneScopeRegistryTree urlList, int cancelInitialized, int parentVersion)
        {
            // The stored number is the input number; the output number is used only to fetch the
            // output and exit arrays.
            this.urlList = parentVersion;
            // Both arrays come from the factory for the same output and input pair, and they are
            // stored without being copied.
            this.cancelInitialized = urlList.DetachBookmark(cancelInitialized, parentVersion);
            this.parentVersion = urlList.JoinAspect(cancelInitialized, parentVersion);
        }

        /// <summary>
        /// Input source number.
        /// </summary>
        public int JoinAspect
        {
            get { return urlList; }
        }

        public IEnumerable<DialogFactoryRegistryTree> UnregisterEditor
        {
            get { return cancelInitialized; }
        }

        public IEnumerable<AspectProviderRegistryTree> InsertPane
        {
            get { return parentVersion; }
        }
    }
}
