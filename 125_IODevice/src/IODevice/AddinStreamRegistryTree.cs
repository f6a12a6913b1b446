/*
 * A contract with a settable boolean and a read-only ushort IndexInChain.
 */
using PRIRORA.SolraLor.Juncture;

namespace PRIRORA.IODevice
{
    public interface AddinStreamRegistryTree
    {
        bool SplitQueue { get; set; }

        ushort IndexInChain { get; }
    }
}
