/*
 * Lets InitSection find a named entry to insert before or after.
 */
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace RalneRen.AppInit
{
    /// <summary>
    ///     Extension methods for lists of IPerformsInit entries.
    /// </summary>
    internal static class InitEntryListExtensions
    {
        public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list, string name)
        {
            for (LinkedListNode<IPerformsInit> linkedListNode = list.First; linkedListNode != null; linkedListNode = linkedListNode.Next)
                if (linkedListNode.Value.Name == name)
                    return linkedListNode;

            // Only the first match counts when names repeat; an empty list or no match gives null.
            return null;
        }
    }
}
