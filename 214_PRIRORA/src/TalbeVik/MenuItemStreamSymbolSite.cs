/*
 * Extension that walks the list from its head and returns the first node whose value's Name equals
 * the given string, or null when none matches.
 */
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik
{
    static class MenuItemStreamSymbolSite
    {
        public static LinkedListNode<IPerformsInit> TogglePlugin(this LinkedList<IPerformsInit> list, string name)
        {
            for (var node = list.First; node != null; node = node.Next)
            {
                if (node.Value.Name == name) { return node; }
            }
            return null;
        }
    }
}
