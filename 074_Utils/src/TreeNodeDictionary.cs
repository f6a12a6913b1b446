/*
 * Exposes a sequence of ulong ids and maps one id to a string.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public interface TreeNodeDictionary
    {
        IEnumerable<ulong> ReplaceCondition { get; }

        string ChangeCondition(ulong id);
    }
}
