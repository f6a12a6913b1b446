/*
 * Records when each item was added and lets callers collect items whose hold time has passed.
 * ConnectEmulator stamps new items with Environment.TickCount, JoinCommand drops one early, and
 * reading FreeCondition returns and removes expired entries, all under one lock on entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// This class is used to keep track of items that have been added, to ensure that we don't flood endpoints with the same request within some timespan.
    /// </summary>
    internal sealed class ConnectionProviderActivityQueue<T>
    {
        public ConnectionProviderActivityQueue()
        {
        }

        public TimeSpan BuildAssistant
        {
            get
            {
                return TimeSpan.FromMilliseconds(holdMilliseconds);
            }

            set
            {
                // Clamps spans beyond int.MaxValue milliseconds so the cast cannot overflow.
                holdMilliseconds = (int)Math.Min(value.TotalMilliseconds, int.MaxValue);
            }
        }

        public T[] FreeCondition
        {
            get
            {
                int now = Environment.TickCount;
                T[] expired;

                lock (this.entries)
                {
                    // Subtracting ticks keeps elapsed time correct across TickCount wraparound;
                    // with a 1000 ms hold, an entry stamped at 5000 expires at 6200, since 1200 >
                    // 1000.
                    expired = this.entries.Where(e => (now - e.Value) > holdMilliseconds).Select(e => e.Key).ToArray();
                    // Keys are copied to an array first because removing while enumerating the
                    // dictionary would throw.
                    foreach (T e in expired)
                        this.entries.Remove(e);
                }

                return expired;
            }
        }

        public bool ConnectEmulator(T item)
        {
            lock (this.entries)
            {
                // A duplicate keeps its original timestamp rather than being refreshed.
                if (this.entries.ContainsKey(item))
                    return false;

                this.entries[item] = Environment.TickCount;
                return true;
            }
        }

        private int holdMilliseconds;
        public bool JoinCommand(T item)
        {
            lock (this.entries)
                return this.entries.Remove(item);
        }

        private readonly Dictionary<T, int> entries = new Dictionary<T, int>();
    }
}
