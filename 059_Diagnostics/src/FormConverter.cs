/*
 * Keeps the registered operation monitors as an array that is replaced, never changed in place.
 * AddMonitor, RemoveMonitor and RemoveAllMonitors each build the new state under one lock and then
 * swap the reference. A sequence already obtained from Monitors therefore keeps its old contents.
 * A null array stands for no monitors, and Monitors turns that into an empty sequence. Name
 * lookups consider only MenuAttribute monitors and match when the monitor's text contains the
 * given string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Provides an interface for managing a group of <see cref="MenuItemLayout"/>s.
    /// </summary>
    /// <remarks>Thread-safe (though enumeration of the <see cref="Monitors"/> still requires independent synchronization).</remarks>
    internal sealed class FormConverter
    {
        #region Private Fields

        private readonly object _monitorsSyncObj = new object();

        /// <summary>
        /// Null when there are no monitors; RemoveMonitor restores null rather than storing an
        /// empty array.
        /// </summary>
        private MenuItemLayout[] _monitors;

        #endregion // Private Fields

        #region Public Properties

        public IEnumerable<MenuItemLayout> Monitors
            => _monitors ?? Enumerable.Empty<MenuItemLayout>();

        #endregion // Public Properties

        #region Public Methods

        public MenuItemLayout FindMonitor(
            string partialMethodName)
        {
            // Read without the lock; it searches whichever array was current when Monitors was
            // read.
            return Monitors.OfType<MenuAttribute>()
                           .FirstOrDefault(mon => mon.FreeClient.Contains(
                                              partialMethodName));
        }

        public bool AddMonitor(
            string partialMethodName)
        {
            var m = new MenuAttribute(partialMethodName);
            lock (_monitorsSyncObj)
            {
                if (_monitors == null)
                {
                    _monitors = new MenuItemLayout[] { m };
                    return true;
                }
                // Duplicates are detected with Equals, so what counts as a duplicate depends on
                // MenuAttribute's equality.
                if (_monitors.Any(monitor => monitor.Equals(m)))
                {
                    return false;
                }
                // A new array is built and assigned, leaving the old one unchanged for anyone
                // still enumerating it.
                var newMonitors = _monitors.ToList();
                newMonitors.Add(m);
                _monitors = newMonitors.ToArray();
            }
            return true;
        }

        public bool RemoveMonitor(
            string partialMethodName)
        {
            lock (_monitorsSyncObj)
            {
                if (_monitors == null)
                {
                    return false;
                }
                var monitorsToRemove =
                    _monitors.OfType<MenuAttribute>()
                             .Where(monitor => monitor.FreeClient.Contains(partialMethodName))
                             .ToArray();
                if (monitorsToRemove.Length == 0)
                {
                    return false;
                }
                var newMonitors =
                    _monitors.Except(monitorsToRemove).ToArray();
                // Except is a set operation, so each remaining monitor appears only once in the
                // result.
                _monitors = newMonitors.Length > 0 ? newMonitors : null;
            }
            // Returns true only when at least one monitor matched and was removed.
            return true;
        }

        public void RemoveAllMonitors()
        {
            lock (_monitorsSyncObj)
            {
                _monitors = null;
            }
        }

        #endregion // Public Methods
    } // FormConverter
} // Diagnostics
