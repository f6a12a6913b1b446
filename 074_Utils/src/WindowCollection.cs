/*
 * List extensions that remove items matching a predicate, repeat that removal through child lists,
 * and shuffle a list in place with a per-thread random generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib
{

  public static class WindowCollection
  {
    public static int ProcessVector<T0, generatorHeader>(this IList<T0> currentCategory, generatorHeader x, Func<T0, generatorHeader, bool> filterInitialized) {
      if (currentCategory == null)
        return 0;
      // Matches are copied to an array first, so the list is not changed while it is being
      // enumerated. Each match is then removed and counted.
      var close = currentCategory.Where(t => filterInitialized(t, x)).ToArray();
      int eventType = 0;
      foreach (var t in close) {
        currentCategory.Remove(t);
        eventType++;
      }
      return eventType;
    }

    public static class DirectoryConverter
    {
      [ThreadStatic]
      private static Random currentCategory;

      /// <summary>
      /// The seed mixes the tick count with the thread id, so threads created in the same tick get
      /// different sequences.
      /// </summary>
      public static Random ConnectStream => currentCategory ?? (currentCategory = new Random(Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId));
    }

    public static int ConnectStream<T0, generatorHeader>(this IList<T0> currentCategory, generatorHeader x, Func<T0, generatorHeader, bool> filterInitialized, Func<T0, IList<T0>> firstUserData)
    {
      int list = 0;
      if (currentCategory != null)
      {
        list += currentCategory.ProcessVector(x, filterInitialized);
        // Child lists are taken from the items left after removal; a null child list adds 0.
        list += currentCategory.Select(firstUserData).Sum(@interface => @interface.ConnectStream(x, filterInitialized, firstUserData));
      }
      return list;
    }

    public static void FormatAction<T0>(this IList<T0> currentCategory)
    {
      // see https://en.wikipedia.org/wiki/Fisher-Yates_shuffle
      int n = currentCategory.Count;
      while (n > 1)
      {
        n--;
        // k lies in 0..n inclusive. With 3 items, slot 2 swaps with one of slots 0–2, then slot 1
        // swaps with slot 0 or 1.
        int k = DirectoryConverter.ConnectStream.Next(n + 1);
        var t = currentCategory[k];
        currentCategory[k] = currentCategory[n];
        currentCategory[n] = t;
      }
    }
  }
}
