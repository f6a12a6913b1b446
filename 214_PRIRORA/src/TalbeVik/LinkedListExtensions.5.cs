/*
 * Provides a linear search over a linked list of init items that returns the first node whose Name
 * equals the given string, or null if none match.
 */
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik
{
    static class LinkedListExtensions
    {
        public static LinkedListNode<IPerformsInit> FindByName(
            this LinkedList<IPerformsInit> list, string name)
        {
            for (var node = list.First; 
                         node != null;
                         node = node.Next)
            {
                if (node.Value.Name == name)
                    return node;
            }
            return null;
        }
    }
}
