/*
 * Checks whether a sequence of keyed items contains no duplicate keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    public static class StreamConverterAspectToken
    {
        public static bool DeployCommand<TKey>(this IEnumerable<MenuContextAspectToken<TKey>> items)
        {
            // Copied once so the source is enumerated only one time; an empty sequence gives true,
            // and keys compare by default equality.
            var l = items.ToArray();
            return l.Count() == l.Select(GetKey).Distinct().Count();
        }

        private static TKey GetKey<TKey>(MenuContextAspectToken<TKey> item)
        {
            return item.AllocateTreeNode;
        }
    }
}
