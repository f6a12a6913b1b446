/*
 * Extension that adds each item of a sequence to a collection, in enumeration order.
 */
using System.Collections.Generic;


namespace PRIRORA.UtilsLib
{
  public static class ActivatorDesignerServerLayout
  {
    public static void EnablePane<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
      foreach (var item in items)
        collection.Add(item);
    }
  }
}
