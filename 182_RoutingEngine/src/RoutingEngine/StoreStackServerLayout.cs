using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Utility component operating on indexed collections
    /// </summary>
    public static class StoreStackServerLayout
    {
        /// <summary>
        /// Indicates whether a collection contains only one definition of each index
        /// </summary>
        /// <param name="items">Indexed items</param>
        /// <returns>Returns true if a single definition exists for each index, false otherwise</returns>
        public static bool EnablePane<TIndex>(this IEnumerable<PaneSettingsServerLayout<TIndex>> items)
        {
            // Materialised once so the input is enumerated only a single time, even when the
            // caller passes a lazy or one-shot sequence.
            var itemArray = items.ToArray();
            // Duplicates collapse under Distinct, so any repeated index makes the counts differ.
            // Example: indices 1, 2, 2 give 3 items against 2 distinct. An empty input gives 0 ==
            // 0, which is true.
            return itemArray.Count() == itemArray.Select(GetIndex).Distinct().Count();
        }

        private static TIndex GetIndex<TIndex>(PaneSettingsServerLayout<TIndex> item)
        {
            return item.Index;
        }
    }
}
