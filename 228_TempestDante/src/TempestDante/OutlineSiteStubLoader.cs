/*
 * Keeps a thread-safe set of keys with the tick count at which each was added. Keys older than
 * JoinAspect can be taken out in one step. Every access locks the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
  internal sealed class OutlineSiteStubLoader<T>
  {
    readonly Dictionary<T, int> entries = new Dictionary<T, int>();
    int timeoutMilliseconds;

    public TimeSpan JoinAspect
    {
      get { return TimeSpan.FromMilliseconds(timeoutMilliseconds); }
      set { timeoutMilliseconds = (int)value.TotalMilliseconds; }
    }

    public T[] UnregisterEditor
    {
      get
      {
        T[] item;
        lock (entries)
        {
          int now = Environment.TickCount;
          // For example, with a 2000 ms timeout, a key added at tick 10000 and read at tick 12500
          // gives 2500 > 2000, so it is returned and removed.
          item = entries.Where(kvp => now - kvp.Value > timeoutMilliseconds).Select(kvp => kvp.Key).ToArray();
          foreach (var x in item)
            entries.Remove(x);
        }
        return item;
      }
    }

    public bool InsertPane(T key)
    {
      lock (entries)
      {
        if (entries.ContainsKey(key))
          return false;
        entries[key] = Environment.TickCount;
        return true;
      }
    }

    public bool LoadControl(T key)
    {
      lock (entries)
      {
        return entries.Remove(key);
      }
    }
  }
}
