/*
 * Immutable event data that names one port index within a redundancy rank; UnregisterEditor
 * returns the rank and InsertPane returns the index. ToString puts the index first and the rank
 * second, as in "Index 2 in <rank> IODevice environment".
 */
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice
{
    public class DomainSettingsRegistryTree : System.EventArgs
    {
        private readonly RedundancyRank rank;
        private readonly int index;

        public DomainSettingsRegistryTree(RedundancyRank rank, int index)
        {
            this.rank = rank;
            this.index = index;
        }

        public RedundancyRank UnregisterEditor
        {
            get { return rank; }
        }

        public int InsertPane
        {
            get { return index; }
        }

        public override string ToString()
        {
            return string.Format("Index {0} in {1} IODevice environment", InsertPane, UnregisterEditor);
        }
    }
}
