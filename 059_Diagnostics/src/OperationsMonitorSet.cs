using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    // A thread-safe set of OperationsMonitors
    internal sealed class OperationsMonitorSet
    {
        // The monitors in this set; the array is replaced as a whole on every change
        private OperationsMonitor[] monitors;

        // The object we lock on when changing the set
        private readonly object syncRoot = new object();

        // Gets all the OperationsMonitor instances currently in this set.
        public IEnumerable<OperationsMonitor> Monitors
        {
            // A null array stands for an empty set, so readers never see null.
            get { return monitors ?? Enumerable.Empty<OperationsMonitor>(); }
        }

        // Gets the OperationsMonitor in this set that accepts the identified method name, if any
        public OperationsMonitor GetMonitor(string methodName)
        {
            // Readers take no lock; they see whichever array was last assigned, because writers
            // replace the whole array and never mutate one in place. The match tests whether the
            // monitor's name contains the input, so a short input can match a longer name, and the
            // first match wins.
            return Monitors.OfType<MethodNameMonitor>().FirstOrDefault(
                monitor => monitor.MethodName.Contains(methodName));
        }

        // Adds a monitor for the given method name; returns false if an equal monitor is already in this set
        public bool AddMonitor(string methodName)
        {
            // The monitor is built outside the lock to keep the locked section short.
            var newMonitor = new MethodNameMonitor(methodName);

            lock (syncRoot)
            {
                // If this is the first item, just add it
                if (monitors == null)
                {
                    monitors = new OperationsMonitor[]
                    {
                        newMonitor
                    };

                    return true;
                }

                // Don't add the same monitor twice
                if (monitors.Any(monitor => monitor.Equals(newMonitor)))
                {
                    return false;
                }

                // A new array is built, not an in-place add, so that enumerations running in
                // Monitors stay valid while the set changes.
                var monitorList = monitors.ToList();

                monitorList.Add(newMonitor);

                monitors = monitorList.ToArray();
            }

            return true;
        }

        // Removes the monitors whose method name accepts the input; returns false only if the set is empty
        public bool RemoveMonitor(string methodName)
        {
            lock (syncRoot)
            {
                if (monitors == null)
                {
                    return false;
                }

                // Get all instances accepting this name
                var matchingMonitors = monitors.OfType<MethodNameMonitor>().Where(
                    monitor => monitor.MethodName.Contains(methodName)).ToArray();
                if (matchingMonitors.Length == 0)
                {
                    return false;
                }

                // Get all the ones that don't
                var remainingMonitors = monitors.Except(matchingMonitors).ToArray();

                // If there are any after the removal, set the field to the array, otherwise null it
                monitors = remainingMonitors.Length != 0 ? remainingMonitors : null;
            }

            return true;
        }

        // Removes all monitors from this set
        public void Clear()
        {
            lock (syncRoot)
            {
                monitors = null;
            }
        }
    }
}
