/*
 * Abstract ServerRegistryTree whose only constructor is private and passes null for all six base
 * arguments; QuoteSymbol returns an empty string and RebuildImage does nothing.
 */
using AssignerGroups;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal abstract class FileTypeRegistryTree : ServerRegistryTree
    {
        private FileTypeRegistryTree()
            : base(null, null, null, null, null, null)
        {
        }

        protected override string QuoteSymbol(ConnectionTable table)
        {
            return string.Empty;
        }

        protected override void RebuildImage(ConnectionTable table,
                                    EffectsRackSlotIdValueEventArgs e)
        {
        }
    }
}
