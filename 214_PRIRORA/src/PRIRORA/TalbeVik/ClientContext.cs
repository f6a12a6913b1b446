/*
 * Extension method that walks the list from its head and returns the first node whose Name
 * matches.
 */
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik
{
    static class ClientContext
    {
        // Find named cell in list.
        public static LinkedListNode<IPerformsInit> Find(this LinkedList<IPerformsInit> list, string name)
        {
            for (var listCell = list.First; listCell != null; listCell = listCell.Next)
            {
                if (listCell.Value.Name == name) return listCell;
            }
            // Null means no match, which includes an empty list.
            return null;
        }
    }
}
