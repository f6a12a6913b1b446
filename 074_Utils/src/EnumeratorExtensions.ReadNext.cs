/*
 * Pulls the next count items into an array, null-padded once the enumerator is exhausted; e.g.
 * count 3 with one item left gives that item and two nulls.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
  public static partial class EnumeratorExtensions
  {
    public static T[] ReadNext<T>( this IEnumerator<T> enumerator, int count) where T : class
    {
      return Enumerable.Range(0, count).Select<int, T>(index => !enumerator.MoveNext() ? default (T) : enumerator.Current).ToArray<T>();
    }
  }
}
