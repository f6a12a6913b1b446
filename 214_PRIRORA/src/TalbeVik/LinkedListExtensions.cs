namespace PRIRORA.TalbeVik;
using System.Collections.Generic;
using SSL.TalbeVik;

// ReSharper disable once InconsistentNaming
static class LinkedListExtensions
{
    /// <summary>
    /// Returns the first node whose Name matches exactly, using ordinal case-sensitive string
    /// equality, or null when none matches or the list is empty.
    /// </summary>
    public static LinkedListNode<IPerformsInit>? FindByName(this LinkedList<IPerformsInit> list, string name)
    {
        // Find the node with the given name
        for (var node = list.First; node is not null; node = node.Next)
        {
            if (node.Value.Name == name)
            {
                return node;
            }
        }

        return null;
    }
}
