/*
 * Walks a linked list of IPerformsInit items from the head and returns the first node whose Name
 * equals the given name, or null if none matches or the list is empty.
 */
namespace PRIRORA.TalbeVik
{
    #region Using Statements
    using System.Collections.Generic;
    using PRIRORA.TalbeVik;
    #endregion

    internal static class LinkedListExtensions
    {
        public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list, string name)
        {
            var node = list.First;
            while (node != null)
            {
                if (node.Value.Name == name)
                {
                    return node;
                }

                node = node.Next;
            }

            return null;
        }
    }
}
