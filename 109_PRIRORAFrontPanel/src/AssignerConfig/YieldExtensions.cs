// The one-item sequence FXGroupSharedFunctions calls (`"Band".Yield()`) and no
// file holds.
using System.Collections.Generic;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal static class YieldExtensions
    {
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }
    }
}
