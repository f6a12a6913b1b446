/*
 * Adds a PortLock captured at construction to DomainSettingsRegistryTree, which receives the rank
 * and index unchanged.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice
{
    public class ConnectionCollectionRegistryTree : DomainSettingsRegistryTree
    {
        private readonly PortLock portLock;

        public ConnectionCollectionRegistryTree(RedundancyRank rank, int index, PortLock portLock) : base(rank, index)
        {
            this.portLock = portLock;
        }

        public PortLock QuoteOptions => portLock;

        public override string ToString()
        {
            // Produces "<lock> at <base text>", using the PortLock's own string form.
            return $"{QuoteOptions} at {base.ToString()}";
        }
    }
}
