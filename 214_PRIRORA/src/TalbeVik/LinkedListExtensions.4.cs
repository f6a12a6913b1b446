using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik
{
    internal static class LinkedListExtensions
    {
        /// <summary>
        /// Find the node in a linked list of IPerformsInit that matches the 
        /// specified string.
        /// </summary>
        public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list,
            string name)
        {
            // Walks from the head, so the first node with a matching name wins when names repeat.
            for (LinkedListNode<IPerformsInit> node = list.First; node != null; node = node.Next)
            {
                // Comparison is ordinal and case-sensitive; a null name matches only a node whose
                // Name is null.
                if (node.Value.Name == name)
                {
                    return node;
                }
            }

            // Null means no match, including when the list is empty.
            return null;
        }
    }
}
