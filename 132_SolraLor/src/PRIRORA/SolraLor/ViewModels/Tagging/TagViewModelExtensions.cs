using System;
using System.Collections.Generic;
using System.Linq;
using SolraLor.ViewModels;

namespace PRIRORA.SolraLor.ViewModels.Tagging
{
    /// <summary>
    /// Orders tag lists with top-level tags first, then the rest, each group sorted by Value.
    /// </summary>
    public static class TagViewModelExtensions
    {
        public static IEnumerable<TagViewModel> OrderByTagName(this IEnumerable<TagViewModel> tags)
        {
            return tags.OrderBy(tag => tag.Value);
        }

        /// <summary>
        /// Lazy: the groups are built on first enumeration. Each group is sorted with the default
        /// string ordering, which can differ from the ordinal comparison InsertInDisplayOrder uses.
        /// </summary>
        public static IEnumerable<TagViewModel> InDisplayOrder(this IEnumerable<TagViewModel> tags)
        {
            var activeNames = tags;

            var groups = activeNames.GroupBy(tag => tag.IsTopLevel).ToArray();

            // First show any tags that are at the top level.
            var topLevelTags = groups.FirstOrDefault(group => group.Key);
            if (topLevelTags != null)
            {
                foreach (var tag in topLevelTags.OrderByTagName())
                {
                    yield return tag;
                }
            }

            // Then show tags that are NOT at the top level, sorted by name.
            var notTopLevelTags = groups.FirstOrDefault(group => !group.Key);
            if (notTopLevelTags != null)
            {
                foreach (var tag in notTopLevelTags.OrderByTagName())
                {
                    yield return tag;
                }
            }
        }

        /// <summary>
        /// Makes targetList hold exactly the items of tags, in the same order, reusing items
        /// already present. Equality is whatever Contains and == resolve to for TagViewModel.
        /// </summary>
        public static void Sync(this IList<TagViewModel> targetList, TagViewModel[] tags)
        {
            // First remove any tags not found in tags
            foreach (var tag in targetList.ToArray().Where(candidate => !tags.Contains(candidate)))
            {
                targetList.Remove(tag);
            }

            // Now all tags on right are guaranteed to be found in the tag list on left.
            // Fill in any tags that are missing in the right list.
            foreach (var entry in tags.Select((candidate, index) => new TagIndexPair<TagViewModel, int>(candidate, index)).
                Where(candidate => !targetList.Contains(candidate.tag)))
            {
                // Items added while filling gaps shift later indices, so the sort pass below puts
                // everything in its final place.
                if (targetList.Count <= entry.i)
                {
                    // Haven't gotten to this index in list yet. Add to end to avoid index out of range exception
                    targetList.Add(entry.tag);
                }
                else
                {
                    // Insert at corresponding location to match source.
                    targetList.Insert(entry.i, entry.tag);
                }
            }

            // Now Sort.
            for (var i = 0; i < tags.Count(); i++)
            {
                var tag = tags[i];
                // Reaching this index requires every earlier slot to already hold tags[0..i-1], so
                // any misplaced tag sits further down and is moved up.
                if (targetList[i] == tag)
                {
                    continue;
                }

                var oldIndex = targetList.IndexOf(tag);

                // Move it up
                targetList.RemoveAt(oldIndex);
                targetList.Insert(i, tag);
            }
        }

        public static void InsertInDisplayOrder(this IList<TagViewModel> targetList, IEnumerable<TagViewModel> tagsToInsert)
        {
            foreach (var tagToInsert in tagsToInsert)
            {
                InsertInDisplayOrder(targetList, tagToInsert);
            }
        }

        /// <summary>
        /// Assumes targetList is already in display order; the new tag goes before the first entry
        /// in its group with a greater ordinal Value, and duplicates land after existing equal
        /// values.
        /// </summary>
        private static void InsertInDisplayOrder(IList<TagViewModel> targetList, TagViewModel tagToInsert)
        {
            var i = 0;
            if (!tagToInsert.IsTopLevel)
            {
                // Tags that are NOT at root level are displayed after the Top Level tags.
                // Skip past the top level to get to the first not top level tag.
                i += targetList.TakeWhile(tag => tag.IsTopLevel).Count();
            }

            while (i < targetList.Count)
            {
                var currentTag = targetList[i];
                // A top-level tag reaching the first non-top-level entry has passed every
                // top-level tag, so this is the end of its group.
                if (tagToInsert.IsTopLevel && !currentTag.IsTopLevel)
                {
                    // To insert a top level tag, we always switch to insert top level tags before non-top level, so stop.
                    targetList.Insert(i, tagToInsert);
                    return;
                }

                if (string.Compare(tagToInsert.Value, currentTag.Value, StringComparison.Ordinal) < 0)
                {
                    targetList.Insert(i, tagToInsert);
                    return;
                }
                i++;
            }

            // We got to the end of the list before inserting. Place it at the end.
            targetList.Add(tagToInsert);
        }
    }
}
