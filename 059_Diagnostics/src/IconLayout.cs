using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Maintains a list of operations observers and allows observers to be registered and unregistered.
    /// </summary>
    internal sealed class IconLayout
    {
        /// <summary>
        /// Current operations monitors. Array cannot be directly changed once created, should be 
        /// replaced with a new array for updates.
        /// </summary>
        private MemoryInvoker[] _monitors;
        /// <summary>
        /// Gate object for subscriber array modifications.
        /// </summary>
        private readonly object _gate = new object();

        public IconLayout()
        {
        }

        /// <summary>
        /// Current operations monitors. Array cannot be directly changed once created, should be replaced with
        /// a new array for updates. May be null.
        /// </summary>
        public IEnumerable<MemoryInvoker> SaveStore
        {
            get
            {
                // Reads the field once, so a concurrent swap cannot change the array while it is
                // being enumerated; readers take no lock because arrays are replaced, never
                // modified.
                var snapshot = _monitors;
                return snapshot ?? Enumerable.Empty<MemoryInvoker>();
            }
        }


        /// <summary>
        /// Returns the first FormSite whose CloseDirectory contains the name, or null.
        /// </summary>
        public MemoryInvoker ExitContext(string methodName)
        {
            return SaveStore.OfType<FormSite>().FirstOrDefault(monitor => monitor.CloseDirectory.Contains(methodName));
        }

        public bool ClearComponent(string methodName)
        {
            // Built outside the lock; it is discarded if an equal monitor already exists.
            var monitor = new FormSite(methodName);
            lock (_gate)
            {
                if (_monitors == null)
                {
                    _monitors = new MemoryInvoker[] { monitor };
                    return true;
                }
                // Duplicates are rejected by Equals, and the method returns false then.
                if (_monitors.Any(existing => existing.Equals(monitor))) return false;
                var updatedList = _monitors.ToList();
                updatedList.Add(monitor);

                // A new array is published rather than the old one being edited, so lock-free
                // readers never see a partial update.
                _monitors = updatedList.ToArray();
            }
            return true;
        }

        /// <summary>
        /// Removes every FormSite matching the name. Returns true even when none matched, and false
        /// only when no monitors exist at all.
        /// </summary>
        public bool CloseDirectory(string methodName)
        {
            lock (_gate)
            {
                if (_monitors == null) return false;
                var monitors = _monitors
                    .OfType<FormSite>()
                    .Where(monitor => monitor.CloseDirectory.Contains(methodName))
                    .ToArray();
                if (monitors.Length == 0) return false;
                var newList = _monitors.Except(monitors).ToArray();
                // An empty set goes back to null, keeping null the single representation of "no
                // monitors".
                _monitors = newList.Length == 0
                    ? null
                    : newList;
            }
            return true;
        }

        public void ViewAction()
        {
            lock (_gate)
            {
                _monitors = null;
            }
        }
    }
}
