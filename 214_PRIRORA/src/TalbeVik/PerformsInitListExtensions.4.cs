/*
 * Walks a linked list of IPerformsInit items from its head and returns the first node whose Name
 * equals the given string, or null when none does.
 */
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik
{
    internal static class PerformsInitListExtensions
    {
        public static LinkedListNode<IPerformsInit> FirstByName(
            this LinkedList<IPerformsInit> list, 
            string name)
        { 
            for (var node = list.First;  node != null;  node = node.Next)
            {
                if (node.Value.Name == name)
                {
                    return node;
                }
            }

            return null;
        }
    }
}
