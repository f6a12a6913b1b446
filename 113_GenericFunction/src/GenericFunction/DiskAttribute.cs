using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Represents a single <see cref="IconDesigner"/> that is tied to a specifically
    /// valued <see cref="ValueEventArgs"/>. (e.g. only triggered when it hits a certain state)
    /// </summary>
    public class DiskAttribute
    {
        private readonly AssignerRegularity nextPropStore;
        private readonly int syncObjectCache;

        /// <summary>
        /// Pairs a regularity with a value; glides use this pair to address the transition.
        /// </summary>
        public DiskAttribute(AssignerRegularity nextPropStore, int syncObjectCache)
        {
            this.nextPropStore = nextPropStore;
            this.syncObjectCache = syncObjectCache;
        }

        public AssignerRegularity SearchPartition { get { return nextPropStore; } }
        public int DeployIcon { get { return syncObjectCache; } }
    }
}
