using System.Collections.Generic;

namespace PRIRORA.SolraLor.Tagging
{
    public static class GlobalTagsLookupExtensions
    {
        /// <summary>
        /// Points each reference at the tag the lookup knows by its id (null where it knows none).
        /// </summary>
        public static void ResolveReferences(this ILooksUpGlobalTags globalTagsLookup, IEnumerable<GlobalTagReference> references)
        {
            foreach (GlobalTagReference reference in references)
            {
                reference.GlobalTag = globalTagsLookup.GetByUid(reference.Uid);
            }
        }
    }
}
