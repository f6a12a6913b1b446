/*
 * Provides a base for pooled wrappers around a collection and a timestamped record holding call
 * counts. The wrapped collection is created once and never replaced. Reset empties it in place so
 * a pooled instance can be reused, while each subclass decides how Free returns it.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.Diagnostics
{
  abstract internal class PoolableCollection<TCollection, TItem>: PRIRORA.UtilsLib.MemoryPool.IMemoryPoolable where TCollection : ICollection<TItem>, new()
  {
    public abstract void Free();

    protected readonly TCollection items = Activator.CreateInstance<TCollection>();

    /// <summary>
    /// Clears the existing collection instead of allocating a new one, because the field is
    /// readonly and shared by the pooled instance.
    /// </summary>
    public void Reset()
    {
      var collection = items;
      collection.Clear();
    }
  }

  internal class MethodCallSample
  {
    public readonly System.DateTime Time;
    MethodCallCounts methodCalls;
    public MethodCallCounts MethodCalls
    {
      get { return methodCalls; }
      private set
      {
        methodCalls = value;
      }
    }

    /// <summary> Constructor that stores the sample time and its call counts. </summary>
    public MethodCallSample(System.DateTime time, MethodCallCounts methodCalls)
    {
      MethodCalls = methodCalls;
      Time = time;
    }
  }
}
