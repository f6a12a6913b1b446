/*
 * Removes the items that match a predicate taking an extra argument, either from one list or also
 * from the child lists of the remaining items, and returns how many were removed.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace PRIRORA.UtilsLib
{
    public static class ListExtensions
    {
        #region Methods

        public static int RemoveWhere<T, TArg>(this IList<T> list, TArg arg,
                                               Func<T, TArg, bool> predicate)
        {
            if (list == null) return 0;

            // Matches are copied to an array first so the list is not changed while it is
            // enumerated; with duplicates, each Remove takes the first equal item.
            var toRemove = list.Where(item => predicate(item, arg)).ToArray();
            int removed = 0;

            foreach (T item in toRemove)
            {
                list.Remove(item);
                removed++;
            }

            return removed;
        }

        public static int RemoveWhereRecursive<T, TArg>(this IList<T> list, TArg arg,
                                                        Func<T, TArg, bool> predicate,
                                                        Func<T, IList<T>> childrenSelector)
        {
            int removed = 0;

            if (list != null)
            {
                removed += list.RemoveWhere(arg, predicate);

                int removedHere = removed;

                // Recursion walks only the items that survived removal, and a null child list
                // counts 0. Example: 2 removed here plus 1 in a child list gives 3.
                removed = removedHere + list.Select(childrenSelector).Sum(children => children.RemoveWhereRecursive(arg, predicate, childrenSelector));
            }
            return removed;
        }

        #endregion
    }
}
