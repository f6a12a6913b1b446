/*
 * Adds a name lookup to linked lists of initialisable items: it walks from the first node and
 * returns the first node whose Name matches exactly, or null.
 */
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik
{
    internal static class PerformsInitListExtensions
    {
        public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list, string name)
        {
            for (LinkedListNode<IPerformsInit> node = list.First; node != null; node = node.Next)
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
