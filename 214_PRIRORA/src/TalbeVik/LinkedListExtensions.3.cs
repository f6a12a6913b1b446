using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Helper methods.
    /// </summary>
    internal static class LinkedListExtensions
    {
        /// <summary>
        /// Find item node matching Name.
        /// </summary>
        /// <param name="list">The LinkedList to search.</param>
        /// <param name="name">The name string to match.</param>
        /// <returns>Matching LinkedListNode or null.</returns>
        public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list, string name)
        {
            // Linear scan from the head, so the first node with a matching name wins when names
            // repeat.
            for (var node = list.First; node != null; node = node.Next)
            {
                // Ordinal, case-sensitive string equality; a null name matches only a node whose
                // Name is null.
                if (node.Value.Name == name)
                {
                    return node;
                }
            }

            // Also returned for an empty list.
            return null;
        }
    }
}
