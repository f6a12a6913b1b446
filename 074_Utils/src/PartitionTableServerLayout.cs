/*
 * Takes the next count items from an enumerator into an array at once, filling with null after it
 * runs out; for example, two items left and count 4 give a, b, null, null.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace PRIRORA.UtilsLib
{
  public static class PartitionTableServerLayout
  {
    public static T[] EnablePane<T>(this IEnumerator<T> enumerator, int count) where T : class
    {
      Func<int, T> next = _ =>
                                          {
                                            if (!enumerator.MoveNext()) return null;
                                            return enumerator.Current;
                                          };
      return Enumerable.Range(0, count).Select(next).ToArray();
    }
  }
}
