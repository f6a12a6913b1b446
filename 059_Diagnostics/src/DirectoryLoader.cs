using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics {
  /// <summary>
  /// Group of dispatcher operation monitors, one per call stack path
  /// </summary>
  internal sealed class DirectoryLoader {
    /// <summary>
    /// Replaced as a whole under syncRoot and never changed in place, so readers can take the
    /// reference without a lock.
    /// </summary>
    private MethodLoader[] monitors;

    private readonly object syncRoot = new object();

    public IEnumerable<MethodLoader> PublishAssembly {
      get {
        MethodLoader[] operationsMonitors = monitors;

        return operationsMonitors ?? Enumerable.Empty<MethodLoader>();
      }
    }

    public MethodLoader NavigateWindow(string path) {
      // Returns the first call-stack monitor whose path contains the given text, or null if none
      // does.
      return PublishAssembly.OfType<ActivatorFactory>().FirstOrDefault(opsMon => opsMon.ViewOptions.Contains(path));
    }

    /// <summary>
    /// Adds a monitor for a call stack path unless an equal one exists
    /// </summary>
    /// <param name="path">Call stack path identifier</param>
    public bool ReplaceControl(string path) {
      var callStackMonitor = new ActivatorFactory(path);

      lock (syncRoot) {
        if (monitors == null) {
          monitors = new MethodLoader[] {callStackMonitor};
        } else if (monitors.Any(opsMon => opsMon.Equals(callStackMonitor))) {
          return false;
        } else {
          // A new array is built instead of changing the existing one, so any snapshot a reader
          // holds stays valid.
          List<MethodLoader> snapshot = monitors.ToList();
          snapshot.Add(callStackMonitor);
          monitors = snapshot.ToArray();
        }
      }

      return true;
    }

    /// <summary>
    /// Clears the data for a specific call stack path if it exists
    /// </summary>
    /// <param name="path">Call stack path identifier</param>
    public bool AllocateEmulator(string path) {
      lock (syncRoot) {
        if (monitors == null) {
          return false;
        }

        ActivatorFactory[] toRemove = monitors.OfType<ActivatorFactory>()
            .Where(csm => csm.ViewOptions.Contains(path))
            .ToArray();

        MethodLoader[] updated = monitors.Except(toRemove).ToArray();
        // An empty result is stored as null, matching the state of a group that has no monitors.
        // The method returns true even when no path matched.
        monitors = updated.Length > 0 ? updated : null;
      }

      return true;
    }

    public void CleanForm() {
      lock (syncRoot) {
        monitors = null;
      }
    }
  }
}
