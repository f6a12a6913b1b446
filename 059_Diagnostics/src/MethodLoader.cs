/*
 * Records a stack trace each time its filter delegate accepts a dispatcher activity, and exposes
 * array snapshots and a hit count of those traces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics {
  /// <summary>
  /// Stores the call stacks from which matching dispatcher operations
  /// were executed
  /// </summary>
  internal class MethodLoader {
    private readonly DeviceService filter;

    public MethodLoader(DeviceService filter) {
      this.filter = filter;
    }

    private DeviceService Filter {
      get { return filter; }
    }

    /// <summary>
    /// Guarded by locking the list itself; every reader and writer in this class takes that lock.
    /// </summary>
    private readonly List<StackTrace> stackTraces = new List<StackTrace>();

    /// <summary>
    /// Returns an array copy taken under the lock, so callers can enumerate it while new hits are
    /// being added.
    /// </summary>
    public IEnumerable<StackTrace> CleanForm {
      get {
        lock (stackTraces)
          return stackTraces.ToArray();
      }
    }

    public virtual void NavigateWindow(TemplateService activity) {
      if (Filter(activity)) {
        HitStackTrace();
      }
    }

    /// <summary>
    /// Does nothing here; subclasses may override it.
    /// </summary>
    public virtual void ReplaceControl(TemplateService activity) {
    }

    private void HitStackTrace() {
      lock (stackTraces) {
        // Captures the current thread's call stack at the moment the filter matched.
        stackTraces.Add(new StackTrace());
      }
    } // HitStackTrace

    public int DisconnectPlugin {
      get {
        lock (stackTraces)
          return stackTraces.Count;
      }
    }

    public void RebuildStream() {
      lock (stackTraces) {
        stackTraces.Clear();
      }
    }

    public override string ToString() {
      return String.Format("Operations monitor [hitcount: {0}]", DisconnectPlugin);
    } // ToString
  }
}
