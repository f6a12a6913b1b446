/*
 * Adds a lookup for init-list entries by name, stepping forward from First and returning the first
 * node whose Name matches exactly, or null.
 */
using System.Collections.Generic;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Threads;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    internal static class LinkedListEx {

        public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list, string name)
        {
            for (var ptr = list.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.Name == name) return ptr;
            }

            return null;
        }
    }
}
