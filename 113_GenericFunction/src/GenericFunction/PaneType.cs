/*
 * Extension method that maps each DialogCollection to its GenericAssignerFunction. Select is
 * deferred, so the mapping runs only when the result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public static class PaneType
    {
        public static IEnumerable<PartitionStream> RebuildNode(this IEnumerable<DialogCollection> collections)
        {
            return collections.Select(navSiteCollection => navSiteCollection.GenericAssignerFunction);
        }
    }
}
