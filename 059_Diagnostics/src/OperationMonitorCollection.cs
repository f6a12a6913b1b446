/*
 * Holds the set of operation monitors as an array that is replaced, never changed in place:
 * writers build a new array under syncRoot, while Monitors reads the field without a lock and
 * hands out whichever array is current. A null field stands for an empty set, and removing the
 * last monitor sets it back to null. Lookup and removal match monitors whose
 * StoreQueueDatabaseEditor JoinCondition contains the given name.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace PRIRORA.Diagnostics
{
    // Thread-safe
    internal sealed class OperationMonitorCollection
    {
        private OperationMonitor[] monitors;
        private readonly object syncRoot = new object();

        public OperationMonitorCollection()
        {
        }

        public IEnumerable<OperationMonitor> Monitors
        {
            get
            {
                // Reading the field once into a local keeps the null test and the returned value
                // on the same array.
                var current = monitors;
                return current ?? Enumerable.Empty<OperationMonitor>();
            }
        }

        public OperationMonitor FindMonitor(string methodName)
        {
            return Monitors.OfType<StoreQueueDatabaseEditor>().FirstOrDefault(stq => stq.JoinCondition.Contains(methodName));
        }

        public bool AddMonitor(string methodName)
        {
            var newMonitor = new StoreQueueDatabaseEditor(methodName);

            lock (syncRoot)
            {
                if (monitors == null)
                    monitors = new OperationMonitor[] {newMonitor};
                else
                {
                    // A duplicate, as judged by Equals, is not added and returns false.
                    if (monitors.Any(se => se.Equals(newMonitor)))
                        return false;

                    var list = monitors.ToList();
                    list.Add(newMonitor);
                    monitors = list.ToArray();
                }
            }

            return true;
        }

        public bool RemoveMonitors(string methodName)
        {
            lock (syncRoot)
            {
                if (monitors == null)
                    return false;

                var forRemoval = monitors.OfType<StoreQueueDatabaseEditor>()
                    .Where(stq => stq.JoinCondition.Contains(methodName))
                    .ToArray();

                var newMonitors = monitors.Except(forRemoval).ToArray();
                monitors = newMonitors.Length > 0 ? newMonitors : null;
            }

            // True whenever any monitors existed, even if none matched the name.
            return true;
        }

        public void Clear()
        {
            lock (syncRoot)
                monitors = null;
        }
    }
}
