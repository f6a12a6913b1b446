using System.Collections.Generic;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Hands out int ids that are unique among those in use.
    /// </summary>
    public interface IGeneratesIntUids
    {
        /// <summary>
        /// An id that is not one of the used ones.
        /// </summary>
        int GenerateNext(HashSet<int> usedUids);
    }
}
