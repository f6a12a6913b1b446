/*
 * Returns the first node, walking from the head, whose entry name equals the given name by
 * case-sensitive ordinal comparison, or null when none matches.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik
{
    static class InitEntryListExtensions
    {
        [CanBeNull]
        public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> entries, string name)
        {
            for (var entry = entries.First; entry != null; entry = entry.Next)
            {
                if (entry.Value.Name == name)
                {
                    return entry;
                }
            }

            return null;
        }
    }
}
