/*
 * Counts operation starts that pass a filter delegate and captures a stack trace for each hit;
 * every access to the trace list goes through a lock, so counts, snapshots and resets can run from
 * different threads.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Diagnostics
{
  internal class IconFactory
  {
    public IconFactory(SymbolSerializer filter)
    {
      _filter = filter;
    }
    readonly SymbolSerializer _filter;
    private SymbolSerializer Filter { get { return _filter; } }

    readonly List<StackTrace> _completions = new List<StackTrace>();
    /// <summary>
    /// Returns a copied array, so callers can enumerate while new hits are added.
    /// </summary>
    public IEnumerable<StackTrace> Completions { get { lock (_completions) return _completions.ToArray(); } }


    public virtual void OnInvocationStart(ConfigCollection operation)
    {
      if (Filter(operation)) RegisterInvocation();
    }

    public virtual void OnInvocationEnd(ConfigCollection operation)
    {
    }

    void RegisterInvocation()
    {
      // The trace is taken at this point, so it records the call path that started the operation.
      lock (_completions) _completions.Add(new StackTrace());
    }

    public int HitCount { get { lock (_completions) return _completions.Count; } }
    public void Reset() { lock (_completions) _completions.Clear(); }

    public override string ToString()
    {
      return string.Format("Operations monitor [hitcount: {0}]", HitCount);
    }
  }
}
