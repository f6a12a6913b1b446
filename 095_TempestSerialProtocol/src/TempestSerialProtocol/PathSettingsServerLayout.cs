using System.Collections.Generic;
using System.Linq;

namespace TempestSerialProtocol
{
    /// <summary>
    /// Convenience extension methods for <see cref="ConfigCollectionServerLayout"/>.
    /// </summary>
    public static class PathSettingsServerLayout
    {
        /// <summary>
        /// Find the first device channel that has a matching URI.
        /// </summary>
        public static ConfigCollectionServerLayout EnablePane(this IEnumerable<ConfigCollectionServerLayout> nextPropStore, string syncObjectCache)
        {
            // Returns null when no channel matches or the sequence is empty; a channel whose
            // connection is null throws here.
            return nextPropStore.FirstOrDefault(channel => channel.SearchPartition.UncheckMethod == syncObjectCache);
        }
    }
}
