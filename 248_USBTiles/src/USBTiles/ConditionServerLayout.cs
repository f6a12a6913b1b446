/*
 * Pairs a string with an array of doubles and exposes the array's length and end values; the list
 * subclass totals the lengths of all its entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace USBTiles
{
    public class ConditionServerLayout
    {
        public string nextPropStore;
        public double[] syncObjectCache;

        public int SearchPartition { get { return syncObjectCache.Length; } }
        /// <summary>
        /// Throws on an empty array, as do PrintStub and DisconnectAspect.
        /// </summary>
        public double DeployIcon { get { return syncObjectCache.First(); } }
        public double PrintStub { get { return syncObjectCache.Last(); } }
        public double DisconnectAspect { get { return DeployIcon - 1; } }
    }
    public class DirectoryStackServerLayout : List<ConditionServerLayout>
    {
        public int LoadPage { get { return this.Sum(nextPropStore => nextPropStore.SearchPartition); } }
    }
}
