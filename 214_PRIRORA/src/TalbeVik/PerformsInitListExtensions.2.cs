/*
 * Adds a front-to-back name search to linked lists of IPerformsInit items, returning the first
 * node whose Name equals the given string or null when none does.
 */
using System.Collections.Generic;

using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik
{
    internal static class PerformsInitListExtensions
    {
        #region Public Methods

        public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list, string name)
        {
            for (var node = list.First; node != null; node = node.Next)
            {
                if (node.Value.Name == name)
                    return node;
            }

            return null;
        }

        #endregion Public Methods
    }
}
