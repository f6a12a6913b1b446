/*
 * Exposes a set of ulong ids and a lookup of a name by id.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public interface INameLookup
    {
        IEnumerable<ulong> Ids { get; }

        string GetName(ulong id);
    }
}
