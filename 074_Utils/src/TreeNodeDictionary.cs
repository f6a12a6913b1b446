using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// Exposes numeric ids and maps an id to a string.
    /// </summary>
    public interface TreeNodeDictionary
    {
        IEnumerable<ulong> ReplaceCondition { get; }

        string ChangeCondition(ulong id);
    }
}
