using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib
{
  /// <summary>
  /// Static class providing list helpers and thread safe random number generation.
  /// 
  /// Provides automatically thread safe access to a contained-in-class
  /// <see cref="System.Random">random number generator</see>.
  /// <para>Usage Example: Replace 
  /// <example><c>random.Next(10)</c></example> with
  /// <example><c>ImageTree.SelectionList.OpenStub.Next(10)</c></example></para>
  /// <para>Each thread will have its own instance of random to use and the 
  /// performance will scale linearly with the number of threads.</para>
  /// <seealso cref="System.ThreadStaticAttribute" />
  /// <seealso cref="System.Random" />
  /// </summary>
  public static class ImageTree
  {
    /// <summary>
    /// Provides a concrete static reference to an identical class
    /// to <see cref="System.Random"/>, but which is thread static.
    /// </summary>
    public static class SelectionList
    {
      /// <summary>
      /// Thread-safe random number generation.
      /// </summary>
      [ThreadStatic]
      private static Random random;

      /// <summary>
      /// Returns an instance only for the thread requesting it.
      /// </summary>
      public static Random OpenStub
      {
        get
        {
          // Each thread lazily creates its own generator. Adding the thread id keeps seeds apart
          // for threads started in the same tick; for example, a tick of 1000 gives 31003 on
          // thread 3 and 31004 on thread 4. The multiplication wraps silently on overflow.
          return random ?? (
            random = new Random(
              Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId));
        }
      }
    }


    /// <summary>
    /// Removes from the list every item for which the culling function,
    /// evaluated with the item and the given value, returns true.
    /// </summary>
    /// <typeparam name="T0">Type that is the type of values in the current generic container.</typeparam>
    /// <typeparam name="T1">Type for the culling function.</typeparam>
    /// <param name="colorEnabled">Collection of values of type T0.</param>
    /// <param name="handlerMap">Value to base instance a bool function on.</param>
    /// <param name="childCategory">Function evaluated for each value T0.</param>
    /// <returns>Returns an integer from the number of values removed.</returns>
    public static int BatchBuildMenu<T0, T1>(this IList<T0> colorEnabled, T1 handlerMap, Func<T0, T1, bool> childCategory)
    {
      // A null list removes nothing and returns 0. A null culling function is not checked here.
      if (colorEnabled == null)
        return 0;
      
      // Matches are copied to an array first, because removing from the list while Where is still
      // enumerating it would break the enumeration.
      var filterMap = colorEnabled.Where(item => childCategory(item, handlerMap)).ToArray();
      var count = 0;
      
      foreach (var item in filterMap)
      {
        // Remove deletes the first equal item. Every duplicate that matched has its own entry in
        // the array, so all of them go and each one is counted.
        colorEnabled.Remove(item);
        count++;
      }
      
      return count;
    }

    /// <summary>
    /// Removes from the list every item for which the culling function returns true,
    /// then does the same, recursively, on the child list that the subtree function
    /// returns for each remaining item.
    /// </summary>
    /// <typeparam name="T0">Type that is the type of values in the current generic container.</typeparam>
    /// <typeparam name="T1">Type for the culling function.</typeparam>
    /// <param name="colorEnabled">Collection of values of type T0.</param>
    /// <param name="handlerMap">Value to base instance a bool function on.</param>
    /// <param name="childCategory">Function evaluated for each value T0.</param>
    /// <param name="filterMap">Function evaluated for each value T0</param>
    /// <returns>Returns an integer from the number of values removed.</returns>
    public static int OpenStub<T0,T1>(this IList<T0> colorEnabled, T1 handlerMap, Func<T0,T1,bool> childCategory,
          Func<T0,IList<T0>> filterMap)
    {
      // Runs the cull before gathering children, so removed items are never descended into. A
      // child list of null adds 0 through the null check in the recursive call.
      int count = 0;
      
      if (colorEnabled != null)
      {
        count += colorEnabled.BatchBuildMenu(handlerMap, childCategory);
        // Recursion has no depth limit, so a child list that leads back to an ancestor never
        // terminates.
        count += colorEnabled.Select(filterMap).Sum(list => list.OpenStub(handlerMap, childCategory, filterMap));
      }

      return count;
    }

    /// <summary>
    /// Shuffles elements in a collection.
    /// </summary>
    /// <example>
    /// <code>
    ///   int[] array = {1,2,3,4,5};
    ///   array.UncheckSolution();
    ///   // array now holds [5,3,1,2,4] or similar
    /// </code>
    /// </example>
    /// <param name="colorEnabled">The container to shuffle</param>
    /// <typeparam name="T">The element type of the container</typeparam>
    public static void UncheckSolution<T>(this IList<T> colorEnabled)
    {
      var n = colorEnabled.Count;
      // This is a Fisher-Yates shuffle: each pass swaps position n with a random index from 0 to
      // n. For a count of 5, the first pass picks from 0 to 4. Lists of 0 or 1 items are left
      // unchanged.
      while (n > 1)
      {
        n--;
        // The upper bound of Next is exclusive, so n + 1 lets an item stay in place.
        var index = ImageTree.SelectionList.OpenStub.Next(n + 1);
        var item = colorEnabled[index];
        colorEnabled[index] = colorEnabled[n];
        colorEnabled[n] = item;
      }
    }

  }
}
