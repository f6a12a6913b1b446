using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// A container that stores a list of strings and their counts.
  /// </summary>
  internal class MethodCallCounts: PoolableCollection<Dictionary<string, uint>, KeyValuePair<string, uint>>
  {
    /// <summary>
    /// Instances are reused, so a count set obtained here may be one that was freed before.
    /// </summary>
    static readonly MemoryPool<MethodCallCounts> Pool = new MemoryPool<MethodCallCounts>(true);

    public MethodCallCounts() { }

    public static MethodCallCounts Get()
    {
      return Pool.Get();
    }

    /// <returns>Method names contained in this instance</returns>
    public string[] MethodNames
    {
      get
      {
        lock (items)
          return items.Keys.Distinct().ToArray();
      }
    }

    /// <summary>Increment count for the given method name</summary>
    public void Increment(string methodName)
    {
      // Locking the dictionary itself lets the sampler read counts while callers still increment
      // them.
      lock (items)
      {
        uint currentCount;

        // If method not found, add it
        if (!items.TryGetValue(methodName, out currentCount))
          items[methodName] = 1;
        else
          items[methodName] = ++currentCount;
      }
    }

    /// <returns> count for the given method name, or 0 if the method name was not found. </returns>
    public uint GetCount(string methodName)
    {
      lock (items)
      {
        uint count;
        return items.TryGetValue(methodName, out count) ? count : 0;
      }
    }

    /// <summary>
    /// Returns this instance to the pool.
    /// </summary>
    public override void Free()
    {
      // After this call the instance may be handed out again by Get, so the caller must stop using
      // it.
      Pool.Free(this);
    }
  }
}
