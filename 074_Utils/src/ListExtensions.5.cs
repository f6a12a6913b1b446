/*
 * Removes items matching a predicate with an extra argument from a list and, recursively, from
 * child lists given by a selector, returning how many were removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
  public static class ListExtensions
  {
    public static int RemoveWhere<T, TArg>(this IList<T> list, TArg arg, Func<T, TArg, bool> predicate)
    {
      if (list == null)
        return 0;
      // Matches are copied first so the list is not modified while it is being enumerated.
      T[] matches = list.Where<T>(item => predicate(item, arg)).ToArray<T>();
      int removed = 0;
      foreach (T item in matches)
      {
        list.Remove(item);
        ++removed;
      }
      return removed;
    }

    public static int RemoveWhereRecursive<T, TArg>(this IList<T> list, TArg arg, Func<T, TArg, bool> predicate, Func<T, IList<T>> getChildren)
    {
      int removed = 0;
      if (list != null)
      {
        int removedHere = removed + list.RemoveWhere<T, TArg>(arg, predicate);
        // Children come only from items that survived removal, so the subtrees of removed items
        // are not visited; a null child list counts as 0.
        IEnumerable<IList<T>> children = list.Select<T, IList<T>>(getChildren);
        int removedBelow = children.Sum<IList<T>>(childList => childList.RemoveWhereRecursive<T, TArg>(arg, predicate, getChildren));
        removed = removedHere + removedBelow;
      }
      return removed;
    }
  }
}
