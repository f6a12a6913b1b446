/*
 * Declares an indexer that yields a set of addresses for each index.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace PRIRORA.DanteBulkIO
{
    public interface IProvidesBlacklightBridgeVtlAddresses
    {
        HashSet<Address> this[int index] { get; }
    }
}
