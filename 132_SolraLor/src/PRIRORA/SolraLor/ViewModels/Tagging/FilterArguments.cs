using System.Collections.Generic;

namespace PRIRORA.SolraLor.ViewModels.Tagging
{
    /// <summary>
    /// A filter by tags: the domains that carry the tags (matching), or those that do not.
    /// </summary>
    public class FilterArguments
    {
        public FilterArguments(IEnumerable<TagViewModel> tags, bool matching)
        {
            Tags = tags;
            Matching = matching;
        }

        public IEnumerable<TagViewModel> Tags { get; }

        public bool Matching { get; }
    }
}
